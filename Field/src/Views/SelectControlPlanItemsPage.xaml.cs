/*
 * Wraps a ControlPlan control in a page that works in one of two selection modes chosen at
 * construction. In SelectInspectionPoint mode the control is single-select, and each picked item
 * is re-raised through this page's ItemSelected event. In SelectFilter mode the control is
 * multi-select, and the secondary toolbar item toggles between "Select all" and "Deselect all"
 * after every selection change. Search bar text is forwarded to the control's search. The selected
 * items are read back as two ID lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Field.Controls;
using Common.Controls;
using Common.Utilities;
using Common.Extensions;
using Common.ViewModels;
using Field.ViewModels;
using Field.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectControlPlanItemsPage : ExtendedContentPage
    {
        public enum SelectionMode
        {
            SelectInspectionPoint,
            SelectFilter
        }

        SelectionMode mode;

        /// <summary>
        /// Items without an AttachedChecklistTypeID contribute their own ID here, while items that
        /// have one go only into SelectedChecklistTypeIDs. A null SelectedItems yields an empty
        /// list rather than null.
        /// </summary>
        public List<int> SelectedControlPlanItemIDs => ViewModel.SelectedItems?.Where(item => item.AttachedChecklistTypeID == null)?.Select(item => item.ID).ToList() ?? new List<int>();

        public List<int> SelectedChecklistTypeIDs => ViewModel.SelectedItems?.Where(item => item.AttachedChecklistTypeID != null)?.Select(item => item.AttachedChecklistTypeID.Value).ToList() ?? new List<int>();

        // Event
        public event EventHandler<APP_ControlPlanItem> ItemSelected;

        public SelectControlPlanItemsViewModel ViewModel { get; set; }

        public SelectControlPlanItemsPage(int controlPlanID, string planName, List<APP_ControlPlanItem> selectedItems, SelectionMode mode)
        {
            // Setup view model
            this.ViewModel = new SelectControlPlanItemsViewModel(controlPlanID, planName, selectedItems);
            this.SetViewModel(this.ViewModel);
            this.InitializeComponent();

            this.SearchBarView.Placeholder = L.T("Search");
            this.SearchBarView.TextChanged += SearchTextChanged;
            this.SearchBarView.SearchButtonPressed += SearchButtonPressed;

            this.mode = mode;
            // Only the event that matches the mode is subscribed. Inspection-point picking also
            // hides attached checklists, whereas filter mode leaves ShowAttachedChecklist as the
            // control sets it.
            if (mode == SelectionMode.SelectInspectionPoint)
            {
                this.ControlPlan.ItemSelected += ControlPlan_ItemSelected;
                this.ControlPlan.Mode = Controls.ControlPlan.SelectionMode.SingleSelect;
                this.ControlPlan.ShowAttachedChecklist = false;
            }
            else if (mode == SelectionMode.SelectFilter)
            {
                this.ControlPlan.ItemsSelected += ControlPlan_ItemsSelected;
                this.ControlPlan.Mode = Controls.ControlPlan.SelectionMode.MultiSelect;
            }

            // In single-select mode this adds no toolbar items.
            SetupToolbar();
        }

        private void ControlPlan_ItemsSelected(object sender, List<APP_ControlPlanItem> items)
        {
            // The toolbar is rebuilt on each change so that its label follows AllItemsAreSelected.
            SetupToolbar();
        }

        private void ControlPlan_ItemSelected(object sender, APP_ControlPlanItem item)
        {
            this.ItemSelected?.Invoke(this, item);
        }

        private void SetupToolbar()
        {
            if (ControlPlan.Mode == Controls.ControlPlan.SelectionMode.MultiSelect)
            {
                // Exactly one secondary item is set. For example, when every item is selected it
                // reads "Deselect all", and after one item is cleared it reads "Select all".
                if (ControlPlan.AllItemsAreSelected)
                {
                    this.SetToolbarItems(new ExtendedToolbarItem[]
                    {
                        new ExtendedToolbarItem
                        {
                            Order = ToolbarItemOrder.Secondary,
                            Text = L.T("Deselect all"),
                            Command = new ClickCommand(DeselectAll)
                        }
                    });
                }
                else
                {
                    this.SetToolbarItems(new ExtendedToolbarItem[]
                    {
                        new ExtendedToolbarItem
                        {
                            Order = ToolbarItemOrder.Secondary,
                            Text = L.T("Select all"),
                            Command = new ClickCommand(SelectAll)
                        }
                    });
                }
            }
        }

        private void SelectAll()
        {
            this.ControlPlan.SelectAll();
            // The toolbar is refreshed right after the bulk change so the label flips to the
            // opposite action.
            SetupToolbar();
        }

        private void DeselectAll()
        {
            this.ControlPlan.DeselectAll();
            SetupToolbar();
        }


        /// <summary>
        /// Every keystroke runs a search with the full new text, including an empty string when the
        /// bar is cleared.
        /// </summary>
        async void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            await this.ControlPlan.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            var searchBar = (sender as SearchBar);
            // Searching already happens as the text changes, so the button only removes focus from
            // the bar.
            searchBar?.Unfocus();
        }

        public override void DisposePage()
        {
            // Both handlers are detached whatever the mode, and removing a handler that was never
            // added has no effect.
            this.ControlPlan.ItemsSelected -= ControlPlan_ItemsSelected;
            this.ControlPlan.ItemSelected -= ControlPlan_ItemSelected;
        }
    }
}
