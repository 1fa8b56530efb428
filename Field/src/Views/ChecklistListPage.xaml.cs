/*
 * Shows a filterable, searchable list of checklists and routes the user from it to composing,
 * opening, mapping, downloading or printing checklists. A view model does the loading and
 * counting. The page keeps its status segmented control in step with that view model's counts
 * through the CountChanged event. Both constructors run Setup, which starts a background load,
 * builds the XAML, selects the Started status and picks toolbar items by access rights. Filter,
 * print and download popups are subscribed to on open and unsubscribed when they pop or close, so
 * finished popups do not keep calling back into this page.
 */
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.Views
{
    public partial class ChecklistListPage : ExtendedContentPage
    {
        /// <summary>
        /// Public field holding the page's view model, which is also the binding context; it is set
        /// before Setup, which reads it immediately.
        /// </summary>
        public ChecklistListViewModel ViewModel;
        /// <summary>
        /// Stays false when the page is built from a ready view model, so only the first
        /// constructor can add the Planned count to the status control.
        /// </summary>
        private readonly bool ShowPlannedRegistrations;
        private bool justCreated = true;

        /// <summary>
        /// Builds its own view model from the type and optional scope filters; the list header
        /// stays only when a control plan item or zone names were given.
        /// </summary>
        public ChecklistListPage(int typeID, int? controlPlanItemID = null, List<string> zoneNames = null,
            int? filterLockedBuildingBaseID = null, string elementUniqueID = null, string roomExternalID = null, bool showPlannedRegistrations = false)
        {
            ViewModel = new ChecklistListViewModel(typeID, controlPlanItemID, zoneNames, filterLockedBuildingBaseID, elementUniqueID, roomExternalID);
            BindingContext = ViewModel;
            ShowPlannedRegistrations = showPlannedRegistrations;
            Setup();

            // Example: opening with just a typeID (both arguments null) hides the header, while
            // passing zoneNames alone keeps it.
            if (controlPlanItemID == null && zoneNames == null)
            {
                ChecklistView.Header = null;
            }
        }

        /// <summary>
        /// Used by the factory methods below; this path always hides the header and never shows the
        /// Planned count.
        /// </summary>
        public ChecklistListPage(ChecklistListViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;
            Setup();
            ChecklistView.Header = null;
        }

        /// <summary>
        /// Builds a room-scoped view model and hands it to the view-model constructor.
        /// </summary>
        public static ChecklistListPage CreateForRoom(string pageTitle, string roomName, int baseBuildingID)
        {
            var viewModel = ChecklistListViewModel.CreateForRoom(pageTitle, roomName, baseBuildingID);
            return new ChecklistListPage(viewModel);
        }

        /// <summary>
        /// Builds a zone-scoped view model and hands it to the view-model constructor.
        /// </summary>
        public static ChecklistListPage CreateForZone(string pageTitle, string zoneName, int baseBuildingID)
        {
            var viewModel = ChecklistListViewModel.CreateForZone(pageTitle, zoneName, baseBuildingID);
            return new ChecklistListPage(viewModel);
        }

        /// <summary>
        /// Builds a view model scoped to one 3D element, identified by its unique ID, and hands it
        /// to the view-model constructor.
        /// </summary>
        public static ChecklistListPage CreateForElement3D(string pageTitle, string elementUniqueID, int baseBuildingID)
        {
            var viewModel = ChecklistListViewModel.CreateForElement3D(pageTitle, elementUniqueID, baseBuildingID);
            return new ChecklistListPage(viewModel);
        }

        /// <summary>
        /// The loadFromCache flag is forwarded to the view model's Update; both constructors call
        /// this with the default of true.
        /// </summary>
        private void Setup(bool loadFromCache = true)
        {
            // Subscribed before the load starts so that count changes raised while Update runs are
            // not missed.
            ViewModel.CountChanged += ViewModel_CountChanged;

            // Update runs on a thread-pool thread while the UI is built; a fault is only reported
            // through the continuation, and the page stays open.
            Task.Run(() => ViewModel.Update(loadFromCache))
                .ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);

            // The XAML controls used below, such as RegistrationTypeSegmentedControl and
            // ChecklistView, exist only after this call.
            InitializeComponent();

            // Present segmented control values
            UpdateStatusSegmentedControls();

            // Setup status picker listener - must be done after InitializeComponent
            RegistrationTypeSegmentedControl.SelectedOptionID = ChecklistStatusEnum.Started.ToString();
            RegistrationTypeSegmentedControl.ValueChanged += RegistrationTypeSegmentedControl_ValueChanged;

            // Apply filter
            ViewModel.ChecklistFilter.SetStatus(ChecklistStatusEnum.Started);

            // Setup toolbar items
            SetupToolbarItems();
        }

        /// <summary>
        /// Filter is always offered. Show on drawing and Add appear only for a type-based list. Add
        /// also needs an active template with write access. Prepare for offline needs write access
        /// to existing checklists, or, in a custom list, at least one listed item the user may
        /// write to.
        /// </summary>
        private void SetupToolbarItems()
        {
            var addButton = new ExtendedToolbarItem
            {
                IconImageSource = "Plus.png",
                Order = ToolbarItemOrder.Primary,
                Command = new ClickCommand(Compose_OnClicked)
            };

            var filterButton = new ExtendedToolbarItem
            {
                Text = L.T("Filter (verb)", "Filter"),
                Order = ToolbarItemOrder.Secondary,
                Command = new ClickCommand(Filter_OnClicked)
            };

            var showOnDrawingButton = new ExtendedToolbarItem
            {
                Text = L.T("Show on drawing"),
                Order = ToolbarItemOrder.Secondary,
                Command = new ClickCommand(ShowOnDrawing_OnClicked)
            };

            var downloadButton = new ExtendedToolbarItem
            {
                Text = L.T("Prepare for offline"),
                Order = ToolbarItemOrder.Secondary,
                Command = new ClickCommand(Download_OnClicked)
            };

            // The order of additions sets the order of the items in the toolbar.
            var toolbar = new List<ExtendedToolbarItem> { filterButton };

            // Add created checklist list specific ones
            if (!ViewModel.IsCustomChecklistList)
            {
                toolbar.Add(showOnDrawingButton);

                if (ViewModel.TemplateIsActive == true && ViewModel.Template?.HasWriteChecklistAccess == true)
                {
                    toolbar.Add(addButton);
                }
            }

            // Add download button if user has checklist access or in custom checklist context, checklists are available.
            if (ViewModel.Template.HasWriteAccessToExistingChecklists()
                || (ViewModel.IsCustomChecklistList && ChecklistUtilities.AnyChecklistCompactItemsWithWriteAccess(ViewModel.UngroupedItems)))
            {
                toolbar.Add(downloadButton);
            }

            SetToolbarItems(toolbar);
        }

        /// <summary>
        /// CountChanged can fire from the background Update task, so rebuilding the control is
        /// marshalled to the main thread.
        /// </summary>
        private void ViewModel_CountChanged(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(UpdateStatusSegmentedControls);
        }

        /// <summary>
        /// Replaces the segment options with freshly counted ones; the Planned count is passed as
        /// null when ShowPlannedRegistrations is false, so it is never queried.
        /// </summary>
        private void UpdateStatusSegmentedControls()
        {
            var startedCount = ViewModel.GetCount(ChecklistStatusEnum.Started);
            var completedCount = ViewModel.GetCount(ChecklistStatusEnum.Completed);
            var plannedCount = ShowPlannedRegistrations ? (int?)ViewModel.GetCount(ChecklistStatusEnum.Planned) : null;

            var options = ChecklistUtilities.GetStatusSegmentedControlOptions(startedCount, completedCount, plannedCount);
            RegistrationTypeSegmentedControl.Children = options;
        }

        /// <summary>
        /// Starts a new checklist for the page's type when three conditions hold: the template is
        /// available, the user may create checklists, and the type has no location links. Otherwise
        /// it shows the most specific explanation.
        /// </summary>
        private async void Compose_OnClicked()
        {
            Analytics.TrackEvent("Registration", "New", nameof(ChecklistListPage));

            var (typeWithFilters, templateIsAvailable, unavailableMessage, unavailableDetails) = ChecklistUtilities.IsChecklistTemplateAvailable(ViewModel.TypeID);
            // Location activity is not checked here because a checklist composed from the list is
            // not tied to a location.
            var (composeChecklist, userCanCreateChecklist, messageToUser, fixSuggestion) = ChecklistUtilities.CanCreateChecklist(ViewModel.TypeID, checkIsLocationActive: false);

            // A linked type can only get new checklists from a zone or room on a drawing, so the
            // alert points the user there instead of opening a form.
            var typeHasLinks = typeWithFilters?.IsLinked() == true;
            if (typeHasLinks)
            {
                if (typeWithFilters.LocationLinkType == LocationLinkTypeEnum.ZoneLayer)
                {
                    unavailableMessage = string.Format(L.T("'{0}' is associated with zones"), typeWithFilters.Name);
                    unavailableDetails = L.T("Choose the checklist as a filter on a drawing to see the zones that are associated with checklists and which zones allow for new checklists.");
                }
                else
                {
                    unavailableMessage = string.Format(L.T("'{0}' is associated with rooms"), typeWithFilters.Name);
                    unavailableDetails = L.T("Choose the checklist as a filter on a drawing to see the rooms that are associated with checklists and which rooms allow for new checklists.");
                }
            }

            // This message overrides both the template and link messages. Example: a linked type
            // the user cannot create shows messageToUser, not the zone or room text.
            if (!userCanCreateChecklist)
            {
                unavailableMessage = messageToUser;
                unavailableDetails = fixSuggestion;
            }

            if (templateIsAvailable && userCanCreateChecklist && !typeHasLinks)
            {
                ProjectCache.Instance.Settings.RegistrationMode = RegistrationMode.Form;            // Now only Form registration mode for registrations from checklists

                // The returned page must implement IComposePage for the cast below; once the
                // registration is sent, the callback may push a drawing.
                var page = ChecklistUtilities.GetComposeChecklistPage(composeChecklist, typeWithFilters.TypeID);
                ((IComposePage)page).RegistrationSentCallback = GoToDrawingAfterRegistration;
                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
            }
            else
            {
                await DisplayAlert(unavailableMessage, unavailableDetails, L.T("OK"));
            }
        }

        /// <summary>
        /// Opens drawing selection for the current filter, passing GetCount so counts can be shown
        /// there; GotDrawing receives the chosen drawing.
        /// </summary>
        private void ShowOnDrawing_OnClicked()
        {
            Analytics.TrackEvent("Registration", "Show on drawing", nameof(ChecklistListPage));
            var selection = ViewModel.ChecklistFilter.GetSelection();
            DrawingUtilities.ShowDrawingSelection(GotDrawing, Navigation, selection, ViewModel.GetCount);
        }

        /// <summary>
        /// Closes the modal drawing picker and opens the chosen drawing with a copy of the list
        /// filter. The location filter is removed from that copy, so the list's own filter object
        /// is never modified.
        /// </summary>
        private void GotDrawing(BimSelection selection)
        {
            Navigation.PopModalAsyncFixed();
            var filter = (ChecklistFilter)ViewModel.ChecklistFilter.Clone();
            filter.RemoveLocationFiltering(false);

            // Select checklist symbols visible in drawing
            if (ViewModel.Template?.IsLinked() == true)
            {
                filter.IncludePlanned = true;
                filter.IncludeCompleted = true;
                filter.IncludeStarted = true;
            }

            // The filter is also saved in project settings before the drawing page receives it.
            ProjectCache.Instance.Settings.SetChecklistFilter(filter);
            var drawingPage = new DrawingPage(filter, selection);
            Navigation.PushAsyncFixed(drawingPage);
        }

        /// <summary>
        /// Shows offline preparation as a popup driven by the view model's download view model; the
        /// Closed handler tears it down.
        /// </summary>
        private async void Download_OnClicked()
        {
            Analytics.TrackEvent("Registration", "Download", nameof(ChecklistListPage));
            var offlineDownloadPage = new ActivityPopupPage(ViewModel.GetOfflineDownloadViewModel(), true);
            offlineDownloadPage.Closed += OfflineDownloadClosed;
            await Navigation.PushPopupAsyncFixed(offlineDownloadPage);
        }

        /// <summary>
        /// Closed may be raised off the UI thread; the handler detaches itself and pops all popups
        /// on the main thread.
        /// </summary>
        private void OfflineDownloadClosed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                (sender as ActivityPopupPage).Closed -= OfflineDownloadClosed;
                Navigation.PopAllPopupAsyncFixed();
            });
        }

        /// <summary>
        /// Passes a clone so edits in the filter page do not touch the live filter until one is
        /// chosen; a null Filter passes null.
        /// </summary>
        private async void Filter_OnClicked()
        {
            var filterPage = new Views.Popups.ChecklistFilterMainPage((ChecklistFilter)ViewModel.Filter?.Clone(), ViewModel.IsFilterBuildingLocked);
            filterPage.FilterSelected += ChecklistFilterMainPage_OnFilterSelected;
            filterPage.Popped += ChecklistFilterMainPage_OnPopped;
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(filterPage));
        }

        /// <summary>
        /// Runs however the filter page is dismissed, detaching both handlers so the page can be
        /// released.
        /// </summary>
        private void ChecklistFilterMainPage_OnPopped(object sender, EventArgs e)
        {
            // Unsubscribe
            var filterPage = (Field.Views.Popups.ChecklistFilterMainPage)sender;
            filterPage.FilterSelected -= ChecklistFilterMainPage_OnFilterSelected;
            filterPage.Popped -= ChecklistFilterMainPage_OnPopped;
        }

        /// <summary>
        /// Applies the chosen filter, recounts the status segments and closes the modal filter
        /// page.
        /// </summary>
        private void ChecklistFilterMainPage_OnFilterSelected(object sender, ChecklistFilter filter)
        {
            ViewModel.Filter = filter;
            UpdateStatusSegmentedControls();
            Navigation.PopModalAsyncFixed();
        }

        /// <summary>
        /// Maps the selected segment ID back to a status. An ID that cannot be converted is
        /// reported, and the control is reset to the status the view model already holds.
        /// </summary>
        private void RegistrationTypeSegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Status = RegistrationTypeSegmentedControl.SelectedOptionID.ToChecklistStatus();
            }
            catch (ArgumentOutOfRangeException ex)
            {
                CalbedexUtil.ReportError(ex, "RegistrationTypeSegmentedControl_ValueChanged tried to convert ChecklistStatus: " + RegistrationTypeSegmentedControl.SelectedOptionID);
                RegistrationTypeSegmentedControl.SelectedOptionID = ViewModel.Status.ToString();
            }
        }

        /// <summary>
        /// Searching happens on every keystroke; the search button only hides the keyboard.
        /// </summary>
        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        /// <summary>
        /// Ignores selections that are not checklist items. Items waiting in the outbox open from
        /// their stored action data. Planned items open as a new linked form, and the rest open
        /// through the outbox-aware checklist page.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(ChecklistView.SelectedItem is ChecklistCompactItem))
            {
                return;
            }

            // Load the checklist as a new form using the template
            if (ChecklistView.SelectedItem is OutboxChecklistCompactItem listItem)
            {
                // An outbox item is opened from its queued action's data, looked up by Guid, not
                // from the server copy.
                var action = Outbox<ChecklistAction>.Instance.GetAction(listItem.Guid);

                await OpenChecklist(action);
            }
            else if (ChecklistView.SelectedItem is ChecklistCompactItem item)
            {
                Page page;

                // A planned checklist has no content yet, so it opens as a new compose form linked
                // by plannedID to the planned one, placed at its first location.
                if (item.Status == ChecklistStatusEnum.Planned)
                {
                    var firstSymbol = item.Locations?.FirstOrDefault();
                    var (composeChecklist, userCanCreateChecklist, messageToUser, fixSuggestion, selection) = ChecklistUtilities.CanCreateNewPlannedChecklist(item.TypeID, firstSymbol);

                    if (!userCanCreateChecklist)
                    {
                        await DisplayAlert(messageToUser, fixSuggestion, L.T("OK"));
                        return;
                    }

                    page = ChecklistUtilities.GetComposeChecklistPage(composeChecklist, item.TypeID, selection, plannedID: item.ID);
                }
                else
                {
                    // The template tuple element is unused here; only availability and the
                    // messages matter.
                    var (template, templateIsAvailable, unavailableMessage, unavailableDetails) = ChecklistUtilities.IsChecklistTemplateAvailable(item.TypeID);

                    if (!templateIsAvailable)
                    {
                        await DisplayAlert(unavailableMessage, unavailableDetails, L.T("OK"));
                        // Clearing the selection lets the same row be tapped again after the
                        // alert.
                        ChecklistView.SelectedItem = null;
                        return;
                    }

                    page = ChecklistUtilities.GetChecklistPageWithOutboxCheck(item.TypeID, item.ID, item.Title);
                }

                // A null page means there is nothing to open, and the selection stays until
                // OnAppearing clears it.
                if (page != null)
                {
                    await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
                }
            }
        }

        /// <summary>
        /// Returns true only when a compose page was pushed. A missing action or action without
        /// data returns false silently, and an unavailable template shows an alert and returns
        /// false.
        /// </summary>
        private async Task<bool> OpenChecklist(ChecklistAction action)
        {
            if (action?.Data != null)
            {
                var (template, templateIsAvailable, unavailableMessage, unavailableDetails) = ChecklistUtilities.IsChecklistTemplateAvailable(action.TypeID);

                if (templateIsAvailable)
                {
                    var page = new ExtendedNavigationPage(ChecklistUtilities.GetComposeChecklistPage(action.Data, action.TypeID));
                    await Navigation.PushModalAsyncFixed(page);
                    return true;
                }

                await DisplayAlert(unavailableMessage, unavailableDetails, L.T("OK"));
            }

            return false;
        }

        /// <summary>
        /// Pushes a drawing after a successful send only when one is derived from the result; a
        /// null page means nothing is shown.
        /// </summary>
        private void GoToDrawingAfterRegistration(RegistrationSentResult result)
        {
            var drawingPage = RegistrationUtilities.GetDrawingAfterRegistrationSent(result);

            if (drawingPage != null)
            {
                Navigation.PushAsyncFixed(drawingPage);
            }
        }

        /// <summary>
        /// Clearing SelectedItem on return lets the same row raise a selection again, since the
        /// list view only reports changes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            justCreated = false;

            ChecklistView.SelectedItem = null;
        }

        /// <summary>
        /// Adds the type ID and name to the base description, for example in logs.
        /// </summary>
        public override string ToString() => $"{base.ToString()} TypeID={ViewModel.TypeID} TypeName={ViewModel.TypeName}";

        public override void DisposePage()
        {
            StatusBar?.Dispose();
        }

        /// <summary>
        /// Shows details of the control plan item this list is attached to.
        /// </summary>
        private void Info_OnTapped(object sender, EventArgs e)
        {
            var page = new Field.Views.Popups.ControlPlanItemDetails(ViewModel.AttachedControlPlanItemID);
            Navigation.PushPopupAsyncFixed(page);
        }

        /// <summary>
        /// The action sheet offers only Download PDF. The chosen option is compared by reference
        /// with the item created here.
        /// </summary>
        private async void MoreButtonClicked(object sender, object selectedItem)
        {
            var checklistCompactItem = (ChecklistCompactItem)selectedItem;
            var title = checklistCompactItem.Title;
            var optionsList = new List<ActionSheetItem>();
            var downloadChecklistItem = new ActionSheetItem(L.T("Download PDF"), ImageSource.FromFile("Download.png"));
            optionsList.Add(downloadChecklistItem);

            var selectedOption = await ActionSheet.Show(optionsList, title);

            if (selectedOption == downloadChecklistItem)
            {
                // Checklists still queued in the outbox cannot be printed; the check uses the
                // checklist ID.
                if (Outbox<ChecklistAction>.Instance.ContainsAction(checklistCompactItem.ID))
                {
                    await DisplayAlert(L.T("Cannot download the PDF report while the checklist is in the outbox"), "", L.T("OK"));
                }
                else
                {
                    ShowChecklistPrintPage(checklistCompactItem.ID);
                }
            }
        }

        /// <summary>
        /// Opens the print settings popup; its handlers are detached again in PrintPage_Popped.
        /// </summary>
        private void ShowChecklistPrintPage(int checklistID)
        {
            var printPage = new Field.Views.Popups.PrintChecklistPopupPage(checklistID);
            printPage.PrintSettingsSelected += PrintPage_PrintSettingsSelected;
            printPage.Popped += PrintPage_Popped;
            Navigation.PushPopupAsyncFixed(printPage);
        }

        private void PrintPage_Popped(object sender, EventArgs e)
        {
            var printPage = (Field.Views.Popups.PrintChecklistPopupPage)sender;
            printPage.PrintSettingsSelected -= PrintPage_PrintSettingsSelected;
            printPage.Popped -= PrintPage_Popped;
        }

        /// <summary>
        /// Closes the settings popup and then opens the PDF viewer. The print request is wrapped in
        /// a function, so the viewer starts it, and Task.Run keeps the web-service calls off the UI
        /// thread.
        /// </summary>
        private async void PrintPage_PrintSettingsSelected(object sender, Field.ViewModels.Popups.ChecklistPrintArgs printArgs)
        {
            var checklistID = printArgs.ChecklistID;
            var printSettings = printArgs.ChecklistExportSettings;
            await Navigation.PopPopupAsyncFixed(true);

            var requestResultFunc = new Func<Task<string>>(delegate ()
            {
                return Task.Run(async () =>
                {
                    var client = await WS.GetPrintService();
                    var response = await client.PrintChecklistAsync(checklistID, printSettings);
                    // The response's Value string is what the viewer receives as the request
                    // result.
                    return response.Value;
                });
            });

            var page = PDFViewerPage.GetPage(requestResultFunc, ViewModel.PageTitle);
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }
    }
}
