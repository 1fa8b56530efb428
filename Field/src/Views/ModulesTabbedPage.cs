/*
 * Hosts a project's main screen as a tab bar whose set of tabs depends on the current project's
 * modules and settings. Init selects the project (cache, language, crash info), builds the tab
 * pages with their matching FieldTab list, picks the starting tab and starts background cache
 * updates; Reset repeats this for the project currently stored in UserData. While the page is
 * visible it listens to the project list cache and, when the current project's modules, language,
 * rights or block state change, asks the user to refresh or log out. Static helpers let other code
 * set the Modules tab badge, show the project picker, report a wrong password and reset the main
 * page. Incoming app links are opened as modal pages shortly after the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Models;
using Field.Service;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Common.Controls;
using Field.Caching;
using Common.Utilities;
using System.Web;
using Field.ViewModels;
using Common.Extensions;
using Field.ModuleFileStore.Caching;
using Field.Utilities;
using Field.Models;
using Common.DependencyServices;
using Field.Views.Popups;

namespace Field.Views
{
    public class ModulesTabbedPage : ExtendedTabbedPage
    {
        /// <summary>
        /// Static, so the recovery data check in OnAppearing runs once per process rather than once
        /// per page instance; WrongPasswordHandler also stays silent until it is true.
        /// </summary>
        private static bool HasCheckedRecovery { get; set; }
        /// <summary>
        /// Make sure to keep these in order, so the numeric values are always
        /// ascending with the top of the list first.
        /// </summary>
        public enum FieldTab
        {
            Tasks,
            Forms,
            Activities,
            Locations,
            FileStore,
            Modules,
            Dashboard,
            FreeBimUsers,
            FreeBimPromotion
        }

        /// <summary>
        /// Set by SetProject during Init; the page getters and ProjectCacheChanged read it, so it
        /// must be set before SetTabs runs.
        /// </summary>
        ProjectItem CurrentProject;

        /// <summary>
        /// Maps the base class's selected tab index back to a FieldTab through CurrentTabs, which
        /// holds one entry per child page in the same order.
        /// </summary>
        FieldTab CurrentFieldTab => CurrentTabs[CurrentTab];

        /// <summary>
        /// Link to open on the next OnAppearing; it is cleared there so that later appearances do
        /// not open it again.
        /// </summary>
        AppLink CurrentAppLink;

        /// <summary>
        /// Set while ProjectCacheChanged is showing an alert, so repeated cache events do not stack
        /// alerts on screen.
        /// </summary>
        bool AlertIsAlreadyPresented;

        /// <summary>
        /// Time the user last chose to refresh later; ProjectCacheChanged uses it to skip
        /// non-urgent refresh prompts for five minutes.
        /// </summary>
        DateTime? LastAskedTime;

        List<FieldTab> CurrentTabs = new List<FieldTab>();

        /// <summary>
        /// Static guard for WrongPasswordHandler. Once set, later calls return at the first check;
        /// this class never sets it back to false.
        /// </summary>
        static bool showingWrongPassword = false;

        /// <summary>
        /// The tab bar is styled before Init fills the children, and the document temp directory is
        /// cleaned after the tabs exist. A null currentTab, or one the project does not allow,
        /// falls back to the first tab.
        /// </summary>
        public ModulesTabbedPage(FieldTab? currentTab, ProjectItem project, AppLink currentAppLink)
        {
            BarBackgroundColor = Color.White;
            BarTextColor = Color.Gray;
            SelectedItemColor = CalbedexUtil.CalbedexGreenColor;
            DefaultTabIndex = 0;
            CurrentAppLink = currentAppLink;
            Init(currentTab, project);
            DocumentFileUtilities.CleanUpDocumentFileTempDirectory();
        }

        public void Dispose()
        {
            DetachEventhandlers();
        }

        /// <summary>
        /// Each tab switch also triggers the registration outboxes and the offline file manager.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            RegistrationUtilities.FireAllOutboxes(false);
            FileOfflineManager.Instance.Fire(false);
        }

        /// <summary>
        /// If the current tab holds a drawing page with GPU buffers that can be released, the
        /// switch is refused for now; the buffers are released asynchronously and the requested tab
        /// is then selected on the main thread.
        /// </summary>
        public override bool ShouldSelectTab(int newTabIndex)
        {
            DrawingPage drawingPage = CurrentPage.FindDrawingPage();
            if (drawingPage?.CanDisposeGPUBuffers == true)
            {
                drawingPage.DisposeGPUBuffers().ContinueWith(t => Device.BeginInvokeOnMainThread(() => SetCurrentPage(newTabIndex)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters: handlers are attached before any link or badge work, and the recovery
        /// check is awaited last so the page is usable meanwhile.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AttachEventhandlers();
            HandleApplinkDelayed(CurrentAppLink);
            CurrentAppLink = null;
            SetTabBadges();
            Common.DependencyServices.AppUtils.CheckOSVersionCompability();

            if (!HasCheckedRecovery)
            {
                await DataRecovery.CheckRecoveryData();
                HasCheckedRecovery = true;
            }

        }

        /// <summary>
        /// Detaching here matches AttachEventhandlers in OnAppearing, so the cache only calls back
        /// into a visible page.
        /// </summary>
        protected override void OnDisappearing()
        {
            DetachEventhandlers();
            base.OnDisappearing();
        }

        private void AttachEventhandlers()
        {
            UserCache.Instance.ProjectListCache.CacheChanged += ProjectListCache_CacheChanged;
        }

        private void DetachEventhandlers()
        {
            UserCache.Instance.ProjectListCache.CacheChanged -= ProjectListCache_CacheChanged;
        }

        /// <summary>
        /// The cache may raise this event on any thread, so the handler moves to the main thread
        /// before it touches pages or shows alerts.
        /// </summary>
        private void ProjectListCache_CacheChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(ProjectCacheChanged);
        }

        /// <summary>
        /// Existing children are disposed first because this runs again on Reset. SetProject must
        /// come before SetTabs (the page getters read CurrentProject), and SetTabs before
        /// SetCurrentTab (tab lookup uses CurrentTabs).
        /// </summary>
        private void Init(FieldTab? currentFieldTab, ProjectItem project)
        {
            if (Children.Any())
            {
                Children.ToList().DisposePages();
            }
            SetProject(project);
            SetTabs();
            SetCurrentTab(currentFieldTab);
            UpdateCaches();

            FieldPushNotifications.Start();
        }

        /// <summary>
        /// Rebuilds every tab for the project in UserData.ProjectID, keeping the current tab when
        /// the new tab set still contains it. When that project is not in the cache, nothing
        /// changes. Handlers are detached around Init, which does not attach them itself.
        /// </summary>
        internal void Reset()
        {
            if (!TryGetProjectFromCache(out ProjectItem project)) return;
            DetachEventhandlers();
            Init(CurrentFieldTab, project);
            AttachEventhandlers();
        }

        /// <summary>
        /// With no projectID, the project id in UserData is looked up and UserData is left as it
        /// is; with an explicit id that is found, UserData is switched to it. An id of 0 or less,
        /// or a missing cache, gives null and false. Example: projectID 42 found in the cache sets
        /// UserData to project 42 and returns true.
        /// </summary>
        public static bool TryGetProjectFromCache(out ProjectItem project, int? projectID = null)
        {
            var pID = projectID ?? UserData.ProjectID;
            project = pID > 0
                ? UserCache.Instance?.ProjectListCache?.GetProjectItem(pID)
                : null;
            var hasProject = project != null;
            if (projectID != null && hasProject)
                UserData.SetProject(projectID.Value);
            return hasProject;
        }

        /// <summary>
        /// Tabs not present for this project are ignored; a null count clears the badge.
        /// </summary>
        void SetBadge(FieldTab fieldTab, int? badgeCount)
        {
            if (TryGetTabIndex(fieldTab, out int tabIndex))
            {
                base.SetBadge(tabIndex, badgeCount?.ToString());
            }
        }

        /// <summary>
        /// A null tab, or one not in the current tab set, selects index 0.
        /// </summary>
        private void SetCurrentTab(FieldTab? fieldTab)
        {
            if (!TryGetTabIndex(fieldTab, out int tabIndex))
            {
                tabIndex = 0;
            }
            SetCurrentPage(tabIndex);
        }

        /// <summary>
        /// The tab bar order follows this array, not the enum order. Each candidate is kept only
        /// when GetPageIfPermissible returns a page, and pages and tabs are added together so index
        /// i in CurrentTabs always names child i. Example: a project without the FreeBim module and
        /// without FileStore gets Dashboard, Locations and Modules.
        /// </summary>
        private void SetTabs()
        {
            FieldTab[] allTabs = new FieldTab[]
            {
                FieldTab.Dashboard,
                FieldTab.Locations,
                FieldTab.FreeBimPromotion,
                FieldTab.FreeBimUsers,
                FieldTab.FileStore,
                FieldTab.Modules
            };

            List<Page> pages = new List<Page>();
            List<FieldTab> tabs = new List<FieldTab>();
            foreach (var aFieldTab in allTabs)
            {
                var pageTo = GetPageIfPermissible(aFieldTab);
                if (pageTo != null)
                {
                    pages.Add(pageTo);
                    tabs.Add(aFieldTab);
                }
            }
            CurrentTabs = tabs;
            SetChildren(pages);
        }

        /// <summary>
        /// Returns null when the project does not allow the tab. Locations and Modules are always
        /// allowed; Dashboard and Activities exist only without the FreeBim module, and the two
        /// FreeBim tabs only with it. A value outside the enum throws.
        /// </summary>
        private Page GetPageIfPermissible(FieldTab fieldTab)
        {
            Page page = null;
            switch (fieldTab)
            {
                case FieldTab.Tasks:
                    if (CurrentProject.Modules.Contains(CalbedexFieldModuleEnum.Field))
                    {
                        page = TasksPage;
                    }
                    break;
                case FieldTab.Activities:
                    if (!CurrentProject.HasModuleFreeBim)
                    {
                        page = ActivitiesPage;
                    }
                    break;
                case FieldTab.Forms:
                    if (CurrentProject.FormsEnabled)
                    {
                        page = ChecklistsPage;
                    }
                    break;
                case FieldTab.Locations:
                    page = DrawingPage;
                    break;
                case FieldTab.FreeBimUsers:
                    if (CurrentProject.HasModuleFreeBim)
                    {
                        page = FreeBimUsersPage;
                    }
                    break;
                case FieldTab.FreeBimPromotion:
                    if (CurrentProject.HasModuleFreeBim)
                    {
                        page = FreeBimPromotionPage;
                    }
                    break;
                case FieldTab.FileStore:
                    if (CurrentProject.Modules.Contains(CalbedexFieldModuleEnum.FileStore))
                    {
                        page = FileStorePage;
                    }
                    break;
                case FieldTab.Modules:
                    page = ModulesPage;
                    break;
                case FieldTab.Dashboard:
                    if (!CurrentProject.HasModuleFreeBim)
                    {
                        page = DashboardPage;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fieldTab), fieldTab, null);
            }

            return page;
        }

        /// <summary>
        /// Each of these page properties builds a new page on every read, so callers must keep the
        /// returned instance instead of reading the property again.
        /// </summary>
        Page TasksPage => new ExtendedNavigationPage(new TaskFoldersPage())
        {
            Title = ModulesUtilities.TabName(FieldTab.Tasks),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Tasks)
        };

        Page ActivitiesPage => new ExtendedNavigationPage(new ActivityListPage())
        {
            Title = ModulesUtilities.TabName(FieldTab.Activities),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Activities)
        };

        Page ChecklistsPage => new ExtendedNavigationPage(new ChecklistFoldersPage(null))
        {
            Title = ModulesUtilities.TabName(FieldTab.Forms),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Forms)
        };

        Page FileStorePage => new ExtendedNavigationPage(new ModuleFileStore.Views.FolderPage(FileStoreDefaultFolderType))
        {
            Title = ModulesUtilities.TabName(FieldTab.FileStore),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.FileStore)
        };

        /// <summary>
        /// Picks the first enabled folder type in the fixed order Files, PublishedFiles,
        /// SharedFiles, DistributionList, VersionSet. The tuples are nullable so FirstOrDefault
        /// yields null when none is enabled, which falls back to Files. Example: Files off and
        /// PublishedFiles on gives PublishedFiles. A null CurrentProject counts every flag as off.
        /// </summary>
        APP_FileStoreFolderTypeEnum FileStoreDefaultFolderType
        {
            get
            {
                var firstEnabled = new List<(APP_FileStoreFolderTypeEnum, bool)?>
                {
                    (APP_FileStoreFolderTypeEnum.Files, CurrentProject?.FilesEnabled ?? false),
                    (APP_FileStoreFolderTypeEnum.PublishedFiles, CurrentProject?.PublishedFilesEnabled ?? false),
                    (APP_FileStoreFolderTypeEnum.SharedFiles, CurrentProject?.SharedFilesEnabled ?? false),
                    (APP_FileStoreFolderTypeEnum.DistributionList, CurrentProject?.DistributionListsEnabled ?? false),
                    (APP_FileStoreFolderTypeEnum.VersionSet, CurrentProject?.VersionSetsEnabled ?? false)
                }.FirstOrDefault(f => f.Value.Item2);
                return firstEnabled == null ? APP_FileStoreFolderTypeEnum.Files : firstEnabled.Value.Item1;
            }
        }

        Page ModulesPage => new ExtendedNavigationPage(new MorePage(CurrentProject))
            {
                Title = ModulesUtilities.TabName(FieldTab.Modules),
                Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Modules)
            };

        Page DashboardPage => new ExtendedNavigationPage(new DashboardPage(CurrentProject))
        {
            Title = ModulesUtilities.TabName(FieldTab.Dashboard),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Dashboard)
        };

        /// <summary>
        /// For FreeBim projects the BIM cache update is started before the drawing page is built
        /// from the selection in the project settings; other projects get a drawing page without a
        /// selection in registration viewing mode.
        /// </summary>
        Page DrawingPage
        {
            get
            {
                DrawingPage page;
                if (CurrentProject.HasModuleFreeBim)
                {
                    ProjectCache.Instance.Bim.Update(true, true);
                    page = new DrawingPage(BimSelection.From(ProjectCache.Instance.Settings), Mode.FreeBim, true, false);
                }
                else
                {
                    page = new DrawingPage(null, Mode.ViewRegistrations, true, false);
                }

                return new ExtendedNavigationPage(page)
                {
                    Title = ModulesUtilities.TabName(FieldTab.Locations),
                    Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.Locations)
                };
            }
        }

        Page FreeBimUsersPage => new ExtendedNavigationPage(new ModuleFreeBIM.Views.UserListPage())
        {
            Title = ModulesUtilities.TabName(FieldTab.FreeBimUsers),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.FreeBimUsers)
        };

        /// <summary>
        /// Unlike the other tabs, this page is not wrapped in a navigation page.
        /// </summary>
        Page FreeBimPromotionPage => new ModuleFreeBIM.Views.UpgradePage()
        {
            Title = ModulesUtilities.TabName(FieldTab.FreeBimPromotion),
            Icon = (FileImageSource)ModulesUtilities.TabIcon(FieldTab.FreeBimPromotion)
        };

        /// <summary>
        /// Computing the outbox count runs off the main thread.
        /// </summary>
        private static void SetTabBadges()
        {
            Task.Run(() => UpdateModuleTabBadge());
        }

        /// <summary>
        /// The badge is the outbox count plus one when a phone number is required, hidden when the
        /// sum is not positive. Example: 3 outbox items with the phone flag give 4; 0 items without
        /// it give no badge. A passed count takes precedence over the stored total, and a zero
        /// outbox count also clears any outbox notification.
        /// </summary>
        public static void UpdateModuleTabBadge(int? outboxCount = null)
        {
            var m = outboxCount ?? RegistrationUtilities.GetTotalOutboxCount() ?? 0;
            var badgeCount = m + (FieldUtilities.ShowPhoneRequired ? 1 : 0);
            SetModuleBadge(FieldTab.Modules, badgeCount <= 0 ? null : (int?)badgeCount);
            if (m == 0)
                FieldPushNotifications.ClearScheduledOrDeliveredOutboxNotification();
        }

        /// <summary>
        /// Runs in the background so building the tabs does not wait for the cache refresh; offline
        /// files are handled only for projects with the FileStore module.
        /// </summary>
        private void UpdateCaches()
        {
            Task.Run(() =>
            {
                ProjectCache.Instance.UpdateCaches(true, true);
                if (CurrentProject.Modules.Contains(CalbedexFieldModuleEnum.FileStore))
                {
                    FileOfflineManager.Instance.Fire(false);
                }
            });
        }

        /// <summary>
        /// The project name is written into the configuration only after ProjectCache.SetProject
        /// has received this project's identifiers. Demo users get the device language; others get
        /// the preferred language for the project's language id.
        /// </summary>
        private void SetProject(ProjectItem project)
        {
            CurrentProject = project;
            ProjectCache.SetProject(UserData.Email, CurrentProject.ID, CurrentProject.SiteRightsID, UserData.EndPoint, CurrentProject.ServiceBaseUrl);
            ProjectCache.Instance.ProjectConfiguration.ProjectName = CurrentProject.Name;
            CrashReportingUtilities.UpdateInfo(CurrentProject.Name);
            if (UserData.IsDemoUser)
            {
                FieldLanguageUtilities.LoadLanguageForDevice();
            }
            else
            {
                FieldLanguageUtilities.LoadLanguage(FieldLanguageUtilities.GetPreferredLanguage(CurrentProject.LanguageID));
            }
        }

        /// <summary>
        /// Reacts only to changes of the project currently open; other projects and missing items
        /// are ignored. A blocked project takes precedence, then a change of the FreeBim module,
        /// which forces a reset even during the five-minute quiet period. Other changes only prompt
        /// outside that period.
        /// </summary>
        private async void ProjectCacheChanged()
        {
            var projectItem = UserCache.Instance?.ProjectListCache?.GetProjectItem(UserData.ProjectID);
            //Protect against several alerts on screen
            if (AlertIsAlreadyPresented || projectItem == null || projectItem.ID != CurrentProject?.ID) return;
            AlertIsAlreadyPresented = true;

            var justRefusedRefresh = LastAskedTime.HasValue && (DateTime.Now - LastAskedTime.Value).TotalMinutes < 5;
            // Modules count as changed when the counts differ or any current module is missing
            // from the new list. Example: current {A, B} and new {A, C} have equal counts, but B
            // is missing, so this is true.
            var withChangedModules = projectItem.Modules.Count != CurrentProject.Modules.Count ||
                                     !CurrentProject.Modules.All(projectItem.Modules.Contains);
            var withChangedLanguage = !UserData.IsDemoUser && !String.Equals(Language.LanguageID, FieldLanguageUtilities.GetPreferredLanguage(projectItem.LanguageID), StringComparison.OrdinalIgnoreCase);
            var withChangedHasModuleFreeBim = CurrentProject.HasModuleFreeBim != projectItem.HasModuleFreeBim;
            var withChangedCanCreateTasks = CurrentProject.CanCreateTasks != projectItem.CanCreateTasks;
            var withChangedFormsEnabled = CurrentProject.FormsEnabled != projectItem.FormsEnabled;
            // Super admins only get informed and may keep working; everyone else is logged out
            // after the alert.
            if (projectItem.Blocked)
            {
                var message = L.T("Please contact your administrator for more information.");
                if (UserData.IsSuperAdmin)
                {
                    message += "\n\n" + L.T("You can open the project because you are super admin.");
                }

                var ok = UserData.IsSuperAdmin ? L.T("OK") : L.T("Log out");
                await CurrentPage.DisplayAlert(L.T("Project has been closed"), message, ok);
                if (!UserData.IsSuperAdmin)
                {
                    LogOut();
                }
            }
            else if (withChangedHasModuleFreeBim)
            {
                await CurrentPage.DisplayAlert(L.T("This project has been upgraded to a Calbedex Field project"), L.T("Refresh will reload the project."), L.T("Refresh"));
                Reset();
            }
            else if (!justRefusedRefresh)
            {
                // Only one message is shown, chosen in this priority: modules, language, task
                // creation rights, then forms; no relevant change means no prompt.
                string message = null;
                if (withChangedModules)
                {
                    message = L.T("The modules of this project have changed");
                }
                else if (withChangedLanguage && !UserData.IsDemoUser)
                {
                    message = L.T("The language of this project has changed");
                }
                else if (withChangedCanCreateTasks)
                {
                    message = L.T("Your rights to create tasks have been changed");
                }
                else if (withChangedFormsEnabled)
                {
                    message = L.T("Your rights to checklists have changed");
                }

                if (message != null)
                {
                    var yesClicked = await CurrentPage.DisplayAlert(message, L.T("Refresh will reload the project. Any unsaved changes are lost."), L.T("Refresh"), L.T("Later"));
                    if (yesClicked)
                    {
                        Reset();
                    }
                    else
                    {
                        // Choosing Later starts the five-minute quiet period checked by
                        // justRefusedRefresh.
                        LastAskedTime = DateTime.Now;
                    }
                }
            }

            // Cleared after every branch, including after Reset, so a later cache change can
            // prompt again.
            AlertIsAlreadyPresented = false;
        }


        /// <summary>
        /// Nothing is shown when not logged in, before the recovery check has completed, or while
        /// any modal navigation page has a compose page at its root, so an open compose screen is
        /// not interrupted.
        /// </summary>
        public static void WrongPasswordHandler()
        {
            if (showingWrongPassword || !UserData.IsLoggedIn || !HasCheckedRecovery) return;

            bool IsInProject(Page x) => (x as NavigationPage)?.RootPage is IComposePage;
            if (Application.Current.MainPage.Navigation.ModalStack.Any(IsInProject))
            {
                return;
            }

            showingWrongPassword = true;
            // The alert is dispatched to the main thread because this static method can be called
            // from any thread; its only button logs out.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => Common.DependencyServices.DependencyServiceFactory.AppUtils.DisplayAlert(
                L.T("Authentication failed"),
                L.T("Have you changed your password recently? Your registrations cannot be sent unless you log out and log in again."),
                new AlertButton(L.T("Log out"), AlertButton.Type.Primary, LogOut)));
        }

        /// <summary>
        /// Does nothing when the main page is not a ModulesTabbedPage.
        /// </summary>
        public static void SetModuleBadge(FieldTab fieldTab, int? badgeCount)
        {
            (Application.Current.MainPage as ModulesTabbedPage)?.SetBadge(fieldTab, badgeCount);
        }

        /// <summary>
        /// The picker starts on the current project; its handlers are removed again in both
        /// OnProjectSelected and OnProjectPageClosed so the static handlers do not keep the page
        /// alive.
        /// </summary>
        public static void ShowProjectListPage(Page senderPage)
        {
            var page = new ProjectListPage(UserData.ProjectID, false, true);
            page.ProjectSelected += OnProjectSelected;
            page.PageClosed += OnProjectPageClosed;
            senderPage.Navigation.PushPopupAsyncFixed(page);
        }

        public static void LogOut()
        {
            ((App)Application.Current).LogOut();
        }

        public static void ResetModulesTabbedPage()
        {
            (Application.Current.MainPage as ModulesTabbedPage)?.Reset();
        }
        /// <summary>
        /// The main page is reset from the project in UserData before the popups are closed; the
        /// projectID argument is not read here.
        /// </summary>
        static void OnProjectSelected(object sender, int? projectID)
        {
            var page = (ProjectListPage)sender;
            page.ProjectSelected -= OnProjectSelected;
            page.PageClosed -= OnProjectPageClosed;
            ResetModulesTabbedPage();
            page.Navigation.PopAllPopupAsyncFixed();
        }

        static void OnProjectPageClosed(object sender, EventArgs e)
        {
            var page = (ProjectListPage)sender;
            page.ProjectSelected -= OnProjectSelected;
            page.PageClosed -= OnProjectPageClosed;
        }

        /// <summary>
        /// Returns -1 and false for null or a tab not in CurrentTabs, otherwise its position in the
        /// tab bar.
        /// </summary>
        private bool TryGetTabIndex(FieldTab? fieldTab, out int tabIndex)
        {
            if (fieldTab == null || !CurrentTabs.Contains(fieldTab.Value))
            {
                tabIndex = -1;
                return false;
            }
            else
            {
                tabIndex = CurrentTabs.IndexOf(fieldTab.Value);
                return true;
            }
        }

        /// <summary>
        /// Waits 500 ms on Android and 250 ms elsewhere, then handles the link on the main thread;
        /// a null link is ignored by HandleApplink.
        /// </summary>
        public async void HandleApplinkDelayed(AppLink appLink)
        {
            await Task.Delay(Device.RuntimePlatform == "Android" ? 500 : 250);
            Device.BeginInvokeOnMainThread(() => HandleApplink(appLink));
        }

        /// <summary>
        /// Link types that use ItemID.Value throw when the link has no item id. Most cases build a
        /// page that is pushed modally inside a navigation page; the announcement case pushes its
        /// own popup and file links can end with only an alert, leaving page null. Analytics are
        /// recorded whether or not a page is pushed, but an unhandled type throws first.
        /// </summary>
        private async void HandleApplink(AppLink appLink)
        {
            if (appLink == null)
            {
                return;
            }

            Page page = null;
            switch (appLink.Type)
            {
                case AppLinkTypeEnum.OpenTask:
                    var reportPage = new ReportPage(new ReportViewModel(appLink.ItemID.Value)
                        { IsModal = true});
                    // Both handlers are removed again in ReportPage_OnPopped.
                    reportPage.OKClicked += ReportPage_OKClicked;
                    reportPage.Popped += ReportPage_OnPopped;
                    page = reportPage;
                    break;
                case AppLinkTypeEnum.OpenChecklist:
                    var composeChecklistPage = new ComposeChecklistPage(appLink.ItemID.Value, null, false);
                    page = composeChecklistPage;
                    break;
                case AppLinkTypeEnum.OpenAsset:
                    page = new ModuleFileStore.Views.FileInfoPage(appLink.ItemID.Value);
                    break;
                case AppLinkTypeEnum.OpenDrawing:
                    page = new DrawingPage(new TaskFilter(), appLink.ItemID.Value, true, false, true);
                    break;
                case AppLinkTypeEnum.OpenFile:
                    // File uploads need the FileStore module and a project without approval flows;
                    // otherwise an alert is shown and nothing is pushed.
                    if (!CurrentProject.Modules.Contains(CalbedexFieldModuleEnum.FileStore))
                    {
                        await DisplayAlert(L.T("The selected project does not have Calbedex Box"), null, L.T("OK"));
                        break;
                    }
                    if (CurrentProject.ApprovalFlowEnabled)
                    {
                        await DisplayAlert(L.T("Could not upload file"), L.T("The project has approval flows enabled which is currently not supported by the app."), L.T("OK"));
                        break;
                    }
                    // The file URL arrives URL-encoded and is decoded before the upload page gets
                    // it.
                    string decodedFileUrl = HttpUtility.UrlDecode(appLink.FileUrl);
                    page = new ModuleFileStore.Views.UploadFilePage(decodedFileUrl , null);
                    break;
                case AppLinkTypeEnum.OpenPreferences:
                    var editUserProfilePage = new EditUserProfilePage();
                    editUserProfilePage.Saved += EditUserProfilePage_OnSaved;
                    editUserProfilePage.Popped += EditUserProfilePage_OnPopped;
                    page = editUserProfilePage;
                    break;
                case AppLinkTypeEnum.OpenOutbox:
                    page = new OutboxPage(true);
                    break;
                case AppLinkTypeEnum.OpenAnnouncement:
                    var selectMessageTypePage = new AnnouncementDetailsPage(appLink.ItemID.Value);
                    await Navigation.PushPopupAsyncFixed(selectMessageTypePage);
                    break;

                case AppLinkTypeEnum.OpenActivity:
                    var activityPage = new ActivityPage(appLink.ItemID.Value, true);
                    activityPage.OKClicked += ActivityPage_OKClicked;
                    activityPage.Popped += ActivityPage_OnPopped;
                    page = activityPage;
                    break;

                default:
                    throw new NotImplementedException($"HandleApplink() needs to implement {System.Enum.GetName(typeof(AppLinkTypeEnum), appLink.Type)}.");
            }

            if (page != null)
            {
                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
            }
            FieldAnalytics.TrackAppLink(appLink);
        }

        /// <summary>
        /// Removes both handlers added in HandleApplink so the page can be released after it is
        /// popped.
        /// </summary>
        private void ReportPage_OnPopped(object sender, EventArgs e)
        {
            var reportPage = (ReportPage)sender;
            reportPage.OKClicked -= ReportPage_OKClicked;
            reportPage.Popped -= ReportPage_OnPopped;
        }

        /// <summary>
        /// OK on a report opened from a link closes the whole modal navigation page.
        /// </summary>
        private void ReportPage_OKClicked(object sender, EventArgs e)
        {
            ((ReportPage)sender).Navigation.PopModalAsyncFixed();
        }

        private void EditUserProfilePage_OnPopped(object sender, EventArgs e)
        {
            var selectMessageTypePage = (EditUserProfilePage)sender;
            selectMessageTypePage.Saved -= EditUserProfilePage_OnSaved;
            selectMessageTypePage.Popped -= EditUserProfilePage_OnPopped;
        }
        /// <summary>
        /// Closes the profile page and passes the saved data to MoreViewModel.
        /// </summary>
        private void EditUserProfilePage_OnSaved(object sender, Service.UserProfileData e)
        {
            ((EditUserProfilePage)sender).Navigation.PopModalAsyncFixed();
            MoreViewModel.UpdateUserProfileData(e);
        }

        /// <summary>
        /// Removes both handlers added in HandleApplink for the activity page.
        /// </summary>
        private void ActivityPage_OnPopped(object sender, EventArgs e)
        {
            var actPage = (ActivityPage)sender;
            actPage.OKClicked -= ActivityPage_OKClicked;
            actPage.Popped -= ActivityPage_OnPopped;
        }

        /// <summary>
        /// OK on an activity opened from a link closes its modal navigation page.
        /// </summary>
        private void ActivityPage_OKClicked(object sender, EventArgs e)
        {
            ((ActivityPage)sender).Navigation.PopModalAsyncFixed();
        }
    }
}
