/*
 * Builds the form page for editing the user's profile, language, email notifications and device
 * options, with every entry bound by property name to one EditUserProfileViewModel. The
 * constructor creates the view model and the toolbar. The form sections are built only when the
 * view model raises DataLoaded, because several entries read ViewModel.Data (the phone requirement
 * and the available modules). Turning on the autosave or push notification switches triggers
 * permission checks, and the switch is set back to off if permission is refused. Saving goes
 * through AcceptHandler behind a loading popup. Leaving goes through CancelHandler, which asks
 * before throwing away unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Controls;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Models;
using Field.Service;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.Views
{
    public class EditUserProfilePage : TablePage
    {
        /// <summary>
        /// The one view model that the constructor creates; all form entries, toolbar bindings and
        /// handlers on this page read and write it.
        /// </summary>
        private readonly EditUserProfileViewModel ViewModel;

        /// <summary>
        /// Raised with ViewModel.Data only when ViewModel.Save reports success; a failed save
        /// raises nothing.
        /// </summary>
        public event EventHandler<UserProfileData> Saved;

        public EditUserProfilePage()
        {
            ViewModel = new EditUserProfileViewModel();
            this.SetViewModel(ViewModel); 

            // The table is filled from this handler rather than the constructor, because the
            // sections depend on loaded data; DisposePage removes this subscription.
            ViewModel.DataLoaded += OnDataIsLoadedAndSetupView;

            SetupToolbarItems();
        }

        void SetupToolbarItems()
        {
            List<ExtendedToolbarItem> list = new List<ExtendedToolbarItem>();
            // Only iOS gets a close item in the toolbar; elsewhere, leaving goes through
            // OnBackButtonPressed, which reaches the same CancelHandler.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ExtendedToolbarItem closeItem = ToolbarExtensions.CreateCloseButton(new ClickCommand(CancelHandler));
                list.Add(closeItem);
            }

            // Accept button
            AcceptButton = new ExtendedToolbarItem {Text = L.T("Save"), Priority = 1, Order = ToolbarItemOrder.Primary, Command = new ClickCommand(AcceptHandler)};
            // The Save button's enabled state follows the view model's AcceptEnabled property
            // through a binding, so the page never enables it directly.
            AcceptButton.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ViewModel.AcceptEnabled));
            list.Add(AcceptButton);

            SetToolbarItems(list);
        }

        public void OnDataIsLoadedAndSetupView(object sender, EventArgs e)
        {
            SetupListItems();
        }

        /// <summary>
        /// No items are supplied here; SetupListItems assigns Table.Items itself once the view
        /// model has loaded its data.
        /// </summary>
        protected override List<FormSection> GetListItems()
        {
            return null;
        }

        protected void SetupListItems()
        {
            // Personal data
            FormSection personalDataSection = new FormSection {Children = new List<FormEntry>
            {
                new TextFormEntry(ViewModel, nameof(ViewModel.FirstName))
                    { Label = L.T("First name")},
                new TextFormEntry(ViewModel, nameof(ViewModel.LastName))
                    { Label = L.T("Last name")},
                new TextFormEntry(ViewModel, nameof(ViewModel.Company))
                    { Label = L.T("Company")},
                new TextFormEntry(ViewModel, nameof(ViewModel.Phone))
                    { Label = L.T("Phone"), Keyboard = Keyboard.Telephone, IsRequired = ViewModel.Data.PhoneRequired, ShowError = false},
            }};

            // Settings
            FormSection settingsSection = new FormSection
            {
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.LanguageName), null, null)
                    {
                        // The language row opens the ChangeLanguage picker on click instead of
                        // navigating, so its accessory arrow is hidden.
                        Label = L.T("Language"), 
                        CellAccessory = AccessoryType.None, 
                        Clicked = ChangeLanguage
                    },
                }
            };

            // These flags drive visibility. With only FileStore available, the email section shows
            // just the changed-files row. With only Field available, it shows the two task rows.
            // With neither, the whole section is hidden.
            var hasFieldModule = ViewModel.Data.AvailableModules.Contains(CalbedexFieldModuleEnum.Field);
            var showFileStoreControls = ViewModel.Data.AvailableModules.Contains(CalbedexFieldModuleEnum.FileStore);

            FormSection emailSection = new FormSection
            {
                Title = L.T("Email notifications"),
                Visible = hasFieldModule || showFileStoreControls,
                Children = new List<FormEntry>
                {
                    new BoolFormEntry(ViewModel, nameof(ViewModel.NewTaskEmail))
                    {
                        Label = L.T("New tasks"), 
                        Visible = hasFieldModule
                    },
                    new BoolFormEntry(ViewModel, nameof(ViewModel.DailySummaryEmail))
                    {
                        Label = L.T("Daily task summary"), 
                        Visible = hasFieldModule
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.BoxFilesChangesSummaryEmailLabel))
                    {
                        Label = L.T("Changed files summary"),
                        Clicked = OnBoxChangedFilesSettingsClicked,
                        Visible = showFileStoreControls
                    }
                }
            };

            // Device settings
            FormSection deviceSection = new FormSection() {
                Title = L.T("Device settings"),
                Children = new List<FormEntry>
                {
                    new BoolFormEntry(ViewModel, nameof(ViewModel.AutoSaveToAlbumEnabled))
                    {
                        // Autosave is offered only when the device reports a camera and the
                        // product is not FreeBIM; push notifications are hidden for FreeBIM as
                        // well.
                        Label = L.T("Autosave photos"),
                        Visible = DependencyServiceFactory.PhotoUtil.IsCameraAvailableForDevice() && !ProductSettings.IsFreeBIM
                    },
                    new BoolFormEntry(ViewModel, nameof(ViewModel.NotificationsEnabled))
                    {
                        Label = L.T("Enable push notifications"),
                        Visible = !ProductSettings.IsFreeBIM
                    },
                }
            };

            // These casts depend on the order of deviceSection.Children above (index 0 autosave,
            // index 1 notifications); reordering those entries breaks them.
            var autoSaveEntry = ((BoolFormEntry) deviceSection.Children[0]);
            var notificationEntry = ((BoolFormEntry) deviceSection.Children[1]);
            autoSaveEntry.ValueChanged += AutoSaveFormEntry_ValueChanged;
            notificationEntry.ValueChanged += NotificationFormEntry_ValueChanged;

            // The order of this list is the order the sections appear on screen.
            Table.Items = new List<FormSection> {personalDataSection, settingsSection, emailSection, deviceSection};
            // Cleared after the table is built, so CancelHandler starts from an unchanged state
            // and only later edits trigger the save prompt.
            ViewModel.IsChanged = false;
        }

        /// <summary>
        /// Only switching autosave on asks for permission: Android requests external storage, and
        /// other platforms request photo access.
        /// </summary>
        async void AutoSaveFormEntry_ValueChanged(object sender, bool enabled)
        {
            if (enabled)
            {
                Permission permission = Device.RuntimePlatform == Device.Android ? Permission.ExternalStorage : Permission.Photos;
                var autosaveToAlbumEnabled = await PermissionUtil.RequestPermission(permission);

                if (!autosaveToAlbumEnabled)
                {
                    // The switch is turned back off through the view model, and the change is
                    // scheduled on the main thread.
                    Device.BeginInvokeOnMainThread(() => { ViewModel.AutoSaveToAlbumEnabled = false; });
                    var message = L.T("Allow the app to access your external storage in order to autosave photos. Change permission in Settings and try again.");
                    PermissionUtil.ShowPermissionDeniedAlert(Permission.ExternalStorage, message);
                }
            }
        }

        /// <summary>
        /// Acts only when the switch is turned on and notification permission is not already
        /// granted. On iOS a request is made first, and the alert and revert follow only if that
        /// request is refused. On other platforms no request is made, so the alert shows and the
        /// switch reverts straight away.
        /// </summary>
        async void NotificationFormEntry_ValueChanged(object sender, bool enabled)
        {
            if (enabled && !await PermissionUtil.CheckPermission(Permission.Notifications))
            {
                var request = true;
                if (Device.RuntimePlatform == Device.iOS)
                    request = !await PermissionUtil.RequestPermission(Permission.Notifications);

                if (request)
                {
                    PermissionUtil.ShowPermissionDeniedAlert(Permission.Notifications);
                    Device.BeginInvokeOnMainThread(() => { ViewModel.NotificationsEnabled = false; });
                }
            }
        }

        /// <summary>
        /// Shows BoxFileChangesEmailOptions in their given order. Picking an item and tapping the
        /// background both remove these two handlers and close the popup.
        /// </summary>
        void OnBoxChangedFilesSettingsClicked()
        {
            var page = new SelectItemPopupPage(null, ViewModel.BoxFileChangesEmailOptions, new SelectItemPopupPage.Configuration {OrderBy = SortType.None});
            page.ItemSelected += OnChangeFilesNotificationsChanged;
            page.BackgroundClicked += OnChangedFilesNotificationCancelled;
            PageExtensions.PushPopupAsyncFixed(Navigation, page);
        }

        void OnChangeFilesNotificationsChanged(object sender, ListItem item)
        {
            var page = (SelectItemPopupPage)sender;
            page.ItemSelected -= OnChangeFilesNotificationsChanged;
            page.BackgroundClicked -= OnChangedFilesNotificationCancelled;
            // The selected item's ID is cast directly to AutoMailMaximumTimeSpanEnum, so the
            // option IDs must be values of that enum.
            ViewModel.BoxFilesChangesSummaryEmail = (AutoMailMaximumTimeSpanEnum)item.ID;
            PageExtensions.PopPopupAsyncFixed(Navigation);
        }

        /// <summary>
        /// Tapping the background closes the popup and leaves the current setting unchanged.
        /// </summary>
        void OnChangedFilesNotificationCancelled(object sender, EventArgs e)
        {
            var page = (SelectItemPopupPage)sender;
            page.ItemSelected -= OnChangeFilesNotificationsChanged;
            page.BackgroundClicked -= OnChangedFilesNotificationCancelled;
            PageExtensions.PopPopupAsyncFixed(Navigation);
        }

        void ChangeLanguage()
        {
            var list = ViewModel.GetLanguageListItems();
            var config = new SelectItemPopupPage.Configuration {OrderBy = SortType.None};
            var page = new SelectItemPopupPage(L.T("Select language"), list, config);
            PageExtensions.PushPopupAsyncFixed(Navigation, page);
            // Declared as null first so that the lambda can refer to itself and unsubscribe after
            // the first selection.
            EventHandler<ListItem> onItemSelected = null;
            onItemSelected = (o, item) =>
            {
                page.ItemSelected -= onItemSelected;
                // An item whose Data equals the PROJECTLANG marker switches to the project
                // language; any other item turns that off and stores its MatchName as LanguageID.
                if (item.Data as string == ViewModel.PROJECTLANG)
                {
                    ViewModel.UseProjectLanguage = true;
                }
                else
                {
                    ViewModel.UseProjectLanguage = false;
                    ViewModel.LanguageID = item.MatchName;
                }

                PageExtensions.PopPopupAsyncFixed(Navigation);
            };
            page.ItemSelected += onItemSelected;
        }

        /// <summary>
        /// The base handler runs first. The loading popup stays up while ViewModel.Save is awaited
        /// and is popped whether or not the save succeeded.
        /// </summary>
        protected async override void AcceptHandler()
        {
            base.AcceptHandler();

            await PageExtensions.PushPopupAsyncFixed(Navigation, new LoadingPopup(L.T("Saving...")));
            if (await ViewModel.Save())
            {
                Saved?.Invoke(this, ViewModel.Data);
            }
            await PageExtensions.PopPopupAsyncFixed(Navigation);
        }

        /// <summary>
        /// Unchanged data closes the modal immediately. Otherwise an action sheet offers save,
        /// discard or cancel: save runs AcceptHandler, discard closes the modal, and cancel or
        /// dismissing the sheet keeps the page open.
        /// </summary>
        async void CancelHandler()
        {
            if (!ViewModel.IsChanged)
            {
                PageExtensions.PopModalAsyncFixed(Navigation);
            }
            else
            {
                var question = L.T("Do you want to save the changes?");
                var discardChanges = L.T("Discard changes");
                var saveChanges = L.T("Save changes");
                var cancel = L.T("Cancel");

                var selection = await DisplayActionSheet(question, cancel, null, saveChanges, discardChanges); ;

                // The returned button text is compared against the same localized strings passed
                // to the sheet.
                if (selection == saveChanges)
                {
                    AcceptHandler();
                }
                else if(selection == discardChanges)
                {
                    PageExtensions.PopModalAsyncFixed(Navigation);
                }
            }
        }

        /// <summary>
        /// Returning true suppresses the default back navigation, leaving CancelHandler to decide
        /// whether the page closes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CancelHandler();
            return true;
        }

        public override void DisposePage()
        {
            ViewModel.DataLoaded -= OnDataIsLoadedAndSetupView;
            base.DisposePage();
        }
    }
}
