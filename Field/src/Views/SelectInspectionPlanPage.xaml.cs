/*
 * Shows a list of inspection plans for the given work package and discipline, through the
 * SelectItemPage base. Tapping a plan pushes a SelectControlPlanItemsPage in single-select mode.
 * The control plan item picked there is handed to Callback. The pushed page's handlers are removed
 * when it is popped, and on iOS a close button pops this page from the modal stack.
 */
using System;
using System.Collections.Generic;
using Common.Utilities;
using System.Runtime.CompilerServices;
using Common.ViewModels;
using Common.Controls;
using Common.Views;
using Field.ViewModels;
using Field.Controls;
using Field.Service;
using Common.Extensions;
using Xamarin.Forms;

namespace Field.Views
{
    public class SelectInspectionPlanPage : SelectItemPage
    {
        public Action<APP_ControlPlanItem> Callback;

        SelectInspectionPlanViewModel ViewModel
        {
            get
            {
                return base.ViewModel as SelectInspectionPlanViewModel;
            }
        }

        public SelectInspectionPlanPage(Action<APP_ControlPlanItem> callback, int selectedItemID, int? workPackageID, int? disciplineID) : base(L.T("Select inspection plan"), new SelectInspectionPlanViewModel(selectedItemID, workPackageID, disciplineID))
        {
            this.Callback = callback;
            this.ItemSelected += OnItemSelected;
            SetupUI();
        }

        void SetupUI()
        {
            // Only iOS gets the close button; on other platforms the toolbar is left unchanged.
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            var closeButton = ToolbarExtensions.CreateCloseButton(new ClickCommand(_ => this.Navigation.PopModalAsyncFixed(true)), true, true);
            this.SetToolbarItems(new ExtendedToolbarItem[] { closeButton });
        }

        void OnItemSelected(object sender, ListItem listItem)
        {
            // A tap on an entry that is null or whose Data is not an APP_ControlPlan is ignored.
            var inspectionPlan = listItem?.Data as APP_ControlPlan;
            if (inspectionPlan == null)
            {
                return;
            }

            // The view model's current SelectedItem becomes the preselected list, and when there
            // is none an empty list is passed.
            var selectedItems = this.ViewModel.SelectedItem?.LYield() ?? new List<APP_ControlPlanItem>();
            SelectControlPlanItemsPage page = new SelectControlPlanItemsPage(inspectionPlan.ID, inspectionPlan.Name, selectedItems, SelectControlPlanItemsPage.SelectionMode.SelectInspectionPoint);
            page.ItemSelected += SelectControlPlanItemsPage_ItemSelected;
            page.Popped += SelectControlPlanItemsPage_Popped;
            this.Navigation.PushAsyncFixed(page);
        }

        private void SelectControlPlanItemsPage_ItemSelected(object sender, APP_ControlPlanItem item)
        {
            // Picking an item does not pop any page here; that is left to Callback.
            this.Callback(item);
        }

        private void SelectControlPlanItemsPage_Popped(object sender, System.EventArgs e)
        {
            // Both handlers attached when the page was pushed are removed, so later events from it
            // no longer reach this page.
            var page = ((SelectControlPlanItemsPage)sender);
            page.ItemSelected -= SelectControlPlanItemsPage_ItemSelected;
            page.Popped -= SelectControlPlanItemsPage_Popped;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list selection is cleared each time the page shows, including when returning
            // from the pushed items page.
            this.SelectedItem = null;
        }
    }
}
