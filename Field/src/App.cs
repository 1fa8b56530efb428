using Common;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Field.ModuleFileStore.Caching;
using Field.Utilities;
using Field.ViewModels;
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Syncfusion.Licensing;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Common.Models;
using System.Collections.Generic;
using Field.Service;
using Field.Views;
using Field.Caching;
using Field.Models;
using Common.DependencyServices;

namespace Field
{
    /// <summary>
    /// Starts services, runs update migration, chooses the first page and routes app links and push
    /// notifications between login and the project view.
    /// </summary>
    public class App : Xamarin.Forms.Application
    {
        private AppLink CurrentAppLink;

        private bool HasPendingAppLink => CurrentAppLink != null;

        public static string AppLinkURL = null;

        public bool IsAppInForeground;

        private LoginPage CurrentLoginPage => (MainPage as ExtendedNavigationPage)?.CurrentPage as LoginPage;

        public App(Product product)
        {
            ProductSettings.Product = product;

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Initialize crash reporting! We do it like this due to analytics not working if it is initialized before crash reporting.
            var crashedLastSession = CrashReporting.Start(CrashReportingUtilities.GetAppSecret(product));

            CalbedexUtil.AppRater = new FieldAppRater(new AppRaterData());
            Settings.MsUntilTapped = 220;

            AppData.LoadSettings();
            UserData.LoadSettings();

            FieldAnalytics.Initialize(product, UserData.Guid);
            VersionCheck.Initialize(product, LogOut);

            // We have to initialize it here so we don't get a circular depencency
            CalbedexUtil.ReportExceptionFunction = FieldUtilities.ReportException;
            
            // Run migration
            var (cachesCleared, migrationData) = VersionMigration.Run(crashedLastSession);

            // The pending link is captured before the first page is chosen, so InitializeMainPage
            // can open the linked project.
            SetCurrentAppLink();

            var willNavigateAfterMigration = !crashedLastSession && cachesCleared && migrationData.CanMigrate;

            // The migration page is shown only when the device is online; offline, the start is
            // logged and the normal first page is used.
            if (willNavigateAfterMigration && Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                var migrationPage = new MigrationPage(migrationData);
                migrationPage.Finished += MigrationPage_OnFinished;
                MainPage = new ExtendedNavigationPage(migrationPage);
            }
            else
            {
                if (willNavigateAfterMigration && !Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    Analytics.TrackEvent("AppUpdateMigration", "Internet not available", VersionCheckBase.VersionNumber);
                }

                InitializeMainPage();
            }

            Connectivity.ConnectivityChanged += Current_ConnectivityChanged;
            
            OutboxListener = new OutboxListener();
        }
        
        private readonly OutboxListener OutboxListener;

        private void MigrationPage_OnFinished(object sender, EventArgs e)
        {
            ((MigrationPage)sender).Finished -= MigrationPage_OnFinished;
            InitializeMainPage();
        }

        private void InitializeMainPage()
        {
            // Check if user is logged in
            var isLoggedIn = UserData.IsLoggedIn;

            if (isLoggedIn)
            {
                UserCache.SetUser(UserData.Auth, UserData.Email, UserData.EndPoint);

                // Without a pending link, a null project ID is passed and the lookup picks the
                // project from cache.
                if(ModulesTabbedPage.TryGetProjectFromCache(out var project, CurrentAppLink?.ProjectID))
                {
                    ShowModulesTabbedPage(project, false);
                }
                else
                {
                    // The user has requested a project that isn't in his cache
                    // so we log him out and navigate back to login
                    UserData.LogOut();
                    ShowLoginPage();
                    FieldPushNotifications.Stop();
                }
            }
            else
            {
                ShowLoginPage();
            }
        }

        private void ShowLoginPage()
        {
            FieldLanguageUtilities.LoadLanguageForDevice();
            MainPage = GetLoginPage();

            // We can't login before we know what project the user wants do activate, so we have to show an instruction
            if (HasPendingAppLink)
            {
                ShowAppLinkLoginAlert();
            }
        }

        public void LogOut()
        {
            (MainPage as ModulesTabbedPage)?.Dispose();
            UserData.LogOut();

            Device.BeginInvokeOnMainThread(() => MainPage = GetLoginPage());
            FieldPushNotifications.Stop();
        }

        private Page GetLoginPage()
        {
            var loginViewModel = new LoginViewModel();
            var loginPage = new LoginPage(loginViewModel);

            EventHandler loginLogic = null;
            loginLogic = (sender, args) =>
            {
                Analytics.TrackEvent("User", "Log in");

                // A pending link skips the project list and goes straight to its project when that
                // project is cached.
                if (HasPendingAppLink)
                {
                    TryShowModulesTabbedPage();
                }
                else
                {
                    ShowProjectListPage(loginPage);
                }
            };

            loginViewModel.LoginComplete += loginLogic;

            NavigationPage.SetHasNavigationBar(loginPage, false);
            var mainPage = new ExtendedNavigationPage(loginPage);

            return mainPage;
        }

        private void ShowProjectListPage(Page senderPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Show the project list
                var projectListPage = new ProjectListPage(CurrentAppLink?.ProjectID, HasPendingAppLink, false);
                projectListPage.ProjectSelected += OnProjectSelected;
                projectListPage.PageClosed += OnProjectListPageClosed;
                // On Android the popup cannot be closed by tapping outside, so the user must pick
                // or close it.
                if (Device.RuntimePlatform == Device.Android)
                {
                    projectListPage.CloseWhenBackgroundIsClicked = false;
                }
                senderPage.Navigation.PushPopupAsyncFixed(projectListPage);
            });
        }

        private void OnProjectSelected(object sender, int? selectedProjectID)
        {
            var projectListPage = (ProjectListPage)sender;
            // Both handlers are removed in either case so a page shown again does not fire twice.
            projectListPage.ProjectSelected -= OnProjectSelected;
            projectListPage.PageClosed -= OnProjectListPageClosed;

            if (selectedProjectID.HasValue && ModulesTabbedPage.TryGetProjectFromCache(out var project, selectedProjectID))
            {
                ShowModulesTabbedPage(project);
            }
            else
            {
                // No project was chosen, so the pending link is dropped rather than applied later.
                AppLinkCleanUp();
            }

            projectListPage.Navigation.PopAllPopupAsyncFixed();
        }

        private void OnProjectListPageClosed(object sender, EventArgs e)
        {
            var projectListPage = (ProjectListPage)sender;
            projectListPage.ProjectSelected -= OnProjectSelected;
            projectListPage.PageClosed -= OnProjectListPageClosed;

            // Just in case a login attempt is still in progress, which is blocking other activity on LoginPage
            CurrentLoginPage?.Reset();
            FieldPushNotifications.Stop();
        }

        /// <summary>
        /// Used by the AppLinkHandler function when you have used a link for an
        /// AppLink that requires navigating back to the ModulesTabbedPage
        /// </summary>
        /// <param name="runOnMainThread"></param>
        private void TryShowModulesTabbedPage(bool runOnMainThread = true)
        {
            if (!ModulesTabbedPage.TryGetProjectFromCache(out var project, CurrentAppLink?.ProjectID))
            {
                ShowProjectListPage(MainPage);
            }
            else
            {
                ShowModulesTabbedPage(project, runOnMainThread);
            }
        }

        private void ShowModulesTabbedPage(ProjectItem project, bool runOnMainThread = true)
        {
            // Asset links open the Locations (drawing) tab; any other link or none opens Tasks.
            ModulesTabbedPage.FieldTab tab = HasPendingAppLink && CurrentAppLink.Type == AppLinkTypeEnum.OpenAsset
                ? ModulesTabbedPage.FieldTab.Locations
                : ModulesTabbedPage.FieldTab.Tasks;

            var modulesTabPage = new ModulesTabbedPage(tab, project, CurrentAppLink);

            Action showPage = () =>
            {
                MainPage = modulesTabPage;
            };

            if (runOnMainThread)
            {
                Device.BeginInvokeOnMainThread(showPage);
            }
            else
            {
                showPage();
            }

            // The link was handed to the new page, so it is cleared to keep it from being handled
            // again.
            AppLinkCleanUp();
        }

        #region AppLink and Push handling between ModuleTabbedPage to LoginPage

        private void PushNotifications_NotificationReceived(Dictionary<string, string> notificationData)
        {
            var appLink = AppLink.CreateFromNotificationData(notificationData);

            // While migrating, the link is only stored; InitializeMainPage uses it after migration
            // finishes.
            if (IsMigrationPageCurrentlyShown)
            {
                CurrentAppLink = appLink;
                return;
            }

            AppLinkHandler(appLink);
        }

        /// <summary>
        /// Because of the migration flow we need to track a possible app link until the app binary is up to date.
        /// </summary>
        private bool IsMigrationPageCurrentlyShown => (MainPage as ExtendedNavigationPage)?.RootPage is MigrationPage;

        /// <param name="pushAppLink">Only push notifications should actively set a new app link.
        /// App links are only initally set when the app start, because resuming from background when the info is old causes confusing behavior.</param>
        public void AppLinkHandler(AppLink pushAppLink = null)
        {
            // Without a pushed link, the URL stored at launch is used; null means nothing to
            // handle.
            var appLink = pushAppLink ?? AppLink.CreateFromURL(AppLinkURL);

            // Only deals with AppLinks that should spark immediate action; before LoginPage we only care about selecting the right project
            if (appLink == null)
            {
                return;
            }

            AppLinkURL = null;
            CurrentAppLink = appLink;

            // File links are treated as belonging to the open project, while other links must
            // match the current project ID.
            var appLinkIsForProject = appLink.Type == AppLinkTypeEnum.OpenFile || UserData.ProjectID == appLink.ProjectID;
            var modulesTabPage = MainPage as ModulesTabbedPage;

            if (modulesTabPage != null && UserData.IsLoggedIn && appLinkIsForProject)
            {
                // If user is logged in and the ModulesTabbedPage is open, we don't need to navigate
                modulesTabPage.HandleApplinkDelayed(appLink);
                AppLinkCleanUp();
            }
            else if (UserData.IsLoggedIn)
            {
                OpenAppLinkInAssociatedProject();
            }
            else
            {
                // If the user isn't logged in we can't print a toast, so we make a msg to the login page
                ShowAppLinkLoginAlert();
            }
        }

        public void OpenAppLinkInAssociatedProject(AppLink appLink = null)
        {
            if (appLink != null)
            {
                CurrentAppLink = appLink;
            }

            (MainPage as ModulesTabbedPage)?.Dispose();
            TryShowModulesTabbedPage();
        }

        /// <summary>
        /// Resets all AppLink functionality
        /// </summary>
        private void AppLinkCleanUp()
        {
            AppLinkURL = null;
            CurrentAppLink = null;
        }

        private void ShowAppLinkLoginAlert()
        {
            var msg = L.T("You must log in before you can continue.");
            switch (CurrentAppLink?.Type)
            {
                case AppLinkTypeEnum.OpenAsset:
                    msg = L.T("You must log in before the file can be opened.");
                    break;
                case AppLinkTypeEnum.OpenFile:
                    msg = L.T("You must log in before the file can be uploaded.");
                    break;
                case AppLinkTypeEnum.OpenTask:
                    msg = L.T("You must log in before the task can be opened.");
                    break;
                case AppLinkTypeEnum.OpenPreferences:
                    msg = L.T("You must log in before you can change your preferences.");
                    break;
                case AppLinkTypeEnum.OpenAnnouncement:
                    msg = L.T("You must log in before you can see the announcement details.");
                    break;
            }

            // Toast only works, when the app is visible, but the function is called before the page is fully reopened leaving it in limbo. We have to wait shortly.
            Task.Delay((Device.RuntimePlatform == Device.Android ? 1000 : 250)).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage?.DisplayAlert(L.T("Log in"), msg, L.T("OK"));
                });
            });
        }

        /// <summary>
        /// AppLinks provides essantial functionality when opening via URL Schemes like calbedex:open-file://{cloudid},
        /// but via Push Notifications, we want the app to deliver the needed info in a predictable manner.
        /// </summary>
        private void SetCurrentAppLink()
        {
            // A notification cached before start wins over a link URL, and the URL is cleared
            // either way.
            if (Common.Models.PushNotifications.TryConsumeCachedNotification(out var notification))
            {
                CurrentAppLink = AppLink.CreateFromNotificationData(notification);
            }
            else if (!string.IsNullOrWhiteSpace(AppLinkURL))
            {
                CurrentAppLink = AppLink.CreateFromURL(AppLinkURL);
            }

            AppLinkURL = null;
        }

        #endregion

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                // Coming online sends queued outbox items and offline files and restarts the
                // version check.
                RegistrationUtilities.FireAllOutboxes( false);
                FileOfflineManager.Instance.Fire( true);
                VersionCheckBase.Instance.Start();
            }
        }

        protected override void OnStart()
        {
            IsAppInForeground = true;
            Analytics.TrackEvent("App", "OnStart");

            VersionMigration.ClearOfflineCacheIfRequestedByUseriOS();
            VersionCheckBase.Instance.Start();
            // Only the URL stored at launch is handled; AppLinkURL becomes null once a link is
            // taken.
            AppLinkHandler();

            PushNotifications.NotificationReceived = PushNotifications_NotificationReceived;
            FieldPushNotifications.ClearScheduledOrDeliveredOutboxNotification();
        }

        protected override void OnSleep()
        {
            AppUtils.DisableDeviceAutolock(false);
            IsAppInForeground = false;
            Analytics.TrackEvent("App", "OnSleep");

            VersionCheckBase.Instance.Stop();
            // Links are cleared on sleep so an old link does not run on resume.
            AppLinkCleanUp();

            FieldPushNotifications.SetOutboxNotificationIfNeeded();
            // Received notifications are not routed while in background; the handler is set again
            // on start and resume.
            PushNotifications.NotificationReceived = null;
        }

        protected override void OnResume()
        {
            IsAppInForeground = true;
            Analytics.TrackEvent("App", "OnResume");

            VersionMigration.ClearOfflineCacheIfRequestedByUseriOS();
            VersionCheckBase.Instance.Start();
            AppLinkHandler();

            if (CalbedexUtil.GetCurrentPage() is MorePage morePage)
            {
                morePage.UpdateAnnouncementBadgeNumber();
            }

            RegistrationUtilities.FireAllOutboxes(false);
            if (UserData.IsLoggedIn)
            {
                // Resume refreshes the Bim cache without a cache load; Update returns early if a
                // refresh is already running.
                ProjectCache.Instance?.Bim?.Update(false);
            }

            PushNotifications.NotificationReceived = PushNotifications_NotificationReceived;
            FieldPushNotifications.ClearScheduledOrDeliveredOutboxNotification();
        }

        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= Current_ConnectivityChanged;
            PushNotifications.NotificationReceived = null;
            OutboxListener.Detach();

            if (VersionCheckBase.Instance?.LogOut != null)
            {
                VersionCheckBase.Instance.LogOut = null;
            }
        }
    }
}
