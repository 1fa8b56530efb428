/*
 * Popup page where the user picks what to register next: a task template, a recent task, a
 * checklist, a control or inspection plan item, or a capture. The view model supplies a tree root,
 * and clicks on its nodes are sent to a Select method chosen by the node's data object. Each
 * Select method first closes the popup if the choice matches the previously selected registration.
 * Otherwise it goes through CanProceed, which guards with the shared ItemSelected flag and an
 * optional confirmation. It then builds the matching compose page, which ShowComposePage puts in
 * place of the parent's current page before closing the popup. Choosing a control plan only
 * changes view model state; items picked inside it arrive through ControlPlan_OnItemSelected.
 */
using CarouselView.FormsPlugin.Abstractions;
using Field.Caching;
using Common.Controls;
using Common.Controls.Tree;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Field.Controls;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectedItemChangedEventArgs = Xamarin.Forms.SelectedItemChangedEventArgs;
using TreeView = Common.Controls.Tree.TreeView;
using ScrollableButtonGroup = Common.Controls.ScrollableButtonGroup;
using ExtendedSearchBar = Common.Controls.ExtendedSearchBar;
using Grid = MR.Gestures.Grid;

namespace Field.Views
{
    public partial class SelectRegistrationTypePage : ExtendedPopupPage
    {
        /// <summary>
        /// Host page whose navigation stack is edited; CurrentPage and ShowComposePage read it, so
        /// it must be set before any selection is handled.
        /// </summary>
        public Page ParentPage;
        /// <summary>
        /// When true, CanChangeType asks the user to confirm before the current registration is
        /// replaced.
        /// </summary>
        public bool ConfirmBeforeSelection;
        public SelectRegistrationTypeViewModel ViewModel;

        /// <summary>
        /// Set once CanProceed succeeds, so further clicks are refused; failure paths set it back
        /// to false so the user can pick again.
        /// </summary>
        bool ItemSelected = false;
        /// <summary>
        /// One-shot flag: only the first ItemsSource change scrolls to the selected item.
        /// </summary>
        bool ScrollToSelectedItemOnStart = true;

        private BimSelection Selection { get; set; }
        /// <summary>
        /// The first page in the parent's stack; ShowComposePage replaces this page, and CanProceed
        /// refuses to continue when it is null.
        /// </summary>
        private Page CurrentPage => ParentPage.Navigation.NavigationStack.FirstOrDefault();
        private Action<RegistrationSentResult> SentCallback { get; set; }
        /// <summary>
        /// When set, its title, locations, description and checklist links are copied into the task
        /// that SelectTask creates.
        /// </summary>
        public PostTask ExistingTask { get; set; }
        public ObservableCollection<Common.Models.DocumentFile> ExistingPhotos { get; set; }

        /// <summary>
        /// previouslySelectedID and previouslySelectedType identify the registration being edited,
        /// so picking it again just closes the popup; the view model only learns whether a
        /// selection exists.
        /// </summary>
        public SelectRegistrationTypePage(int? previouslySelectedID, RegistrationType previouslySelectedType, BimSelection selection, Action<RegistrationSentResult> sentCallback,
                                          bool onlyShowTasks = false, List<APP_TaskTemplate> filteredTasks = null, int? predefinedSafetyCategoryID = null)
        {
            InitializeComponent();

            ViewModel = new SelectRegistrationTypeViewModel(previouslySelectedID, previouslySelectedType, selection != null,
                                                            onlyShowTasks, filteredTasks, predefinedSafetyCategoryID);

            BindingContext = ViewModel;
            // Subscribed before the first SetListItems so that any later tree rebuild in the view
            // model rewires the tree view.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            Selection = selection;
            SentCallback = sentCallback;
            ViewModel.ZonesForStatistics = Selection?.Zones;

            var registrationTypeOptions = RegistrationUtilities.GetSegmentedControlOptions(ViewModel.AllowedRegistrationModes);

            // The mode buttons appear only when more than one registration mode is allowed;
            // otherwise their row collapses to zero height and is hidden.
            if (registrationTypeOptions.Count > 1)
            {
                ScrollableButtonGroupControl.Buttons = registrationTypeOptions
                                                       .Select(x => new GroupButtonItem
                                                       {
                                                           ID = x.ID,
                                                           Text = x.Text,
                                                           DataObject = x.Data
                                                       })
                                                       .ToList();
                
                ScrollableButtonGroupControl.ButtonClicked += ScrollableButtonGroupControl_ButtonClicked;
                // Button IDs are mode names as strings, and the click handler parses them back
                // with ToRegistrationType.
                ScrollableButtonGroupControl.SelectedButtonID = ViewModel.RegistrationMode.ToString();
            }
            else
            {
                RegistrationTypeRowDefinition.Height = 0;
                RegistrationTypeScrollableButtonGroupControlContainer.IsVisible = false;
            }
            
            SetListItems();
            // Runs after the tree is built, so a remembered control plan can switch the view model
            // into plan view on open.
            ShowPreviouslySelectedControlPlan();

            BackButtonGrid.AddClickGesture(DeselectControlPlan);
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Redraws the frame to ensure the border is drawn correctly when using VisualState VerticalOptions. 
                RegistrationPopupFrame.MaxHeight -= 1;
                RegistrationPopupFrame.MaxHeight += 1;
                // -1 clears the explicit height request again after the MaxHeight nudge above.
                RegistrationPopupFrame.HeightRequest = -1;
            }

            base.OnAppearing();
        }

        private void ScrollableButtonGroupControl_ButtonClicked(object sender, GroupButtonItem e)
        {
            // A mode change leaves any open control plan and clears the search text, so the new
            // mode starts unfiltered.
            ViewModel.RegistrationMode = RegistrationUtilities.ToRegistrationType(ScrollableButtonGroupControl.SelectedButtonID);
            ViewModel.ControlPlan = null;
            ClearSearchBar();
        }

        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            SetListItems();
        }

        private void SetListItems()
        {
            // Detaches from the old root so clicks are handled only on the tree currently shown.
            if (TypeTreeView.Root != null)
            {
                TypeTreeView.Root.DescendantClicked -= RegistrationTypesTreeRoot_OnDescendantClicked;
            }

            // Read before the root is swapped so the filter can be reapplied; for example, with
            // "rail" typed, the rebuilt tree is searched for "rail" again.
            var searchString = TypeTreeView.Root?.CurrentSearchString;

            TypeTreeView.Root = ViewModel.RegistrationTypesTreeRoot;
            TypeTreeView.Root.DescendantClicked += RegistrationTypesTreeRoot_OnDescendantClicked;

            if (!string.IsNullOrWhiteSpace(searchString))
            {
                TypeTreeView.Root.PerformSearch(searchString);
            }
        }

        private void RegistrationTypesTreeRoot_OnDescendantClicked(object sender, TreeNode treeNode)
        {
            // Assumes every node in this tree is a FieldTreeNode; any other node type throws here.
            var fieldTreeNode = (FieldTreeNode)treeNode;

            SearchBarView.Unfocus();

            // Dispatch is by the node's data object; checklist folders go on only when their type
            // is Checklist, and unmatched objects do nothing.
            switch (fieldTreeNode.DataObject)
            {
                case APP_TaskTemplate task:
                    SelectTask(template: task);
                    break;
                case LatestTaskEntry latestTask:
                    // A recent task is mapped back to its template by TypeID; if no template is
                    // found, SelectTask returns without acting.
                    var template = ProjectCache.Instance.TaskConfiguration.GetTemplate(latestTask.TypeID);
                    SelectTask(template: template, selectedLatestTask: latestTask);
                    Analytics.TrackEvent("Registration", "Latest task");
                    break;

                case APP_ChecklistFolder checklistFolder when checklistFolder.Type == APP_ChecklistFolderTypeEnum.Checklist:
                    SelectChecklist(checklistFolder.ChecklistTypeID.GetValueOrDefault());
                    break;

                case APP_ControlPlan controlPlan:
                    SelectControlPlan(controlPlan);
                    break;

                case CaptureTypeEnum captureTypeEnum:
                    SelectCapture(captureTypeEnum);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false while a selection is already under way or when the parent stack has no
        /// page. After confirmation it clears the four recovery stores, so data from the
        /// registration being replaced is not restored, and then claims ItemSelected.
        /// </summary>
        private async Task<bool> CanProceed()
        {
            if (ItemSelected || CurrentPage == null)
            {
                return false;
            }

            var canChangeType = await CanChangeType();

            if (!canChangeType)
            {
                ItemSelected = false;
                return false;
            }

            TaskDataRecovery.Clear();
            ChecklistDataRecovery.Clear();
            ControlPlanDataRecovery.Clear();
            CaptureDataRecovery.Clear();

            ItemSelected = true;

            return true;
        }

        private async void SelectTask(APP_TaskTemplate template, LatestTaskEntry selectedLatestTask = null, APP_ControlPlanItem controlPlanItem = null)
        {
            if (template == null)
            {
                return;
            }

            // Return early if the selected task is the same the current
            if (ViewModel.PreviouslySelectedID == template.TypeID && ViewModel.PreviouslySelectedType == RegistrationType.Task && selectedLatestTask == null)
            {
                await Navigation.PopPopupAsyncFixed(true);
                return;
            }

            var canProceed = await CanProceed();

            if (!canProceed)
            {
                return;
            }

            // When ExistingTask is null, the copied fields below end up null, or 0 for the two
            // checklist IDs.
            var newTask = TaskUtilities.CreateTask();

            newTask.TypeID = template.TypeID;
            newTask.Title = ExistingTask?.Title;
            newTask.Locations = ExistingTask?.Locations;
            // The description is dropped when it is still the previous template's default, so that
            // text is not carried into the new template.
            newTask.Description = ShouldResetTaskDescription() ? null : ExistingTask?.Description;
            newTask.ChecklistID = ExistingTask?.ChecklistID ?? 0;
            newTask.ChecklistGuid = ExistingTask?.ChecklistGuid;
            newTask.ChecklistDataClassItemID = ExistingTask?.ChecklistDataClassItemID;
            newTask.ChecklistDataClassItemIDDynamicInstanceID = ExistingTask?.ChecklistDataClassItemIDDynamicInstanceID;
            newTask.ChecklistTemplateID = ExistingTask?.ChecklistTemplateID ?? 0;

            if (controlPlanItem != null)
            {
                // A plan item replaces the copied title; for example, item number 4.2 with subject
                // Railings gives "4.2 Railings".
                newTask.Title = $"{controlPlanItem.ItemNumber} {controlPlanItem.Subject}";
            }

            // Safety observations are left out of the latest-tasks list update.
            if (selectedLatestTask != null && !template.IsSafetyObservation)
            {
                ProjectCache.Instance.LatestTasks.UpdateItem(selectedLatestTask, newTask);
            }

            var composeTaskPage = new ComposeTaskPage(newTask, Selection, false, null, false, ExistingPhotos, controlPlanItem, ViewModel.PredefinedSafetyCategoryID);

            // Unsaved changes on the page being replaced carry over as a changed flag on the new
            // page.
            if (CurrentPage is ComposeTaskPage currentComposeTaskPage && currentComposeTaskPage.IsChanged)
            {
                composeTaskPage.SetIsChanged();
            }

            ShowComposePage(composeTaskPage);
        }

        /// <summary>
        /// checkProceed is false when the caller has already passed CanProceed; a second call would
        /// see ItemSelected set and refuse.
        /// </summary>
        private async void SelectChecklist(int checklistTypeID, bool checkProceed = true)
        {
            // Return early if the selected checklist is the same the current
            if (ViewModel.PreviouslySelectedID == checklistTypeID && ViewModel.PreviouslySelectedType == RegistrationType.Checklist)
            {
                await Navigation.PopPopupAsyncFixed(true);
                return;
            }

            if (checkProceed && !await CanProceed())
            {
                return;
            }

            // The tuple holds the template, a success flag, and an alert title and message used
            // when the check fails.
            var result = ChecklistUtilities.IsChecklistTemplateAvailable(checklistTypeID);

            var template = result.Item1;
            var availableSuccess = result.Item2;
            var availableTitle = result.Item3;
            var availableMessage = result.Item4;

            // On failure the popup stays open, ItemSelected is released and the reason is shown.
            if (!availableSuccess)
            {
                ItemSelected = false;
                await DisplayAlert(availableTitle, availableMessage, L.T("OK"));
                return;
            }

            // A second check runs with the resolved template and whether a selection exists; on
            // success it returns the checklist to compose.
            var result2 = ChecklistUtilities.CanCreateChecklist(template, Selection != null);

            var checklist = result2.Item1;
            var createSuccess = result2.Item2;
            var createTitle = result2.Item3;
            var createMessage = result2.Item4;

            if (!createSuccess)
            {
                ItemSelected = false;
                await DisplayAlert(createTitle, createMessage, L.T("OK"));
                return;
            }

            var composePage = ChecklistUtilities.GetComposeChecklistPage(checklist, checklistTypeID, Selection);

            ShowComposePage(composePage);
        }

        /// <summary>
        /// Navigates nowhere; it only sets the view model's control plan, and items picked in that
        /// plan come back through ControlPlan_OnItemSelected.
        /// </summary>
        private void SelectControlPlan(APP_ControlPlan controlPlan)
        {
            ViewModel.ControlPlan = controlPlan;
        }

        /// <summary>
        /// Back button handler: leaves plan view and clears the search so the full type tree shows
        /// again.
        /// </summary>
        private void DeselectControlPlan(VisualElement visualElement)
        {
            ClearSearchBar();
            ViewModel.ControlPlan = null;
        }

        private async void SelectControlPlanItem(APP_ControlPlanItem item)
        {
            // Return early if the selected item is the same the current
            if (ViewModel.PreviouslySelectedID == item.ID && ViewModel.PreviouslySelectedType == RegistrationType.ControlPlanRegistration)
            {
                await Navigation.PopPopupAsyncFixed(true);
                return;
            }

            if (!await CanProceed())
            {
                return;
            }

            // Items with an attached checklist go through the checklist flow, skipping the proceed
            // check they have already passed.
            if (item.AttachedChecklistTypeID != null)
            {
                SelectChecklist(item.AttachedChecklistTypeID.GetValueOrDefault(), false);
                return;
            }

            var newControlPlanRegistration = ControlPlanUtilities.GetNewControlPlanRegistration(item.ID);

            // A missing registration is checked against an empty ID list, and the failure branch
            // below still catches it through the null test.
            var controlPlanEditResult = ControlPlanUtilities.CanEditControlPlanRegistration(newControlPlanRegistration?.ItemIDs ?? new List<int>());
            var controlPlanEditSuccess = controlPlanEditResult.Item1;
            var controlPlanEditTitle = controlPlanEditResult.Item2;
            var controlPlanEditMessage = controlPlanEditResult.Item3;

            if (!controlPlanEditSuccess || newControlPlanRegistration == null)
            {
                // Clears the plan control's selection so the same item can be tapped again after
                // the alert.
                ControlPlan.DeselectAll();
                ItemSelected = false;
                await DisplayAlert(controlPlanEditTitle, controlPlanEditMessage, L.T("OK"));
                return;
            }

            var composePage = new ComposeControlPlanRegistrationPage(newControlPlanRegistration, selection: Selection);
            ShowComposePage(composePage);
        }

        /// <summary>
        /// With no task templates allowed for the item, it goes straight to a plan item
        /// registration. Otherwise an action sheet offers "New check" first, then one entry per
        /// allowed template, each carrying its template as Data.
        /// </summary>
        private async void SelectInspectionPlanItem(APP_ControlPlanItem item)
        {
            var newCheck = new ActionSheetItem(L.T("New check"), "CheckmarkCircle.png");

            var allowedTasks = ProjectCache.Instance.TaskConfiguration.GetAllowedTemplatesForInspectionPlan(item);

            if (allowedTasks.Count == 0)
            {
                SelectControlPlanItem(item);
                return;
            }

            var newTaskItems = allowedTasks
                .Select(task => new ActionSheetItem(task.Name,
                                                    CalbedexUtil.OnPlatform(android: "TaskTemplate.png", ios: "TaskTemplateOutline.png"),
                                                    false,
                                                    Color.Transparent,
                                                    false,
                                                    task))
                .ToList();

            var actionSheetItems = new List<ActionSheetItem> { newCheck };
            actionSheetItems.AddRange(newTaskItems);

            var selectedOption = await ActionSheet.Show(actionSheetItems);

            // Compared by reference to the newCheck instance; a dismissed sheet gives null and
            // matches neither branch.
            if (selectedOption == newCheck)
            {
                SelectControlPlanItem(item);
            }
            else if (selectedOption?.Data is APP_TaskTemplate taskTemplate)
            {
                // Passing the plan item makes SelectTask title the task from its number and
                // subject.
                SelectTask(taskTemplate, null, item);
            }

            // To ensure that nothing is selected when we select another item later on.
            ControlPlan.DeselectAll();
        }

        private void ControlPlan_OnItemSelected(object sender, APP_ControlPlanItem item)
        {
            // If we've selected the inspection plan and the item has no attached checklist
            // we should ask wether the item is ment to be registered to a new check for the item or an inspection task
            if (ViewModel.RegistrationMode == RegistrationMode.InspectionPlan && item.AttachedChecklistTypeID == null)
            {
                SelectInspectionPlanItem(item);
            }
            else
            {
                SelectControlPlanItem(item);
            }
        }

        /// <summary>
        /// This method finds the last viewed item ineither the ControlPlans or Ispections Plans and shows it.
        /// </summary>
        private void ShowPreviouslySelectedControlPlan()
        {
            // Only inspection and test plan modes remember a previous plan; other modes open on
            // the type tree.
            if (ViewModel.RegistrationMode == RegistrationMode.InspectionPlan ||
                ViewModel.RegistrationMode == RegistrationMode.TestPlan)
            {
                var projectSettings = ProjectCache.Instance.Settings;
                var previousItems = (ViewModel.RegistrationMode == RegistrationMode.InspectionPlan)
                    ? projectSettings.InspectionPlanItemIDs
                    : projectSettings.TestPlanItemIDs;
                var previousChecklist = (ViewModel.RegistrationMode == RegistrationMode.InspectionPlan)
                    ? projectSettings.InspectionPlanChecklistTypeID
                    : projectSettings.TestPlanChecklistTypeID;

                // With no stored item IDs and no stored checklist type, the mode's registration
                // and checklist filters are used instead.
                if ((previousItems == null || !previousItems.Any()) && previousChecklist == 0)
                {
                    previousItems = projectSettings.GetControlPlanRegistrationFilter(ViewModel.RegistrationMode)?.ItemIDs;
                    previousChecklist = projectSettings.GetChecklistFilter(ViewModel.RegistrationMode).TypeIDs?.FirstOrDefault() ?? 0;
                }

                // With no item IDs the lookup gets 0; if no plan is found, the checklist type is
                // tried next when it is positive.
                var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanFromItemID(previousItems?.FirstOrDefault() ?? 0);

                if (controlPlan == null && previousChecklist > 0)
                {
                    controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(previousChecklist).Item1;
                }
                
                if (controlPlan != null)
                {
                    SelectControlPlan(controlPlan);
                }
            }
        }

        private async void SelectCapture(CaptureTypeEnum captureType)
        {
            if (!await CanProceed())
            {
                return;
            }

            var composeCapturePage = new CaptureGalleryPage(Selection, captureType);
            ShowComposePage(composeCapturePage);
        }

        /// <summary>
        /// The page must implement IComposePage, or the cast throws. The sent callback is set
        /// before the page replaces CurrentPage in the parent's stack, and the popup is then
        /// closed.
        /// </summary>
        private async void ShowComposePage(Page newPage)
        {
            var composePage = (IComposePage)newPage;

            composePage.RegistrationSentCallback = SentCallback;

            ParentPage.Navigation.ReplacePage(CurrentPage, newPage);
            await Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Without ConfirmBeforeSelection the answer is true and no dialog is shown; otherwise it
        /// is the dialog's result, where Cancel gives false.
        /// </summary>
        private async Task<bool> CanChangeType()
        {
            var canChangeType = true;

            if (ConfirmBeforeSelection)
            {
                var result = await DisplayAlert(
                    L.T("Are you sure you want to change type?"),
                    L.T("Unsaved changes will be lost."),
                    L.T("Change type"),
                    L.T("Cancel"));

                canChangeType = result;
            }

            return canChangeType == true;
        }

        /// <summary>
        /// True only when the previous task template's default description equals the existing
        /// task's description. For example, with a default of "Check railing" left unchanged, the
        /// description is reset; after an edit it is kept.
        /// </summary>
        private bool ShouldResetTaskDescription()
        {
            if (ViewModel.PreviouslySelectedType == RegistrationType.Task &&
                ViewModel.PreviouslySelectedID != null &&
                ExistingTask != null)
            {
                var previousTask = ProjectCache.Instance.TaskConfiguration.GetTemplate(ViewModel.PreviouslySelectedID.Value);

                if (previousTask != null && previousTask.DefaultDescription == ExistingTask.Description)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expandable nodes open on tap and leaves get OnClicked; selections that are not
        /// FieldTreeNodes are ignored.
        /// </summary>
        private void TypeTreeView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is FieldTreeNode selectedItem))
            {
                return;
            }

            if (selectedItem.IsExpandable)
            {
                selectedItem.OnExpand();
            }
            else
            {
                selectedItem.OnClicked();
            }
        }

        private void SearchBar_OnSearchButtonPressed(object sender, EventArgs e)
        {
            SearchBarView?.Unfocus();
        }

        private async void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The search goes to the control plan list while a plan is shown, and to the type tree
            // otherwise.
            if (ViewModel.ShowControlPlan)
            {
                await ControlPlan.PerformSearch(e.NewTextValue);
            }
            else
            {
                ViewModel.RegistrationTypesTreeRoot.PerformSearch(e.NewTextValue);
            }
        }

        private void ClearSearchBar()
        {
            SearchBarView.Text = null;
        }

        /// <summary>
        /// The items take a small amount of time to be set and then we want to scroll to the item. iOS has
        /// a habit of crashing that's why maybe this hack is needed.
        /// </summary>
        private void TypeTreeView_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ItemsSource changes matter. On iOS the scroll waits 75 ms first, and the
            // continuation runs off the UI thread, hence BeginInvokeOnMainThread.
            if (e.PropertyName == nameof(Common.Controls.Tree.TreeView.ItemsSource))
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Task.Delay(75).ContinueWith(t => Device.BeginInvokeOnMainThread(ScrollToSelectedItem));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(ScrollToSelectedItem);
                }
            }
        }

        private void ScrollToSelectedItem()
        {
            if (!ScrollToSelectedItemOnStart)
            {
                return;
            }
            
            ScrollToSelectedItemOnStart = false;

            // Takes the first node marked IsSelected; entries that are not FieldTreeNodes count as
            // unselected.
            var selectedItem = TypeTreeView.ItemsSource.GetList().FirstOrDefault(x => (x as FieldTreeNode)?.IsSelected ?? false);

            // if not the host page will push up when entering in a statement (select task page) and returning back.
            var scrollPosition = Device.RuntimePlatform == Device.iOS ? ScrollToPosition.Center : ScrollToPosition.MakeVisible;
            // Nothing scrolls when no node is selected, and the scroll is not animated.
            if(selectedItem!=null)
                TypeTreeView.ScrollToItem(selectedItem, scrollPosition, false);
        }
    }
}
