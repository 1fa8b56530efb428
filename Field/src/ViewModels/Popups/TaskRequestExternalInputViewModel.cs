/*
 * Popup view model that collects an email address, name, company and message to ask outside input
 * on one task, then sends them to the web service. Each setter raises a change only for its own
 * property. RequiredTextFieldsAreEmpty and IsChanged are computed on read and raise no change
 * notification of their own. IsValidInput shows an alert and returns false on bad input. Send
 * performs no checks, so validation has to run before it.
 */
using System;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using static Field.Services.WS;

namespace Field.ViewModels.Popups
{
    public class TaskRequestExternalInputViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor. It is the task that the request is sent for.
        /// </summary>
        public readonly int TaskID;

        private string _Email;
        private string _Name;
        private string _CompanyName;
        private string _Message;

        // Properties
        public string Email
        {
            get => _Email;
            set
            {
                _Email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string CompanyName
        {
            get => _CompanyName;
            set
            {
                _CompanyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }

        public string Message
        {
            get => _Message;
            set
            {
                _Message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        // if text fields are empty
        public bool RequiredTextFieldsAreEmpty => string.IsNullOrWhiteSpace(Message) ||
                                                  string.IsNullOrWhiteSpace(Name) ||
                                                  string.IsNullOrWhiteSpace(CompanyName);

        /// <summary>
        /// True once any field, Email included, holds non-blank text.
        /// </summary>
        public bool IsChanged => !string.IsNullOrWhiteSpace(Email) ||
                                 !string.IsNullOrWhiteSpace(Message) ||
                                 !string.IsNullOrWhiteSpace(Name) ||
                                 !string.IsNullOrWhiteSpace(CompanyName);

        public TaskRequestExternalInputViewModel(int taskID)
        {
            TaskID = taskID;
        }

        /// <summary>
        /// Email is checked first, so only one alert shows even when several fields are wrong.
        /// </summary>
        public bool IsValidInput()
        {
            // Check for valid email adress format
            if (!CalbedexUtil.IsValidEmailAddress(Email))
            {
                AppUtils.DisplayAlert(L.T("Please enter a valid email address."));
                return false;
            }

            if (RequiredTextFieldsAreEmpty)
            {
                AppUtils.DisplayAlert(L.T("Required fields are not filled in"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Never throws; a failed request is reported and returns false so the caller can keep the
        /// popup open.
        /// </summary>
        public async Task<bool> Send()
        {
            var succeeded = false;
            try
            {
                // The fields are sent as entered. Format and required fields have been checked
                // only if IsValidInput ran first.
                await Services.WS.Field.RequestExternalInputForTaskAsync(TaskID, Email, Name, CompanyName, Message);
                succeeded = true;
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, "Failed to request the external input");
            }

            return succeeded;
        }
    }
}
