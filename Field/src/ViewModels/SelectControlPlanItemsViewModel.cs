/*
 * Holds the state for a page that picks items from one control plan. The constructor looks the
 * plan up by ID in the project cache, uses the given name as the page title and keeps the already
 * selected items.
 */
using System.Collections.Generic;
using Common.ViewModels;
using Common.Caching;
using Common.Utilities;
using Field.Service;
using Field.Models;
using Xamarin.Forms;
using Realms;
using Common.Controls;
using Field.Caching;

namespace Field.ViewModels
{
    public class SelectControlPlanItemsViewModel : ViewModelBase
    {
        private APP_ControlPlan _ControlPlan;
        public APP_ControlPlan ControlPlan
        {
            get => _ControlPlan;
            set
            {
                _ControlPlan = value;
                OnPropertyChanged();
            }
        }

        private List<APP_ControlPlanItem> _SelectedItems;
        public List<APP_ControlPlanItem> SelectedItems
        {
            get => _SelectedItems;
            set
            {
                _SelectedItems = value;
                OnPropertyChanged();
            }
        }

        public SelectControlPlanItemsViewModel(int controlPlanID, string planName, List<APP_ControlPlanItem> selectedItems)
        {
            var plan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(controlPlanID);

            PageTitle = planName;
            ControlPlan = plan;
            // The caller's list is stored by reference, so changes made to SelectedItems here also
            // show up in the caller's list.
            SelectedItems = selectedItems;
        }
    }
}
