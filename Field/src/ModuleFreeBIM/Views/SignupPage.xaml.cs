/*
 * Runs the sign-up screen around a view model it creates itself and uses as the binding context.
 * When the view model reports a close, the page raises Completed with the entered email if sign-up
 * succeeded, and Cancelled otherwise. Sign-up failures become alerts shown on the main thread.
 * Size changes switch the logo on or off and resize the entry column, and the Completed handlers
 * move keyboard focus from one entry to the next.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Field.ModuleFreeBIM.ViewModels;
using Common.Utilities;

namespace Field.ModuleFreeBIM.Views
{
    public partial class SignupPage
    {
        private readonly SignupViewModel ViewModel;

        public event EventHandler<string> Completed;
        public event EventHandler Cancelled;

        public SignupPage()
        {
            // The view model is assigned as the binding context before InitializeComponent, so the
            // XAML bindings find it when the page loads.
            ViewModel = new SignupViewModel();
            BindingContext = ViewModel;
            InitializeComponent();
            ViewModel.CloseClicked += ViewModel_CloseClicked;
            ViewModel.SignUpFailed += ViewModel_SignUpFailed;
        }

        private void ViewModel_CloseClicked(object sender, EventArgs e)
        {
            // Completed carries the email only after a successful sign-up; any other close is
            // reported as a cancel with no data.
            if (ViewModel.SignUpSucceeded) Completed?.Invoke(this, ViewModel.Email);
            else Cancelled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The logo shows in portrait on any device, and always on tablets: a 400x700 phone
            // shows it, a 700x400 phone hides it.
            var shouldShowLogo = height > width || Device.Idiom == TargetIdiom.Tablet;

            ViewModel.ShowLogo = shouldShowLogo;

            // At 320 or narrower, -1 clears the fixed width and the column fills the screen;
            // anything wider gets a fixed 320 column that is centered.
            if (width <= 320)
            {
                EntryContainer.WidthRequest = -1;
                EntryContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                EntryContainer.WidthRequest = 320;
                EntryContainer.HorizontalOptions = LayoutOptions.Center;
            }
        }

        private void ViewModel_SignUpFailed(object sender, Tuple<string, string> errorMessage)
        {
            // Item1 is the title when present, with Item2 as the message; with no Item1, Item2
            // becomes the title and there is no message, so (null, "X") shows an alert titled "X".
            Device.BeginInvokeOnMainThread(() => DisplayAlert(errorMessage.Item1 ?? errorMessage.Item2, errorMessage.Item1 != null ? errorMessage.Item2 : null, L.T("OK")));
        }

        void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke in a bound entry re-checks whether the sign-up button should be
            // enabled.
            ViewModel.UpdateSignUpEnabled();
        }

        void FirstName_OnCompleted(object sender, System.EventArgs e)
        {
            LastNameEntry.Focus();
        }

        void LastName_OnCompleted(object sender, System.EventArgs e)
        {
            CompanyNameEntry.Focus();
        }

        void CompanyName_OnCompleted(object sender, System.EventArgs e)
        {
        }

        void LanguagePicker_OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
        }

        void Email_OnCompleted(object sender, System.EventArgs e)
        {
            PasswordEntry.Focus();
        }

        void Password_OnCompleted(object sender, System.EventArgs e)
        {
            // Unfocusing the last field ends the focus chain (first name, last name, company name;
            // email, password) and hides the keyboard.
            PasswordEntry.Unfocus();
        }
		
    }
}
