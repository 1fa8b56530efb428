/*
 * Backs a sign-up form whose view sets the five text properties and SelectedLanguage and runs
 * SignUp through SignUpCommand. SignUp validates locally, posts the fields as a URL-encoded form,
 * and reads a JSON reply whose statusCode chooses success or failure. Every failure, local or
 * remote, reaches the view through SignUpFailed as a (title, message) pair. Success sets
 * SignUpSucceeded, which also changes CloseLabel. The text properties raise no change
 * notification, so the view must call UpdateSignUpEnabled itself; only SelectedLanguage's setter
 * calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Services;
using Field.Utilities;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.ModuleFreeBIM.ViewModels
{
    public class SignupViewModel : ViewModelBase
    {
        private bool _ShowLogo;
        private bool _SignUpEnabled;
        private bool _SignUpSucceeded;
        private Translation _SelectedLanguage;
        private readonly string LangCode;

        public ICommand SignUpCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand PasswordEyeCommand { get; private set; }

        /// <summary>
        /// Item1 is the title, which is null for local validation errors and generic failures;
        /// Item2 is the message shown to the user.
        /// </summary>
        public event EventHandler<Tuple<string, string>> SignUpFailed;
        public event EventHandler CloseClicked;

        public SignupViewModel()
        {
            LangCode = DependencyService.Get<IAppUtils>().GetDeviceLanguage();
            SignUpCommand = new ClickCommand(SignUp);
            CloseCommand = new ClickCommand(() => CloseClicked?.Invoke(this, EventArgs.Empty));
            PasswordEyeCommand = new ClickCommand(UpdateShowPassword);
        }

        public string FirstNamePlaceholder { get => L.T("First name"); }
        public string LastNamePlaceholder { get => L.T("Last name"); }
        public string CompanyNamePlaceholder { get => L.T("Company"); }
        public string EmailPlaceholder { get => L.T("E-mail"); }
        public string PasswordPlaceholder { get => L.T("Password"); }
        public string SignUpLabel { get => L.T("Sign up"); }
        /// <summary>
        /// Depends on SignUpSucceeded, whose setter also raises a change for CloseLabel so bindings
        /// refresh.
        /// </summary>
        public string CloseLabel { get => SignUpSucceeded ? L.T("Back to login") : L.T("Back"); }
        public string DoneLabel { get => L.T("Thank you for signing up"); }
        public string DoneDetailLabel { get => L.T("A confirmation e-mail has been sent to you. Please confirm in order to log in."); }
        public string LanguageTitle { get => L.T("Language"); }

        /// <summary>
        /// The "local" endpoint signs up at this machine's server, as WS points its other addresses.
        /// </summary>
        private Uri SignUpServiceBaseUri => new Uri(WS.EndPoint == "local" ? "http://localhost:54799/service/FreeBim/Signup.aspx" : "https://signup.example/service/FreeBim/Signup.aspx");

        /// <summary>
        /// Built anew on each read, so it reflects the current property values. Null inputs become
        /// "" so the form content gets no null values, and "commit" is always sent as "true".
        /// </summary>
        private List<KeyValuePair<string, string>> SignUpFormFields => new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("firstname", FirstName ?? ""),
            new KeyValuePair<string, string>("lastname", LastName ?? ""),
            new KeyValuePair<string, string>("email", Email ?? ""),
            new KeyValuePair<string, string>("password", Password ?? ""),
            new KeyValuePair<string, string>("company", CompanyName ?? ""),
            new KeyValuePair<string, string>("language", LanguageID ?? ""),
            new KeyValuePair<string, string>("commit", "true")
        };

        /// <summary>
        /// Runs from SignUpCommand. Exceptions thrown after validation are caught below and turned
        /// into the generic failure message.
        /// </summary>
        private async void SignUp()
        {
            // IsDataValid has already raised SignUpFailed with its reason, so this return needs no
            // further message, and IsBusy is not touched.
            if (!IsDataValid())
            {
                return;
            }

            Analytics.TrackEvent("FreeBIM", "SignUp", "SignupPage");

            try
            {
                // Both stay in this state while the request runs; a failure turns them back, and a
                // success clears only IsBusy.
                IsBusy = true;
                SignUpEnabled = false;

                string responseString = string.Empty;

                // A non-success HTTP status does not throw here. The body is read either way, and
                // the JSON statusCode decides the outcome.
                using (var client = new HttpClient())
                {
                    var content = new FormUrlEncodedContent(SignUpFormFields);
                    var response = await client.PostAsync(SignUpServiceBaseUri, content);
                    responseString = await response.Content.ReadAsStringAsync();
                }

                // A body that is not a JSON object, such as an HTML error page, makes Parse throw,
                // which the catch turns into the generic message.
                var jsonObj = JObject.Parse(responseString);
                string statusCode = jsonObj["statusCode"]?.Value<string>();

                if (statusCode != null)
                {
                    switch (statusCode)
                    {
                        case "200":
                        case "201":
                            SignUpServiceSucceeded();
                            break;
                        case "403":
                            string title = "";
                            string error = "";
                            // Only the first property under message.error is used. For example,
                            // {"email":"already registered"} yields the title "Email" and the
                            // message "Already registered". If the path is missing, the list is
                            // empty and both stay "".
                            foreach (var property in jsonObj["message"]?["error"]?.Children<JProperty>().ToList() ?? new List<JProperty>())
                            {
                                title = Capitalize(property.Name);
                                error = Capitalize(property.Value.Value<string>());
                                break;
                            }
                            SignupServiceFailed(error, title);
                            break;
                        default:
                            SignupServiceFailed(L.T("Something went wrong. Try again later."));
                            break;
                    }
                }
                else
                {
                    SignupServiceFailed(L.T("Something went wrong. Try again later."));
                }
            }
            catch (Exception) 
            {
                SignupServiceFailed(L.T("Something went wrong. Try again later."));
            }
        }

        /// <summary>
        /// Checks run in order, and only the first failing one is reported. The name, company and
        /// language fields are not checked here because UpdateSignUpEnabled already gates them.
        /// </summary>
        private bool IsDataValid()
        {
            string errorMsg = null;
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                errorMsg = L.T("No internet connection available.");
            }
            else if (!CalbedexUtil.IsValidEmailAddress(Email))
            {
                errorMsg = L.T("Please enter a valid email address.");
            }
            else if ((Password?.Length ?? 0) < 8 || !Password.Any(x => char.IsUpper(x)) || 
                !Password.Any(x => char.IsLower(x)) || !Password.Any(x => char.IsDigit(x)))
            {
                errorMsg = L.T("Password has to be at least 8 characters and must contain upper case letters, lower case letters and numbers.");
            }

            var success = errorMsg == null;

            if (errorMsg != null)
            {
                InvokeSignUpFailed(errorMsg);
            }

            return success;
        }

        private void SignUpServiceSucceeded()
        {
            // SignUpEnabled is left false here, so the finished form cannot be submitted again.
            SignUpSucceeded = true;
            IsBusy = false;
        }

        private void SignupServiceFailed(string msg, string title = null)
        {
            InvokeSignUpFailed(msg, title);
            IsBusy = false;
            SignUpEnabled = true;
        }

        private void InvokeSignUpFailed(string message, string title = null)
        {
            SignUpFailed?.Invoke(this, new Tuple<string, string>(title, message));
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// All six values must contain non-whitespace text. With no language selected, LanguageID
        /// is "", which keeps the button disabled.
        /// </summary>
        public void UpdateSignUpEnabled()
        {
            SignUpEnabled = 
                !String.IsNullOrWhiteSpace(FirstName) && 
                !String.IsNullOrWhiteSpace(LastName) && 
                !String.IsNullOrWhiteSpace(CompanyName) && 
                !String.IsNullOrWhiteSpace(Email) && 
                !String.IsNullOrWhiteSpace(Password) &&
                !String.IsNullOrWhiteSpace(LanguageID);
        }

        public bool ShowLogo { get => _ShowLogo; set { _ShowLogo = value; OnPropertyChanged("ShowLogo"); } }
        public bool SignUpEnabled { get => _SignUpEnabled; set { _SignUpEnabled = value; OnPropertyChanged("SignUpEnabled"); } }
        public bool SignUpSucceeded { get => _SignUpSucceeded; set { _SignUpSucceeded = value; OnPropertyChanged("SignUpSucceeded"); OnPropertyChanged("CloseLabel"); } }

        /// <summary>
        /// Starts as true, paired with the gray eye colour below.
        /// </summary>
        private bool _ShowPassword = true;
        public bool ShowPassword { get => _ShowPassword; set { _ShowPassword = value; OnPropertyChanged("ShowPassword"); }}

        private Color _PasswordEyeColor = Color.Gray;
        public Color PasswordEyeColor { get => _PasswordEyeColor; set { _PasswordEyeColor = value; OnPropertyChanged("PasswordEyeColor"); } }

        public Translation SelectedLanguage 
        { 
            get => _SelectedLanguage; 
            set 
            { 
                _SelectedLanguage = value; 
                OnPropertyChanged("SelectedLanguage"); 
                UpdateSignUpEnabled();
            }
        }

        /// <summary>
        /// Returns "" rather than null when no language is selected, so the form field and the
        /// enable check get a plain empty value.
        /// </summary>
        public string LanguageID => SelectedLanguage?.LanguageID ?? "";

        private void UpdateShowPassword()
        {
            ShowPassword = !ShowPassword;
            // The eye is green while the password is hidden and gray while it is shown.
            PasswordEyeColor = ShowPassword ? Color.Gray : CalbedexUtil.CalbedexGreenColor;
        }

        /// <summary>
        /// Upper-cases the first character, so "abc" becomes "Abc". An empty string makes the
        /// indexer throw, and a null text makes it throw too; in both cases the input is returned
        /// unchanged.
        /// </summary>
        private string Capitalize(string text)
        {
            try
            {
                return Char.ToUpper(text[0]) + text.Substring(1);
            }
            catch
            {
                return text;
            }
        }
    }
}
