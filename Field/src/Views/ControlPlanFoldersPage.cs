/*
 * Shows the control plan folders for one control plan type and opens the matching ControlPlanPage
 * when a folder is picked. The constructor builds the view model, subscribes to ItemsChanged,
 * loads items with Update(true) and then sets the toolbar. ItemsChanged rebuilds the toolbar on
 * the main thread, so the compose button follows the view model's current CanCreateRegistrations.
 * The compose button opens a new registration modally. Once that registration is sent, a callback
 * pushes the related drawing page onto this page's stack.
 */
using System;
using Common.Controls;
using Common.Views;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Controls;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.Views
{
    internal class ControlPlanFoldersPage : SelectItemPage
    {
        private ControlPlanFoldersViewModel ViewModel => base.ViewModel as ControlPlanFoldersViewModel;
        /// <summary>
        /// Starts true so the first OnAppearing skips reloading, because the constructor has
        /// already called Update.
        /// </summary>
        private bool justCreated = true;

        public ControlPlanFoldersPage(ControlPlanTypeEnum type) : base(new ControlPlanFoldersViewModel(type))
        {
            base.BindingContext = ViewModel;
            TopStatusBarEnabled = true;

            // Subscribed before Update so that a change raised by the first load also refreshes
            // the toolbar.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            ViewModel.Update(true);

            SetupToolbarItems();
        }

        private void SetupToolbarItems()
        {
            // When CanCreateRegistrations is false, SetToolbarItems is not called here.
            if (ViewModel.CanCreateRegistrations)
            {
                var compose = new Common.Controls.ExtendedToolbarItem
                {
                    IconImageSource = "Plus.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Common.Utilities.ClickCommand(Compose_OnClicked),
                };

                SetToolbarItems(compose);
            }
        }

        protected override void OnItemSelected(ListItem selectedItem)
        {
            // Only items whose Data is an APP_ControlPlan navigate; null selections and other data
            // are ignored.
            if (selectedItem?.Data is APP_ControlPlan controlPlan)
            {
                Navigation.PushAsyncFixed(new ControlPlanPage(controlPlan.ID));
            }
        }

        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            // Toolbar changes are posted to the main thread, whatever thread raised ItemsChanged.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetupToolbarItems();
            });
        }

        private async void Compose_OnClicked()
        {
            Analytics.TrackEvent("Registration", "New", "ControlPlanFoldersPage", 0);

            // The type must map to a registration mode, since Value is read without a null check.
            var registrationMode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(ViewModel.Type);
            var registrationPage = await RegistrationUtilities.GetNewRegistrationPage(registrationMode.Value);
            if (registrationPage != null)
            {
                // The returned page must implement IComposePage, or this cast throws.
                var composePage = (IComposePage) registrationPage;
                composePage.RegistrationSentCallback = GoToDrawingAfterRegistration;
                await Navigation.PushModalAsync(new ExtendedNavigationPage(registrationPage));
            }
        }

        private void GoToDrawingAfterRegistration(RegistrationSentResult result)
        {
            // A null page means no drawing follows the sent registration, so nothing is pushed.
            var page = RegistrationUtilities.GetDrawingAfterRegistrationSent(result);
            if (page != null)
            {
                Navigation.PushAsyncFixed(page);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On every appearance after the first, the list is reloaded from cache.
            if (!justCreated)
            {
                ViewModel?.Update(loadFromCache: true);
            }

            justCreated = false;
        }

        public override string ToString()
        {
            return $"{base.ToString()} Type={ViewModel.Type}";
        }
    }
}
