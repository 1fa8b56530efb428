/*
 * Shows the project list in a popup and turns a tapped project into one outcome. A blocked project
 * shows an alert, and super admins may still open it. An invitation shows an accept or reject
 * prompt. Some projects get an app-download alert or an Owners Portal alert. All others are
 * opened. Opening a project sets it as the current project in UserData and raises ProjectSelected
 * on the main thread; if the project list cache lacks the project, it is first fetched remotely.
 * With autoSelectProject, the page waits for the first change of the project list cache and then
 * opens or prompts for the selected project. PageClosed is raised on the back button, or on a
 * background tap when that tap closes the popup.
 */
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using Field.ModuleFreeBIM.Views;
using Field.Services;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Field.Views
{
    public partial class ProjectListPage : ExtendedPopupPage
    {
        public ProjectListViewModel ViewModel;

        /// <summary>
        /// Carries the ID of the project that was opened.
        /// </summary>
        public event EventHandler<int?> ProjectSelected;
        public event EventHandler PageClosed;

        private readonly bool AutoSelectProject;

        public ProjectListPage(int? projectID = null, bool autoSelectProject = false, bool loadFromCache = true)
        {
            AutoSelectProject = autoSelectProject;
            ViewModel = new ProjectListViewModel(projectID);
            BindingContext = ViewModel;
            ViewModel.AddClicked += ViewModel_AddClicked;
            // The handler is subscribed before UpdateList and Update run, so a cache change they
            // cause is not missed.
            if (AutoSelectProject)
            {
                UserCache.Instance.ProjectListCache.CacheChanged += ViewModel_ProjectListCacheChanged;
            }

            // With loadFromCache false, UpdateList is skipped, and false is also passed to Update.
            if (loadFromCache)
            {
                ViewModel.UpdateList();
            }
            ViewModel.Update(loadFromCache);

            InitializeComponent();
            SetupFreeBIM();
        }

        private void ViewModel_ProjectListCacheChanged(object sender, EventArgs e)
        {
            // The handler unsubscribes itself first, so auto-selection reacts to one cache change
            // only.
            UserCache.Instance.ProjectListCache.CacheChanged -= ViewModel_ProjectListCacheChanged;
            
            // TryAutoSelectProject shows alerts and navigates, so it is run on the main thread.
            Device.BeginInvokeOnMainThread(TryAutoSelectProject);
        }

        private async void TryAutoSelectProject()
        {
            if (AutoSelectProject)
            {
                // Any null link in the chain, or no project with the selected ID, makes this a
                // no-op.
                var project = UserCache.Instance?.ProjectListCache?.Projects?.FirstOrDefault(x => x.ID == this.ViewModel.SelectedProjectID);
                if (project != null)
                {
                    if (project.IsInvitation)
                    {
                        WS.SetProject(project.ID, project.SiteRightsID);
                        bool result = await DisplayAlert(L.T("Invitation"), string.Format(L.T("Do you accept the invitation to the project {0}?"), project.Name), L.T("Accept"), L.T("Reject"));
                        if (result)
                        {
                            ViewModel.AcceptInvitation(r => { if (r) OpenProject(project); else ShowErrorMessage(false); });
                        }
                        else
                        {
                            // The reject result is ignored here; a tap in the list instead
                            // refreshes the list or reports the failure.
                            ViewModel.RejectInvitation(r => { });
                        }
                    }
                    else
                    {
                        OpenProject(project);
                    }
                }
            }
        }

        private async void ViewModel_AddClicked(object sender, EventArgs eventArgs)
        {
            // Demo users are offered a signup flow in place of the info message that other users
            // get.
            if (UserData.IsDemoUser)
            {
                if (await DisplayAlert("New Calbedex BIM Viewer project",
                    "Sign up now to get a Calbedex BIM Viewer project – it's free!",
                    "Sign up", "Cancel"))
                {
                    // The project popup is closed before the signup page is pushed as a modal.
                    await Navigation.PopPopupAsyncFixed(false);
                    var signupPage = new SignupPage();
                    signupPage.Cancelled += (s, args) =>
                    {
                        Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsyncFixed());
                    };
                    // A completed signup stores the new email and then logs out.
                    signupPage.Completed += (o, userEmail) =>
                    {
                        UserData.Email = userEmail;
                        UserData.SaveSettings();
                        ModulesTabbedPage.LogOut();
                    };
                    await Navigation.PushModalAsyncFixed(signupPage);
                }
            }
            else
            {
                Analytics.TrackEvent("FreeBIM", "Add project clicked", nameof(ProjectListPage));
                await DisplayAlert(L.T("Create a new project"), L.T("freebim_add_project_message", "You can add a new Calbedex BIM Viewer project at calbedex.com using your PC."), "OK");
            }
        }

        void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The branch order sets the priority: a blocked project is handled as blocked even if
            // it is also an invitation or belongs to another product.
            if (e.SelectedItem is ProjectListItem)
            {
                ProjectListItem item = (ProjectListItem)e.SelectedItem;

                if (item.Blocked)
                {
                    string message = L.T("Please contact your administrator for more information.");
                    if (UserData.IsSuperAdmin)
                        message += "\n\n" + L.T("You can open the project because you are super admin.");
                    await DisplayAlert(L.T("Project has been closed"), message, L.T("OK"));
                    // Super admins open the project only after they dismiss the alert.
                    if (UserData.IsSuperAdmin)
                        OpenProject(item);
                }
                else if (item.IsInvitation)
                {
                    WS.SetProject(item.ID, item.SiteRightsID);
                    bool result = await DisplayAlert(L.T("Invitation"), string.Format(L.T("Do you accept the invitation to the project {0}?"), item.Name), L.T("Accept"), L.T("Reject"));
                    if (result)
                    {
                        ViewModel.AcceptInvitation(r => InvitationAcceptHandler(item, r));
                    }
                    else
                    {
                        ViewModel.RejectInvitation(r => RejectInvitationHandler(r));
                    }
                }
                else if (ProductSettings.Product == Product.FreeBim && !item.IsFreeBIM)
                {
                    ShowFieldAppDownloadAlert();
                }
                else if (item.IsOwnerPortalUser)
                {
                    ShowOwnersPortalAlert();
                }
                else
                {
                    OpenProject(item);
                }
            }
        }

        private void InvitationAcceptHandler(ProjectListItem item, bool isSuccess)
        {
            if (isSuccess)
            {
                // The list refresh is started and the project is opened without waiting for the
                // refresh.
                ViewModel.Update(false);
                OpenProject(item);
            }
            else
            {
                ShowErrorMessage(false);
            }
        }

        private void RejectInvitationHandler(bool isSuccess)
        {
            if (isSuccess)
            {
                ViewModel.Update(false);
            }
            else
            {
                ShowErrorMessage(true);
            }
        }

        private void ShowErrorMessage(bool reject)
        {
            string message = reject ? L.T("The invitation could not be rejected.") : L.T("The invitation could not be accepted."); 
            // The accept and reject callbacks can run off the UI thread, so the alert is posted to
            // the main thread.
            Device.BeginInvokeOnMainThread(() => DisplayAlert(L.T("Error"),message,L.T("OK")));
        }
        
        private void OpenProject(ProjectListItem project)
        {
            OpenProject(project.ID, project.IsFreeBIM);
        }
        
        private void OpenProject(ProjectCompactItem3 project)
        {
            OpenProject(project.ID, project.HasModuleFreeBim);
        }

        private async void OpenProject(int projectID, bool isFreeBIM)
        {
            // This guard also covers the auto-select path, which bypasses the product check in
            // OnItemSelected.
            if (!isFreeBIM && ProductSettings.IsFreeBIM)
            {
                ShowFieldAppDownloadAlert();
                return;
            }

            LoadingPopup loading = new LoadingPopup(L.T("Loading project..."));
            Device.BeginInvokeOnMainThread(() => Navigation.PushPopupAsyncFixed(loading, true));

            // The continuation given to ContinueWith is not run on the UI thread, so each UI step
            // below is posted through BeginInvokeOnMainThread.
            await Task.Delay(250).ContinueWith(t =>
            {
                // Not cached: when offline, the open fails with an alert; when online, the project
                // is fetched from the remote service before it is set.
                if (UserCache.Instance.ProjectListCache.GetProjectItem(projectID) == null)
                {
                    if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopPopupAsyncFixed();
                            DisplayAlert(L.T("No connection"), L.T("This project has not been prepared for offline."), L.T("OK"));
                            ProjectList.SelectedItem = null;
                        });
                        return;
                    }
                    // The first callback handles failure: it closes the loading popup, alerts, and
                    // clears the selection. The second callback handles success.
                    UserCache.Instance.ProjectListCache.GetRemoteProjectItem(projectID, (e, x) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopPopupAsyncFixed();
                            DisplayAlert(L.T("An error occurred"), L.T("Please try again."), L.T("OK"));
                            ProjectList.SelectedItem = null;
                        });
                    }, r =>
                    {
                        UserData.SetProject(projectID);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProjectSelected?.Invoke(this, projectID);
                        });
                    });
                    // The return keeps the cached-project path below from also running after the
                    // remote request is started.
                    return;
                }
                UserData.SetProject(projectID);

                Device.BeginInvokeOnMainThread(() =>
                {
                    ProjectSelected?.Invoke(this, projectID);
                });
            });
        }

        private async void ShowFieldAppDownloadAlert()
        {
            // The selection is cleared on the main thread, so the row can be tapped again after
            // the alert.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ProjectList != null)
                    ProjectList.SelectedItem = null;
            });
            var result = await DisplayAlert(L.T("Calbedex Field project"),
                L.T("Thank you for using Calbedex BIM Viewer. The selected project is a Calbedex Field project and can only be opened with the Calbedex Field app."),
                L.T("Get app"), L.T("Cancel"));
            // Choosing "Get app" opens the store URL for the Field product.
            if (result)
            {
                Device.OpenUri(new Uri(FieldUtilities.GetAppStoreURL(Product.Field)));
            }
        }

        private void ShowOwnersPortalAlert()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ProjectList != null)
                    ProjectList.SelectedItem = null;
            });
            DisplayAlert(L.T("Owners Portal project"), L.T("Your affiliation to this project is through the Owners Portal. In order to access this project, please open it through the Calbedex Field website."), L.T("OK"));
        }

        protected override bool OnBackButtonPressed()
        {
            PageClosed?.Invoke(this, EventArgs.Empty);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // PageClosed is raised only when the background tap actually closes the popup.
            if (CloseWhenBackgroundIsClicked)
            {
                PageClosed?.Invoke(this, EventArgs.Empty);
            }
            return base.OnBackgroundClicked();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ProjectList != null)
                ProjectList.SelectedItem = null;
        }

        void SetupFreeBIM()
        {
            // The add button is visible only in the FreeBIM product.
            AddFAB.IsVisible = ProductSettings.IsFreeBIM;
        }
    }
}
