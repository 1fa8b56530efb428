/*
 * Lists the members of the current FreeBIM project in Administrators and Users groups, and lets
 * non-demo users invite someone by email. Construction starts a remote fetch. Its success callback
 * keeps the raw records in ProjectUsers and hands grouped list items to the inherited view model.
 * Selecting an item looks up its record by SiteUserID and opens it in a popup. The toolbar's New
 * entry opens an email prompt, and a successful invitation runs the same fetch again to refresh
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.ModuleFreeBIM.Views.Popups;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Field.Views;
using Field.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Field.ModuleFreeBIM.Views
{
    public class UserListPage : SelectItemPage
    {
        /// <summary>
        /// Holds the records from the last successful fetch. It stays null until then and maps a
        /// selected list item back to its user.
        /// </summary>
        private List<APP_AddressBookUser> ProjectUsers;

        public UserListPage() : base(ModulesUtilities.TabName(ModulesTabbedPage.FieldTab.FreeBimUsers, true),
                                     new List<ViewModelSearchable<ListItem>.ItemGroup>(),
                                     null,
                                     SortType.Alphabetically)
        {
            this.LoadRemoteData();
            this.ItemSelected += OnItemSelected;
        }

        private void OnItemSelected(object sender, ListItem item)
        {
            // Ignores null items, so no popup opens without a selection.
            if (item == null) return;

            // FirstOrDefault hands null to the popup when no record matches the item's ID, for
            // example before the first fetch completes.
            var popup = new AddressBookUserPage(ProjectUsers.FirstOrDefault(x => x.SiteUserID == item.ID));
            popup.BackgroundClicked += AddressBookUserPage_BackgroundClicked;

            this.Navigation.PushPopupAsync(popup);
        }

        private void AddressBookUserPage_BackgroundClicked(object sender, EventArgs e)
        {
            var popup = (AddressBookUserPage) sender;
            // Unsubscribing keeps each popup's handler to a single run. Clearing SelectedItem
            // leaves the list without a highlighted row after the popup is dismissed.
            popup.BackgroundClicked -= AddressBookUserPage_BackgroundClicked;

            this.SelectedItem = null;
        }

        public override List<ExtendedToolbarItem> GetToolbarItems()
        {
            var returnVal = new List<ExtendedToolbarItem>();
            // Demo users get an empty toolbar, so they have no way to reach the invite prompt.
            if (!UserData.IsDemoUser)
            {
                returnVal.Add(new ExtendedToolbarItem
                {
                    Text = L.T("New"),
                    IconImageSource = "Plus.png",
                    Priority = 1,
                    Order = ToolbarItemOrder.Secondary,
                    Command = new ClickCommand(this.ShowTextEntryPopup)
                });
            }

            return returnVal;
        }


        private void LoadRemoteData()
        {
            // The demo and offline cases show a message and return without fetching, which leaves
            // the current list unchanged.
            if (UserData.IsDemoUser)
            {
                this.ShowErrorStatus(L.T("Thank you for trying Calbedex BIM Viewer"),
                                     L.T(
                                         "This is just a demo project, but you can add as many people as you want by creating your own free project."));
                return;
            }

            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                this.ShowErrorStatus(L.T("No internet connection"));
                return;
            }

            // Marks the page as loading. Only the success callback resets this; the error callback
            // shows the error status instead.
            this.UpdateStatus(true);

            Field.Services.WS.Field.BeginGetFreeBimProjectUsers2((exc, e) =>
             {
                 this.ShowErrorStatus();
             }, r =>
              {
                  this.ProjectUsers = r.Value;
                  // Admins are sorted with project-responsible ones first, because true sorts
                  // before false in descending order. Non-admins keep the order the server
                  // returned.
                  var admins = new ViewModelSearchable
                      <ListItem>.ItemGroup(r.Value.Where(x => x.IsAdmin)
                                                 .OrderByDescending(x => x.IsProjectResponsible)
                                                 .Select(AddressBookPage.ToListItem))
                  {
                      Name = L.T("Administrators")
                  };

                  var users = new ViewModelSearchable<ListItem>.ItemGroup(r.Value.Where(x => !x.IsAdmin)
                                                                              .Select(AddressBookPage.ToListItem))
                  {
                      Name = L.T("Users")
                  };

                  var allUsers = new List<ViewModelSearchable<ListItem>.ItemGroup>();
                  // Empty groups are skipped. If the project has no users at all, the view model
                  // receives an empty list.
                  if (admins.Any())
                  {
                      allUsers.Add(admins);
                  }

                  if (users.Any())
                  {
                      allUsers.Add(users);
                  }

                  this.ViewModel.SetCollectionFromList(allUsers);
                  this.UpdateStatus(false);
              });
        }

        private void ShowTextEntryPopup()
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                this.DisplayAlert(L.T("No connection"), L.T("Make sure you have an internet connection and try again."),
                                  L.T("OK"));
                return;
            }

            // Caps the length of the email address typed into the prompt at 254 characters.
            var maxEntryLength = 254;
            new TextAlert(
                          L.T("Invite user"), null, maxEntryLength,
                          async userInput =>
                          {
                              // A null input is skipped. The analytics event fires only when
                              // AddNewUser returns true.
                              if (userInput != null)
                              {
                                  if (await this.AddNewUser(userInput.Text))
                                  {
                                      Analytics.TrackEvent("FreeBIM", "Added user", "UserListPage", 0);
                                  }
                              }
                          })
            {
                Placeholder = L.T("Enter email address..."),
                PrimaryButton = L.T("Invite")
            }.Display();
        }


        private async Task<bool> AddNewUser(string email)
        {
            // An invalid address is rejected before any popup or request, and the method returns
            // false.
            if (!CalbedexUtil.IsValidEmailAddress(email))
            {
                await this.DisplayAlert(L.T("Please enter a valid email address."), null, L.T("OK"));
                return false;
            }

            // The loading popup is pushed before the try block and popped after the catch, so it
            // closes whether the invitation succeeds or fails.
            await this.Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Sending invitation...")), true);

            var failed = false;
            try
            {
                await Services.WS.Field.InviteFreeBimUserAsync(email);
                // This call isn't awaited. It only starts the refresh, so the list may update
                // after the loading popup has closed.
                this.LoadRemoteData();
            }
            catch (Exception e)
            {
                // The error alert is awaited while the loading popup is still shown, and the
                // method then reports failure through the flag.
                await DisplayAlert(L.T("Invitation failed"), e.Message, L.T("OK"));
                failed = true;
            }


            await this.Navigation.PopPopupAsyncFixed(true);

            return !failed;
        }
    }
}
