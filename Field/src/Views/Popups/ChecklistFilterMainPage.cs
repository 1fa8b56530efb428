/*
 * Edits a ChecklistFilter in a popup: the view model is built from the filter and zone-lock flag,
 * the base class renders the location and clear sections, and accepting raises FilterSelected with
 * the view model's filter.
 */
using Common.Controls.Form;
using Common.Utilities;
using Field.Models;
using Field.ViewModels.Popups;
using System;
using System.Collections.Generic;

namespace Field.Views.Popups
{
    internal class ChecklistFilterMainPage : RegistrationListFilterMainPageBase<ChecklistFilter>
    {
        public event EventHandler<ChecklistFilter> FilterSelected;

        /// <summary>
        /// The cast holds because the constructor always passes a ChecklistFilterMainViewModel to
        /// the base.
        /// </summary>
        private ChecklistFilterMainViewModel ViewModel => (ChecklistFilterMainViewModel)base.ViewModel;

        public ChecklistFilterMainPage(ChecklistFilter filter, bool isZoneLocked)
            : base(new ChecklistFilterMainViewModel(filter, isZoneLocked))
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
            // Passes the view model's Filter as it stands at accept time, including any changes
            // made by Clear.
            FilterSelected?.Invoke(this, ViewModel.Filter);
        }
    }
}
