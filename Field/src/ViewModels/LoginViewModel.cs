/*
 * Adapts the shared login view model: its overrides pick branding and optional buttons by product
 * mode. The web-service endpoint is chosen from an optional prefix before the first slash of the
 * typed e-mail. Sign-up and demo parse that prefix first and stop when it does not resolve. After
 * login, the endpoint and user are stored and each outbox updates its auth before the base
 * completion is invoked.
 */
using System;
using Common.Caching.Synchronization;
using Common.Utilities;
using Xamarin.Forms;
using Common.Extensions;
using Common.Models;
using Common.ViewModels;
using Field.Views;
using Field.Services;
using Field.Models;
using Field.Utilities;
using Field.Service;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.ModuleFreeBIM.Views;

namespace Field.ViewModels
{
    public class LoginViewModel : LoginViewModelBase
    {
        public override bool ShowChangeCustomer => false;
        public override bool ShowTryDemo => ProductSettings.IsFreeBIM;
        public override bool ShowSignUp => ProductSettings.IsFreeBIM;
        public override string LogoFile => ProductSettings.IsFreeBIM ? "AppLogoFreeBIM.png" : "AppLogoField.png";
        public override string CalbedexIDEndpoint => WS.IDEndpoint;
        public override string ExternalLoginCallbackUrl => Common.DependencyServices.LoginAuthenticator.GetCallbackUrl(ProductSettings.IsFreeBIM ? "daluxviewer" : "calbedex");
        public override string HelpVideosURL => FieldUtilities.GetHelpVideosURL();

        public LoginViewModel()
        {
            // The demo account's e-mail is never prefilled.
            if (UserData.Email != FreeBIMUtilities.DemoUserEmail)
                Email = UserData.Email;
        }

        protected override string ParseEmail()
        {
            WS.SetEndPoint("");
            // A null Email returns null after the endpoint has already been reset. Otherwise case
            // and outer spaces are normalized before splitting.
            var userEmail = Email?.ToLower().Trim();
            if (userEmail == null)
                return null;
            return ParseEmail(userEmail);
        }

        protected override Page GetSignUpPage()
        {
            // The endpoint typed in front of the e-mail is the one signed up at, as for the demo.
            ParseEmail();
            // An unresolved prefix has already been reported as a login failure by ParseEmail.
            if (WS.EndPoint == null)
                return null;

            var page = new SignupPage();
            page.Cancelled += (s1, args) => Device.BeginInvokeOnMainThread(() =>
                ((Page)s1).Navigation.PopModalAsyncFixed());
            page.Completed += (s2, userEmail) => Device.BeginInvokeOnMainThread(() =>
            {
                Email = userEmail;
                ((Page)s2).Navigation.PopModalAsyncFixed();
            });
            return page;
        }

        protected override void PerformTryDemo()
        {
            // Ensure we have right WS endpoint
            ParseEmail();
            if (WS.EndPoint == null)
                return;

            // Set demo user
            Analytics.TrackEvent("App", "Try demo", "LoginPage", 0);
            // Fixed demo credentials are stored and saved with IsDemoUser set, then
            // HandleLoginCredentialsAccepted runs as if a login had returned them.
            UserData.DisplayedName = "Demo user".T();
            UserData.Email = FreeBIMUtilities.DemoUserEmail;
            UserData.UserID = 0;
            UserData.Auth = FreeBIMUtilities.DemoUserAuth;

            // Set settings for delayed login
            UserData.EndPoint = WS.EndPoint;
            UserData.IsDemoUser = true;
            UserData.SaveSettings();
            UserCache.SetUser(UserData.Auth, UserData.Email, UserData.EndPoint);
            HandleLoginCredentialsAccepted();
        }

        protected override void OnLoginCompleted()
        {
            // Set endpoint
            UserData.EndPoint = WS.EndPoint;
            UserData.SaveSettings();

            // Set user
            UserCache.SetUser(UserData.Auth, UserData.Email, UserData.EndPoint);
            // Runs after UserCache.SetUser holds the new credentials.
            Outbox<TaskAction>.Instance.UpdateAuth();
            Outbox<ChecklistAction>.Instance.UpdateAuth();
            Outbox<ControlPlanRegistrationAction>.Instance.UpdateAuth();
            Outbox<QuickFieldAction>.Instance.UpdateAuth();
            Outbox<CaptureAction>.Instance.UpdateAuth();

            InvokeLoginCompleted();
        }

		private string ParseEmail(string input)
		{
			string output = input;
			string substring = string.Empty;

			// Get as the environment
			int startIndex = input.IndexOf('/');
			if (startIndex >= 0)
			{
				substring = input.Substring(0, startIndex);
				output = input.Substring(startIndex + 1);
			}

			WS.SetEndPoint(substring);
			if (WS.EndPoint == null)
			{
				IsBusy = false;
				HandleLoginFailed("Endpoint does not exist");
				return null;
			}
			return output;
		}
	}
}
