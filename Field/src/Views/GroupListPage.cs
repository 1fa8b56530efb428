/*
 * Holds two pages. GroupListPage loads the user's groups from the service and lists them, and
 * selecting one opens a GroupPage. GroupPage lists the group's members, opens a member popup on
 * selection, and offers an Add button when the group allows it. After a user is added, GroupPage
 * rebuilds its list from the returned group and raises UserAdded, and GroupListPage stores that
 * group in its matching list item. Each parent detaches its handlers from a child page once that
 * page pops.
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
using Xamarin.Forms;
using Field.Views.Popups;

namespace Field.Views
{
    class GroupListPage : SelectItemPage
    {
        public GroupListPage() : base(L.T("Groups"))
        {
            LoadRemoteData();
            ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Only items carrying an APP_Group open a page; a null item or other data is ignored.
        /// </summary>
        void OnItemSelected(object sender, ListItem item)
        {
            if (item?.Data is APP_Group group)
            {
                var page = new GroupPage(group);
                page.UserAdded += GroupPage_UserAdded;
                page.Popped += GroupPage_Popped;
                PageExtensions.PushAsyncFixed(Navigation, page);
            }
        }

        void GroupPage_Popped(object sender, EventArgs e)
        {
            var page = (GroupPage)sender;
            page.UserAdded -= GroupPage_UserAdded;
            page.Popped -= GroupPage_Popped;
        }

        void GroupPage_UserAdded(object sender, APP_Group e)
        {
            // List item IDs are group IDs (see ToListItem), so this finds the row for the updated
            // group and swaps in the new group object for later openings.
            GetItem(e.ID).Data = e;
        }

        /// <summary>
        /// Connectivity is checked before the busy status is set, so an offline start goes straight
        /// to the error status; any failure while fetching also ends in the error status.
        /// </summary>
        private async void LoadRemoteData()
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                ShowErrorStatus(L.T("No internet connection"), null);
                return;
            }

            UpdateStatus(true);
            try
            {
                var groups = (await WS.Field.GetGroupsAsync()).Value.Select(ToListItem);
                ViewModel.SetCollectionFromList(groups);
                UpdateStatus(false);
            }
            catch (Exception)
            {
                ShowErrorStatus();
            }
        }

        public static ListItem ToListItem(APP_Group group)
        {
            return new ListItem
            {
                ID = group.ID,
                Name = group.Name,
                Navigate = true,
                Data = group
            };
        }
    }

    class GroupPage : SelectItemPage
    {
        private APP_Group Group;

        public event EventHandler<APP_Group> UserAdded;

        /// <summary>
        /// Starts with an empty list sorted by name, and SetGroupCollection then fills it.
        /// </summary>
        public GroupPage(APP_Group group) : base(group.Name, new System.Collections.Generic.List<ListItem>(), null, SortType.Name)
        {
            SetGroupCollection(group);
            ItemSelected += OnItemSelected;
            UpdateButtons();
        }

        void OnItemSelected(object sender, ListItem item)
        {
            if (item == null)
                return;

            // Finds the member whose SiteUserID equals the item ID; if none matches, the popup
            // receives null.
            var page = new AddressBookUserPage(Group.Users2.FirstOrDefault(x => x.SiteUserID == item.ID));
            page.Closed += AddressBookUserPage_OnClosed;
            Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, page);
        }

        void AddressBookUserPage_OnClosed(object sender, EventArgs e)
        {
            var page = sender as AddressBookUserPage;

            if (page != null)
                page.Closed -= AddressBookUserPage_OnClosed;

            // Clears the selection once the member popup closes.
            SelectedItem = null;
        }

        public override System.Collections.Generic.List<ExtendedToolbarItem> GetToolbarItems()
        {
            var list = new System.Collections.Generic.List<ExtendedToolbarItem>();

            // The Add button appears only when the group exists and CanAddUsers is true.
            if (Group?.CanAddUsers == true)
            {
                list.Add(new ExtendedToolbarItem
                {
                    Text = L.T("Add"),
                    IconImageSource = ImageSource.FromFile("Plus.png"),
                    Priority = 1,
                    Order = ToolbarItemOrder.Primary,
                    Command = new Common.Utilities.ClickCommand(AddUser)
                });
            }

            return list;
        }

        private void SetGroupCollection(APP_Group group)
        {
            Group = group;
            // A group with no Users2 list passes null to the collection; UpdateStatus treats that
            // the same as an empty list.
            var listitems = group.Users2?.Select(AddressBookPage.ToListItem);
            ViewModel.SetCollectionFromList(listitems);
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // A null or empty member list both count as zero members and show "No members".
            ViewModel.NoData = (Group.Users2?.Count ?? 0) == 0;
            ViewModel.NoDataText = L.T("No members");
            IsBusy = false;
            ViewModel.SetStatusChanged();
        }

        private async void AddUser()
        {
            var page = new AddGroupUserPage(Group.ID);
            page.UserAdded += AddGroupUser_UserAdded;
            page.Popped += AddGroupUser_Popped;
            // The add page is wrapped in its own navigation page and shown modally; the handlers
            // are attached before it is pushed.
            await PageExtensions.PushModalAsyncFixed(Navigation, new ExtendedNavigationPage(page));
        }

        void AddGroupUser_Popped(object sender, EventArgs e)
        {
            (sender as AddGroupUserPage).UserAdded -= AddGroupUser_UserAdded;
        }

        /// <summary>
        /// Closes the modal add page, rebuilds the member list from the returned group, and
        /// forwards that group to GroupListPage through UserAdded.
        /// </summary>
        void AddGroupUser_UserAdded(object sender, APP_Group group)
        {
            PageExtensions.PopModalAsyncFixed(Navigation);
            SetGroupCollection(group);
            UserAdded?.Invoke(this, group);
        }
    }
}
