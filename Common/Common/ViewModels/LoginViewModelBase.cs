using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CalbedexID.ClientLib.Portable.Login;
using CalbedexShared.RPC;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// The sign-in of a LoginPage: checks the e-mail and password with the ID service, sets the
    /// user, and raises LoginComplete once the app's own steps (OnLoginCompleted) are done.
    /// </summary>
    public abstract class LoginViewModelBase : ViewModelBase
    {
        private string email;
        private string password;
        private string errorMessage;

        public event EventHandler LoginComplete;

        protected LoginViewModelBase()
        {
            LoginCommand = new Command(Login);
            TryDemoCommand = new Command(TryDemo);
            SignUpCommand = new Command(SignUp);
            HelpVideosCommand = new Command(OpenHelpVideos);
        }

        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Why the last sign-in failed; null when it did not.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        public ICommand LoginCommand { get; }
        public ICommand TryDemoCommand { get; }
        public ICommand SignUpCommand { get; }
        public ICommand HelpVideosCommand { get; }

        public virtual bool ShowChangeCustomer => false;
        public virtual bool ShowTryDemo => false;
        public virtual bool ShowSignUp => false;
        public virtual string LogoFile => null;
        public virtual string ExternalLoginCallbackUrl => null;
        public virtual string HelpVideosURL => null;
        public bool ShowHelpVideos => !string.IsNullOrWhiteSpace(HelpVideosURL);

        /// <summary>
        /// The ID service that checks the e-mail and password.
        /// </summary>
        public abstract string CalbedexIDEndpoint { get; }

        /// <summary>
        /// Finds the user that an auth belongs to.
        /// </summary>
        public static Task<IDUser> GetUserAsync(string endpoint, string auth)
        {
            return new IDClient(endpoint).GetUserAsync(auth);
        }

        /// <summary>
        /// The e-mail to sign in with, from what was typed; null when it cannot be used (the
        /// failure has then been reported).
        /// </summary>
        protected virtual string ParseEmail()
        {
            return Email?.Trim().ToLower();
        }

        /// <summary>
        /// The page shown for signing up; null when there is none.
        /// </summary>
        protected virtual Page GetSignUpPage()
        {
            return null;
        }

        /// <summary>
        /// Signs in as the demo user.
        /// </summary>
        protected virtual void PerformTryDemo()
        {
        }

        /// <summary>
        /// Runs the app's steps after the user is set, then calls InvokeLoginCompleted.
        /// </summary>
        protected virtual void OnLoginCompleted()
        {
            InvokeLoginCompleted();
        }

        protected void InvokeLoginCompleted()
        {
            LoginComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends a sign-in that failed, showing why.
        /// </summary>
        protected void HandleLoginFailed(string message)
        {
            IsBusy = false;
            ErrorMessage = message;
        }

        /// <summary>
        /// Ends a sign-in whose user is set and goes on to OnLoginCompleted.
        /// </summary>
        protected void HandleLoginCredentialsAccepted()
        {
            IsBusy = false;
            ErrorMessage = null;
            Password = null;
            OnLoginCompleted();
        }

        /// <summary>
        /// Clears a sign-in still in progress, so the page can be used again.
        /// </summary>
        public void Reset()
        {
            IsBusy = false;
            ErrorMessage = null;
        }

        private async void Login()
        {
            if (IsBusy)
            {
                return;
            }

            ErrorMessage = null;
            if (string.IsNullOrWhiteSpace(Email))
            {
                HandleLoginFailed(L.T("Please enter your e-mail address."));
                return;
            }

            IsBusy = true;
            var userEmail = ParseEmail();
            if (string.IsNullOrEmpty(userEmail))
            {
                // ParseEmail has reported why, unless only a prefix was typed.
                if (ErrorMessage == null)
                {
                    HandleLoginFailed(L.T("Please enter your e-mail address."));
                }

                IsBusy = false;
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                HandleLoginFailed(L.T("Please enter your password."));
                return;
            }

            IDUser user;
            try
            {
                user = await new IDClient(CalbedexIDEndpoint).LoginAsync(userEmail, Password);
            }
            catch (BaseClient.ServerException)
            {
                HandleLoginFailed(L.T("Wrong e-mail or password."));
                return;
            }
            catch (Exception e)
            {
                HandleLoginFailed(L.T("Could not log in. Please check your internet connection and try again."));
                CalbedexUtil.ReportError(e);
                return;
            }

            if (user == null || string.IsNullOrEmpty(user.Auth))
            {
                HandleLoginFailed(L.T("Wrong e-mail or password."));
                return;
            }

            UserData.SetUser(user);
            HandleLoginCredentialsAccepted();
        }

        private void TryDemo()
        {
            if (!IsBusy)
            {
                PerformTryDemo();
            }
        }

        private async void SignUp()
        {
            var page = GetSignUpPage();
            var shownPage = Navigation.Page;
            if (page != null && shownPage != null)
            {
                await shownPage.Navigation.PushModalAsyncFixed(page);
            }
        }

        private async void OpenHelpVideos()
        {
            if (ShowHelpVideos)
            {
                await Launcher.OpenAsync(new Uri(HelpVideosURL));
            }
        }
    }
}
