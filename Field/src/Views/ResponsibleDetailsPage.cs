/*
 * Lists the people behind a role, grouped, and opens a user popup when one is picked. Loading
 * starts from the constructor as an async void call, so the page appears first and shows progress
 * or an error status. Groups from the service are converted with ToItemGroup and ToListItem. A
 * final "Persons" group of ungrouped users is appended. Closing the popup detaches its handler and
 * clears the list selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Service;
using Field.Services;
using Field.ViewModels;
using Field.Views.Popups;
using Rg.Plugins.Popup.Extensions;

namespace Field.Views
{
    class ResponsibleDetailsPage : SelectItemPage
    {
        public ResponsibleDetailsPage(ResponsibleItem item) : base(L.T("Details"))
        {
            // Not awaited, so the constructor returns while the request is still running.
            this.LoadRemoteData(item.Subordinate.Role.RoleID);

            this.ItemSelected += OnItemSelected;
        }

        private void OnItemSelected(object sender, ListItem item)
        {
            var user = item?.Data as APP_ResponsibleDetailsUser;
            // Rows that do not carry a user are ignored.
            if (user == null) return;
            var page = new AddressBookUserPage(user);
            page.Closed += this.AddressBookUserPage_OnClosed;
            this.Navigation.PushPopupAsync(page);
        }

        private void AddressBookUserPage_OnClosed(object sender, EventArgs e)
        {
            ((AddressBookUserPage)sender).Closed -= this.AddressBookUserPage_OnClosed;
            this.SelectedItem = null;
        }

        private async void LoadRemoteData(int roleID)
        {
            // Without a connection only the error status is shown, and no request is made.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                this.ShowErrorStatus(L.T("No internet connection"), null);
                return;
            }

            this.UpdateStatus(true);

            try
            {
                // fetch people
                var e = await WS.Field.GetResponsibleDetailsAsync(roleID);
                var details = e.Value;
                // A null Groups becomes an empty list, so the ungrouped group is still added.
                var groups = details.Groups?.Select(ToItemGroup).ToList();
                if (groups == null)
                    groups = new List<ViewModelSearchable<ListItem>.ItemGroup>();

                // add the ungrouped people at the end
                var ungroupedGroup = new ViewModelSearchable<ListItem>.ItemGroup
                (
                    items: details.Users.Select(ToListItem)
                )
                {
                    Name = L.T("Persons")
                };
                // Appended even when it has no users, so it is always the last group.
                groups.Add(ungroupedGroup);

                // setup content
                this.ViewModel.SetCollectionFromList(groups);

                // update UI finally 
                this.UpdateStatus(false);
            }
            catch (Exception)
            {
                // Any failure in the request or the mapping, including a null Users list, ends in
                // the generic error status.
                this.ShowErrorStatus();
            }
        }

        public static ViewModelSearchable<ListItem>.ItemGroup ToItemGroup(APP_ResponsibleDetailsGroup group)
        {
            return new ViewModelSearchable<ListItem>.ItemGroup(items: group.Users.Select(ToListItem))
            {
                Name = group.Name,
            };
        }

        /// <summary>
        /// IsResponsible drives the detail text, the accessory image and whether the accessory is
        /// shown.
        /// </summary>
        public static ListItem ToListItem(APP_ResponsibleDetailsUser user)
        {
            return new ListItem()
            {
                Name = user.Name,
                Data = user,
                Detail = user.IsResponsible ? L.T("Responsible") : null,
                AccessoryImage = user.IsResponsible ? "DrawingDropDown.png" : null,
                ShowAccessory = user.IsResponsible,
            };
        }
    }
}
