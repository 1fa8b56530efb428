/*
 * Main page for preparing offline data. It shows rows for tasks, checklists and drawings, plus a
 * button that clears offline content. Each row opens a sub-page seeded with a copy of the current
 * selection and subscribes to its result event; the handler unsubscribes and stores a copy of the
 * result in the view model. The Download button is bound to DownloadEnabled; accepting checks for
 * a connection and oversized task folders before it opens a download activity popup. When that
 * popup closes, all popups are removed and, unless the download was cancelled, this modal is
 * closed too.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;

using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;

using Field.Caching;
using Field.Service;
using Field.Utilities;
using Field.ViewModels.Popups;

namespace Field.Views.Popups
{
    class OfflineMainPage : TablePage
    {
        OfflineMainViewModel ViewModel;

        /// <summary>
        /// Set to true after a confirmed clear; nothing on this page resets it, so it stays true
        /// for the life of the page.
        /// </summary>
        public bool HasClearedOfflineData;

        public OfflineMainPage()
        {
            ViewModel = new OfflineMainViewModel();
            BindingContext = ViewModel;

            AddOKCancelButtons(L.T("Download"));

            TableFooterText = L.T("offline_mode_warning");

            // The Download button enables and disables with the view model's DownloadEnabled
            // property.
            AcceptButton.SetBinding(ExtendedToolbarItem.IsEnabledProperty, "DownloadEnabled");
        }

        protected override List<FormSection> GetListItems()
        {
            var sections = new List<FormSection>();

            sections.Add(new FormSection
            {
                Children= new List<FormEntry>
                {
                    new NavigateMultiLineFormEntry(ViewModel, "TaskFoldersLabel", "ShowTasks")
                    {
                        Label = L.T("Tasks"),
                        Clicked = TasksClickHandler
                    },
                    new NavigateMultiLineFormEntry(ViewModel, "ChecklistFoldersLabel", "ShowChecklists")
                    {
                        Label = L.T("Checklists"),
                        Clicked = ChecklistsClickHandler
                    }
                }
            });

            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new NavigateMultiLineFormEntry(ViewModel, "BuildingsLabel")
                    {
                        Label = L.T("Drawings"),
                        Clicked = DrawingsClickHandler
                    }
                }
            });

            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new ButtonFormEntry
                    {
                        Value = L.T("Clear offline content"),
                        TextColor = Color.Red,
                        Clicked = ClearOfflineDataClickHandler
                    }
                }
            });

            return sections;
        }

        async void ClearOfflineDataClickHandler()
        {
            // Nothing is cleared unless the user confirms; Cancel leaves the data and the flag
            // unchanged.
            var confirmed = await DisplayAlert(L.T("Are you sure you want to clear all offline data?"), L.T("You can get it again by using the Prepare for offline button."), L.T("Clear"), L.T("Cancel"));

            if (confirmed)
            {
                // A loading popup covers the page while data is cleared, and is popped once the
                // clear finishes.
                await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Clearing data...")));

                // Clearing runs on a worker thread so the loading popup stays responsive; the flag
                // is set only after the clear returns.
                await Task.Run(() => ViewModel.ClearCache());

                HasClearedOfflineData = true;

                await Navigation.PopPopupAsyncFixed();
            }
        }

        protected override void AcceptHandler()
        {
            // Returns at once when DownloadEnabled is false, the same property the button's
            // enabled state is bound to.
            if (!ViewModel.DownloadEnabled)
                return;

            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                // The alert is not awaited; the handler returns right away, and no download popup
                // is opened.
                _ = DisplayAlert(L.T("No connection"), L.T("You cannot prepare for offline when you have no internet connection."), L.T("OK"));
                return;
            }

            // Folders the view model counts as too large block the whole download, not just those
            // folders.
            var fatTaskFolders = ViewModel.GetFatTaskFolders();

            if (fatTaskFolders.Any())
            {
                // For two such folders named A and B, the message lists "A, B".
                var folderNames = CalbedexUtil.Join(", ", fatTaskFolders.Select(x => x.Name));
                var text = string.Format(L.T("offline_task_download_limit_message", "The following folders cannot be downloaded to offline because they contain too many tasks:\n{0}"), folderNames);

                _ = DisplayAlert(L.T("Too many tasks"), text, L.T("OK"));

                return;
            }

            var offlinePage = new ActivityPopupPage(new Field.ViewModels.Popups.OfflineDownloadViewModel(), true);
            // The handler is attached before the popup is pushed, so a close is always reported to
            // this page.
            offlinePage.Closed += OfflineDownloadClosed;

            _ = Navigation.PushPopupAsyncFixed(offlinePage);
        }

        void OfflineDownloadClosed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            var offlinePage = sender as ActivityPopupPage;
            // The handler detaches itself, so this page is notified only once for each download
            // popup.
            offlinePage.Closed -= OfflineDownloadClosed;

            _ = Navigation.PopAllPopupAsyncFixed();

            // A download that is not cancelled also closes this page's modal; on cancel the page
            // stays open.
            if (args != ActivityPopupViewModelBase.ClosedEvent.Cancelled)
            {
                // Only a close that is not Cancelled also closes this page's modal; after a cancel
                // the user stays here.
                _ = Navigation.PopModalAsyncFixed();
            }
        }

        void DrawingsClickHandler()
        {
            // The sub-page gets a copy of the current buildings, or null if none are set, along
            // with the current 3D choice.
            var page = new OfflineDrawingsPage(ViewModel.Buildings?.ToList(), ViewModel.Offline3D);
            page.BuildingsSelected += Page_BuildingsSelected;

            _ = Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// The handler unsubscribes from the page that raised the event, then copies the buildings
        /// into the view model so it does not share the sub-page's list.
        /// </summary>
        void Page_BuildingsSelected(object sender, DrawingResult result)
        {
            ((OfflineDrawingsPage)sender).BuildingsSelected -= Page_BuildingsSelected;

            ViewModel.Offline3D = result.Offline3D;
            ViewModel.Buildings = result.Buildings?.ToList();
        }

        void TasksClickHandler()
        {
            var offlineTasksPage = new OfflineTasksPage(ViewModel.TaskFolders?.ToList());
            offlineTasksPage.TasksSelected += Page_TasksSelected;

            _ = Navigation.PushAsyncFixed(offlineTasksPage);
        }

        /// <summary>
        /// The tasks page sends null when its view model's IncludeAll is set, otherwise its
        /// selected list.
        /// </summary>
        void Page_TasksSelected(object sender, List<APP_TaskFolder> list)
        {
            ((OfflineTasksPage)sender).TasksSelected -= Page_TasksSelected;

            // A null list stays null here; otherwise the view model gets its own copy.
            ViewModel.TaskFolders = list?.ToList();
        }

        void ChecklistsClickHandler()
        {
            var offlineChecklistsPage = new OfflineChecklistsPage(ViewModel.ChecklistFolders?.ToList());
            offlineChecklistsPage.ChecklistsSelected += Page_ChecklistsSelected;

            _ = Navigation.PushAsyncFixed(offlineChecklistsPage);
        }

        void Page_ChecklistsSelected(object sender, OfflineChecklistResult result)
        {
            ((OfflineChecklistsPage)sender).ChecklistsSelected -= Page_ChecklistsSelected;

            // A null result or null list leaves ChecklistFolders null.
            ViewModel.ChecklistFolders = result?.Checklists?.ToList();
        }
    }
}
