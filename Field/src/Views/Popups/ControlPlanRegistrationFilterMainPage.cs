/*
 * Edits a ControlPlanRegistrationFilter in a popup: its view model is built from the filter and
 * zone-lock flag, the base class renders the location and clear sections, Clear is delegated to
 * the view model, and accepting raises FilterSelected with the view model's filter.
 */
using Common.Controls.Form;
using Common.Utilities;
using Field.Models;
using Field.ViewModels.Popups;
using System;
using System.Collections.Generic;

namespace Field.Views.Popups
{
    internal class ControlPlanRegistrationFilterMainPage : RegistrationListFilterMainPageBase<ControlPlanRegistrationFilter>
    {
        public event EventHandler<ControlPlanRegistrationFilter> FilterSelected;

        /// <summary>
        /// The cast holds because the constructor always passes a
        /// ControlPlanRegistrationFilterMainViewModel to the base.
        /// </summary>
        private ControlPlanRegistrationFilterMainViewModel ViewModel => (ControlPlanRegistrationFilterMainViewModel)base.ViewModel;

        public ControlPlanRegistrationFilterMainPage(ControlPlanRegistrationFilter filter, bool ZoneIsLocked) : base(new ControlPlanRegistrationFilterMainViewModel(filter, ZoneIsLocked))
        {
        }

        protected override List<FormSection> GetListItems() => new List<FormSection> {
            GetLocationFilterSection(),
            GetClearSection()
        };

        protected override void Clear()
        {
            ViewModel.Clear();
        }

        protected override void AcceptHandler()
        {
            // Passes the view model's Filter as it stands at accept time, so a Clear made before
            // accepting is included.
            FilterSelected?.Invoke(this, ViewModel.Filter);
        }
    }
}
