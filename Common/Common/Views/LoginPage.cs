/*
 * Builds a sign-in form bound to a LoginViewModelBase, which holds the e-mail, password, busy
 * flag, error text and all commands; the page only lays them out. Pressing return in the password
 * field runs the same login command as the button. The logo and the demo, sign-up and help-video
 * buttons are shown or hidden once, from the view model's values at construction. The busy
 * indicator and the error text follow bindings. Reset passes straight to the view model.
 */
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// The sign-in page over a LoginViewModelBase: e-mail, password and Log in, with why a sign-in
    /// failed, and the demo, sign-up and help-video buttons the view model offers.
    /// </summary>
    public class LoginPage : ExtendedContentPage
    {
        private readonly LoginViewModelBase viewModel;

        public LoginPage(LoginViewModelBase viewModel)
        {
            this.viewModel = viewModel;
            SetViewModel(viewModel);
            Title = L.T("Log in");

            // Hidden when no logo file is set, and then no image source is loaded.
            var logo = new Image { HeightRequest = 80, HorizontalOptions = LayoutOptions.Center, IsVisible = !string.IsNullOrEmpty(viewModel.LogoFile) };
            if (logo.IsVisible)
            {
                logo.Source = ImageSource.FromFile(viewModel.LogoFile);
            }

            var email = new Entry { Placeholder = L.T("E-mail"), Keyboard = Keyboard.Email, AutomationId = "Email" };
            email.SetBinding(Entry.TextProperty, nameof(LoginViewModelBase.Email));
            var password = new Entry { Placeholder = L.T("Password"), IsPassword = true, AutomationId = "Password" };
            password.SetBinding(Entry.TextProperty, nameof(LoginViewModelBase.Password));
            // Calls Execute without first asking CanExecute, so any such check has to lie inside
            // the command itself.
            password.Completed += (sender, e) => viewModel.LoginCommand.Execute(null);

            var login = new Button { Text = L.T("Log in"), BackgroundColor = CalbedexUtil.CalbedexGreenColor, TextColor = Color.White };
            login.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.LoginCommand));
            var busy = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LoginViewModelBase.IsBusy));
            // The indicator is running and visible only while IsBusy is true, so it takes no space
            // otherwise.
            busy.SetBinding(IsVisibleProperty, nameof(LoginViewModelBase.IsBusy));
            var error = new Label { TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.Center };
            error.SetBinding(Label.TextProperty, nameof(LoginViewModelBase.ErrorMessage));

            var tryDemo = new Button { Text = L.T("Try demo"), BackgroundColor = Color.Transparent, IsVisible = viewModel.ShowTryDemo };
            tryDemo.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.TryDemoCommand));
            var signUp = new Button { Text = L.T("Sign up"), BackgroundColor = Color.Transparent, IsVisible = viewModel.ShowSignUp };
            signUp.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.SignUpCommand));
            var helpVideos = new Button { Text = L.T("Help videos"), BackgroundColor = Color.Transparent, IsVisible = viewModel.ShowHelpVideos };
            helpVideos.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.HelpVideosCommand));

            // Wrapping the stack in a scroll view lets the whole form be scrolled when it is
            // taller than the screen.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(30, 60, 30, 30),
                    Spacing = 15,
                    Children = { logo, email, password, login, busy, error, tryDemo, signUp, helpVideos }
                }
            };
        }

        /// <summary>
        /// Makes the page usable again if a sign-in is still running.
        /// </summary>
        public void Reset()
        {
            viewModel.Reset();
        }
    }
}
