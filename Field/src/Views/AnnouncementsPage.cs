/*
 * Lists active announcements and tracks which ones are new to the user across reloads while the
 * page lives. The constructor snapshots the stored last-open time. Each successful load stores the
 * current time as the new last-open time and builds items through ToListItem, which marks
 * announcements newer than the snapshot as unread and remembers their IDs. Opening an announcement
 * marks it read and pushes a details popup. Pull to refresh moves the snapshot forward and reloads
 * without the loading status.
 */
using System;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Field.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using static System.String;

namespace Field.Views
{
    public class AnnouncementsPage : SelectItemPage
    {
        public Action AnnouncementsLoaded { get; set; }

        /// <summary>
        /// This is the unread cut-off: announcements created after it are marked unread. It is kept
        /// apart from the stored last-open time, which each load overwrites.
        /// </summary>
        private DateTime CurrentSessionOpenTime;
        /// <summary>
        /// IDs shown as unread during this page's life, so they stay unread after a refresh has
        /// moved the cut-off past their creation time, until they are opened.
        /// </summary>
        private System.Collections.Generic.HashSet<int> CurrentSessionUnreadIds;

        public AnnouncementsPage() : base(Empty, null)
        {
            ViewModel = new SelectItemViewModel
            {
                IsPullToRefreshEnabled = true,
                PullToRefreshCommand = new Command(ExecutePullToRefresh),
                RefreshCommand = new Command(() =>
                {
                    LoadRemoteData();
                }),
                PageTitle = L.T("Announcements"),
                ShowRefreshButton = true
            };

            this.SetViewModel(ViewModel);
            ViewModel.SetOrderBy(SortType.None);

            CurrentSessionOpenTime = AnnouncementUtilities.LastTimeAnnouncementPageOpen;
            CurrentSessionUnreadIds = new System.Collections.Generic.HashSet<int>();

            LoadRemoteData();
        }

        protected override void OnItemSelected(ListItem selectedItem)
        {
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.Data is APP_Announcement announcement)
            {
                AnnouncementUtilities.MarkAsRead(selectedItem);
                // Removing the ID lets a later reload show the announcement as read, unless its
                // creation time is still after the cut-off.
                CurrentSessionUnreadIds.Remove(announcement.ID);

                var vm = new AnnouncementDetailsPage(announcement);
                vm.Popped += AnnouncementDetailsPage_OnClosed;
                Navigation.PushPopupAsync(vm);
            }
        }

        private void AnnouncementDetailsPage_OnClosed(object sender, EventArgs e)
        {
            ((AnnouncementDetailsPage)sender).Popped -= AnnouncementDetailsPage_OnClosed;
            SelectedItem = null;
        }

        private async void LoadRemoteData(bool showLoading = true)
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                ShowErrorStatus(L.T("No internet connection"));
                return;
            }

            if (showLoading)
            {
                UpdateStatus();
            }

            try
            {
                var announcements = (await WS.Field.GetActiveAnnouncementsAsync()).Value;
                var items = announcements.Select(ToListItem);

                // The stored time is updated before the list is built; pull to refresh or the next
                // page instance uses it as the cut-off.
                AnnouncementUtilities.LastTimeAnnouncementPageOpen = DateTime.Now;
                AnnouncementsLoaded?.Invoke();

                ViewModel.SetCollectionFromList(items);

                // An empty result shows a message in place of the list and skips
                // UpdateStatus(false).
                if (ViewModel.GetItemCount() == 0)
                {
                    ShowErrorStatus(L.T("No announcements"));
                    return;
                }

                UpdateStatus(false);
            }
            catch (Exception)
            {
                ShowErrorStatus();
            }
        }

        private void ExecutePullToRefresh()
        {
            ViewModel.IsPullingToRefresh = true;
            // Example: the page opens with stored time T0, and announcement A, created after T0,
            // shows as unread; the load then stores T1. Refreshing sets the cut-off to T1, so A is
            // no longer newer, but its ID in CurrentSessionUnreadIds keeps it unread until it is
            // opened.
            CurrentSessionOpenTime = AnnouncementUtilities.LastTimeAnnouncementPageOpen;

            LoadRemoteData(false);

            ViewModel.IsPullingToRefresh = false;
        }

        public ListItem ToListItem(APP_Announcement ano)
        {
            var item = new ListItem()
            {
                ID = ano.ID,
                Name = ano.Title,
                VerticalDetail = ano.CreatedString,
                Data = ano,
                SearchString = ano.Description
            };

            // Either test marks the item unread, and the ID is recorded so the next reload keeps
            // it unread.
            if (CurrentSessionUnreadIds.Contains(ano.ID) || ano.CreatedDate > CurrentSessionOpenTime)
            {
                AnnouncementUtilities.MarkAsUnread(item);
                CurrentSessionUnreadIds.Add(ano.ID);
            }
            else
            {
                AnnouncementUtilities.MarkAsRead(item);
            }

            return item;
        }
    }
}
