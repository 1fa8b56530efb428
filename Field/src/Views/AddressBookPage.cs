/*
 * Shows the project's users as a contact list grouped by initial, and opens a popup with one
 * user's details when one is selected. The list is fetched once, from the constructor, and kept in
 * ProjectUsers. The selection handler searches ProjectUsers by the ID that ToListItem copied from
 * SiteUserID. When the popup closes, its handler unsubscribes and clears the selection.
 */
using System;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.ViewModels;
using Common.Views;
using Field.Services;
using Field.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using static System.String;

namespace Field.Views
{
	public class AddressBookPage : SelectItemPage
	{
		private System.Collections.Generic.List<Service.APP_AddressBookUser> ProjectUsers;

		public AddressBookPage() : base(Common.Utilities.L.T("Contacts"), new System.Collections.Generic.List<ViewModelSearchable<ListItem>.ItemGroup>())
		{
			LoadRemoteData();

			ItemSelected += OnItemSelected;
		}
		private void OnItemSelected(object sender, ListItem item)
		{
			if (item == null)
			{
				return;
			}

			// The match relies on ListItem.ID holding SiteUserID; if no user matches,
			// FirstOrDefault passes null to the details page.
			var vm = new AddressBookUserPage(ProjectUsers.FirstOrDefault(x => x.SiteUserID == item.ID));
			vm.Closed += AddressBookUserPage_OnClosed;
			Navigation.PushPopupAsync(vm);
		}

		private void AddressBookUserPage_OnClosed(object sender, EventArgs e)
		{
			((AddressBookUserPage)sender).Closed -= AddressBookUserPage_OnClosed;
            SelectedItem = null;
		}

        public static ListItem ToListItem(Service.APP_AddressBookUser abu)
		{
            return new ListItem()
            {
                ID = abu.SiteUserID,
                Name = abu.Active ? abu.Name : abu.Name + " (" + Common.Utilities.L.T("invited") + ")",
                VerticalDetail = abu.Company
            };
		}

        private async void LoadRemoteData()
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                ShowErrorStatus(Common.Utilities.L.T("No internet connection"));
                return;
            }

            UpdateStatus();

            try
            {
                ProjectUsers = (await WS.Field.GetProjectUsers2Async()).Value;

                // Users are grouped by their first non-space character in upper case, so a name of
                // "  bob" falls under "B". Null or whitespace names share the key " ". Users are
                // sorted by name inside each group, and the groups are sorted by key.
                var items = ProjectUsers.GroupBy(x => 
	                 IsNullOrWhiteSpace(x.Name) ? " " : x.Name.TrimStart().Substring(0,1).ToUpper(), (alphabat, subUserList) => new ViewModelSearchable<ListItem>.ItemGroup(subUserList.OrderBy(x => x.Name).Select(ToListItem))
	                 {
		                 Name = alphabat
	                 }).OrderBy(x => x.Name).ToList();

                ViewModel.SetCollectionFromList(items);

                UpdateStatus(false);
            }
            catch (Exception)
            {
                ShowErrorStatus();
            }
        }
    }
}
