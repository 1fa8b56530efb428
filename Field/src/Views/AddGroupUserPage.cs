/*
 * Lets the user pick a project user and adds that user to a group through the Field web service.
 * The constructor starts an unawaited load of project users that fills the list. Selecting a user
 * starts an unawaited add call behind a loading popup. On success, UserAdded subscribers receive
 * the updated group; when an extra license is required they receive nothing and an alert is shown
 * instead.
 */
using System;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static System.String;

namespace Field.Views
{
	public class AddGroupUserPage : SelectItemPage
	{
		public event EventHandler<Service.APP_Group> UserAdded;

        /// <summary>
        /// Filled by LoadRemoteData and null until that fetch succeeds.
        /// </summary>
        private System.Collections.Generic.List<Service.APP_AddressBookUser> Users;

        private const int AddUserItemID = -1;

        private int GroupID;

        public AddGroupUserPage(int groupID) : base(Common.Utilities.L.T("Select user"), null)
		{
			LoadRemoteData();

			ItemSelected += OnItemSelected;
			GroupID = groupID;
			IsPresentationStyleModal = true;
			ShowCancelButton = true;
            UpdateButtons();
        }

        private void OnItemSelected(object sender, ListItem item)
        {
            // A null item matches neither branch, because item?.ID is then null and the type
            // pattern fails on a null Data.
            if (item?.ID == AddUserItemID)
            {
                DisplayAlert("Ny bruger", "Hej", "OK");
            }
            else if (item?.Data is Service.APP_AddressBookUser user)
            {
                AddUser(user);
            }
        }

        private async void AddUser(Service.APP_AddressBookUser user)
		{
            // The popup is pushed before the request and popped after the try/catch, so it closes
            // whether the call succeeds, needs a license or throws.
            await Navigation.PushPopupAsyncFixed(new LoadingPopup(Common.Utilities.L.T("Adding...")));

            try
            {
                var result = await WS.Field.AddGroupUserAsync(user.SiteUserID, GroupID);
                if (result.Value.RequiresAdditionalLicense)
                {
                    await DisplayAlert(Common.Utilities.L.T("License required"), Common.Utilities.L.T("Add the user and accept the conditions using your PC."), Common.Utilities.L.T("OK"));
                }
                else
                {
                    UserAdded?.Invoke(this, result.Value.Group);
                }
			}
			catch (Exception ex)
            {
                // Any failure, including a null result Value, lands here and only shows the
                // exception message; UserAdded is not raised.
                await DisplayAlert(Common.Utilities.L.T("An error occurred"), ex.Message, Common.Utilities.L.T("OK"));
            }

            await Navigation.PopPopupAsyncFixed();
            // Clearing the selection lets the same user be tapped again after the attempt.
            SelectedItem = null;
        }

        /// <summary>
        /// ID carries SiteUserID and Data carries the whole user, which OnItemSelected reads back
        /// through the pattern match.
        /// </summary>
        public static ListItem ToListItem(Service.APP_AddressBookUser user)
        {
            return new ListItem()
            {
                ID = user.SiteUserID,
                Name = user.Name,
                Data = user
            };
        }

        private async void LoadRemoteData()
        {
            // With no connection, the list stays empty and only the status message is shown; this
            // method schedules no retry.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                ShowErrorStatus(Common.Utilities.L.T("No internet connection"));
                return;
            }

            UpdateStatus();

            try
            {
                Users = (await WS.Field.GetProjectUsers2Async()).Value;

                var items = Users.Select(ToListItem).ToList();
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
