/*
 * Shows one control plan's items with a search bar that filters them. Each of the four
 * constructors narrows the plan differently: by plan only, by zone, by building base and room, or
 * by element. Each one creates the view model, attaches it, builds the XAML and then wires up the
 * search. Picking an item opens its checklist list when a checklist type is attached, and
 * otherwise its registration list. Either way, the view model's zone, building, element, room and
 * planned-registration settings are passed on so the next page keeps the same scope.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.Controls;
using Field.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ControlPlanPage : ExtendedContentPage
    {
        private ViewModels.ControlPlanViewModel ViewModel;

        /// <summary>
        /// All constructors keep the same order: view model first, then InitializeComponent, then
        /// SetupUI.
        /// </summary>
        public ControlPlanPage(int controlPlanID)
        {
            ViewModel = new ViewModels.ControlPlanViewModel(controlPlanID);
            this.SetViewModel(ViewModel);

            InitializeComponent();
            SetupUI();
        }

        public ControlPlanPage(int controlPlanID,
                               string zone,
                               int? lockedBuildingBaseID,
                               List<int> filteredItemIDs)
        {
            ViewModel = new ViewModels.ControlPlanViewModel(controlPlanID, zone, lockedBuildingBaseID, filteredItemIDs);
            this.SetViewModel(ViewModel);

            InitializeComponent();
            SetupUI();
        }

        public ControlPlanPage(int controlPlanID,
                               int? lockedBuildingBaseID,
                               string roomExternalID,
                               List<int> filteredItemIDs)
        {
            ViewModel = new ViewModels.ControlPlanViewModel(controlPlanID, lockedBuildingBaseID, roomExternalID, filteredItemIDs);
            this.SetViewModel(ViewModel);
            
            InitializeComponent();
            SetupUI();
        }

        public ControlPlanPage(int controlPlanID, string elementUniqueID, List<int> filteredItemIDs)
        {
            ViewModel = new ViewModels.ControlPlanViewModel(controlPlanID, elementUniqueID, filteredItemIDs);
            this.SetViewModel(ViewModel);

            InitializeComponent();
            SetupUI();
        }

        /// <summary>
        /// Must run after InitializeComponent, because SearchBarView only exists once the XAML has
        /// been built.
        /// </summary>
        private void SetupUI()
        {
            SearchBarView.Placeholder = "Search".T();
            SearchBarView.TextChanged += SearchTextChanged;
            SearchBarView.SearchButtonPressed += SearchButtonPressed;
        }

        /// <summary>
        /// With a checklist type, ZoneName goes on as a one-element list, or null when unset.
        /// Without one, the registration list gets LockedZoneName instead.
        /// </summary>
        private void ControlPlan_OnItemSelected(object sender, APP_ControlPlanItem item)
        {
            if (item.AttachedChecklistTypeID.HasValue)
            {                
                Navigation.PushAsyncFixed(new ChecklistListPage(item.AttachedChecklistTypeID.Value, item.ID, ViewModel.ZoneName == null ? null : new List<string>() { ViewModel.ZoneName }, ViewModel.LockedBuildingBaseID, ViewModel.ElementUniqueID, ViewModel.RoomExternalID, ViewModel.ShowPlannedRegistrations));
            }
            else
            {            
                Navigation.PushAsyncFixed(new ControlPlanRegistrationListPage(item.ID, ViewModel.LockedZoneName, ViewModel.LockedBuildingBaseID, ViewModel.ElementUniqueID, ViewModel.RoomExternalID, ViewModel.ShowPlannedRegistrations));
            }
        }

        /// <summary>
        /// Runs a search on every text change, so each keystroke filters the ControlPlan control
        /// again.
        /// </summary>
        private async void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            await ControlPlan.PerformSearch(args.NewTextValue);
        }

        /// <summary>
        /// Removes focus from the search bar, since results already update as the text changes.
        /// </summary>
        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        public override string ToString()
        {
            // Null-conditional access keeps ToString working before ControlPlan is loaded; a null
            // just adds nothing after the label.
            return base.ToString() +
                " Name=" + ViewModel.ControlPlan?.Name +
                " WorkPackage=" + ViewModel.ControlPlan?.WorkPackageName;
        }

        public override void DisposePage()
        {
            // Only the status bar is disposed here.
            StatusBar?.Dispose();
        }
    }
}
