/*
 * Drives a reminder screen for one task. Update loads the task names, candidate recipients and
 * front-page templates. Send checks that recipients are chosen, optionally fetches front-page
 * attachments from the print service, then asks the service to notify the chosen users. Choosing a
 * template replaces the free-text message and forces logging to the task. Outcomes are reported
 * through the TaskReminderSent and Failed events, and IsPageCancelled lets the page stop a send
 * after the attachment fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public sealed class TaskReminderViewModel : ViewModelBase
    {
        private readonly int SelectedTaskID;
        /// <summary>
        /// This flag is checked only after the attachment fetch in Send.
        /// </summary>
        public bool IsPageCancelled;

        /// <summary>
        /// The service calls take a list, so each read wraps the single task ID in a new
        /// one-element list.
        /// </summary>
        private List<int> SelectedTaskIDs => new List<int>() { SelectedTaskID };

        public List<RecipientUser> Recipients { get; private set; }

        public List<FrontPageTemplateItem> FrontPageTemplateItems { get; private set; }
        private string _TaskName;

        public string TaskName
        {
            get => _TaskName;
            set
            {
                _TaskName = value;
                OnPropertyChanged(nameof(TaskName));
            }
        }

        private string _Message;

        public string Message
        {
            get => _Message;
            set
            {
                _Message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool _LogToTask = true;

        public bool LogToTask
        {
            get => _LogToTask;
            set
            {
                _LogToTask = value;
                OnPropertyChanged(nameof(LogToTask));
            }
        }

        private int _SelectedFrontPageTemplateID;

        public int SelectedFrontPageTemplateID
        {
            get => _SelectedFrontPageTemplateID;
            set
            {
                // Assigning the current ID again toggles it back to 0, meaning no template. For
                // example, with the current value at 5, setting 5 gives 0 and setting 7 gives 7.
                _SelectedFrontPageTemplateID = _SelectedFrontPageTemplateID != value ? value : 0;
                OnPropertyChanged(nameof(ShowMessageEntry));
                OnPropertyChanged(nameof(ShowLogToTaskEntry));
                OnPropertyChanged(nameof(ReportFrontPageTemplateName));
                OnPropertyChanged(nameof(CustomFrontPageDescription));
            }
        }

        private List<int> _SelectedRecipientSiteUserIDs = new List<int>();

        /// <summary>
        /// Only assignment raises RecipientsFormatted. Changing the list in place notifies nothing.
        /// </summary>
        public List<int> SelectedRecipientSiteUserIDs
        {
            get => _SelectedRecipientSiteUserIDs;

            set
            {
                _SelectedRecipientSiteUserIDs = value;
                OnPropertyChanged(nameof(RecipientsFormatted));
            }
        }

        public FormattedString RecipientsFormatted
        {
            get
            {
                // The join keeps only the users whose SiteUserID is selected, in Recipients order.
                // For example, with A(1), B(2) and C(3) and a selection of [3,1], the result is
                // "A,\nC". Null Recipients or an empty match falls back to an empty string.
                var recipients = Recipients?.Join(SelectedRecipientSiteUserIDs, user => user.SiteUserID, i => i,
                    (user, i) => user.Name).ToList();

                return CalbedexUtil.GetDefaultValueFormattedString(recipients != null && recipients.Any()
                    ? string.Join(",\n", recipients)
                    : "");
            }
        }


        /// <summary>
        /// Returns null when no templates are loaded or no template matches, including when the ID
        /// is 0.
        /// </summary>
        public string ReportFrontPageTemplateName => FrontPageTemplateItems
            ?.FirstOrDefault(x => x.ID == SelectedFrontPageTemplateID)
            ?.Name;

        public bool ShowMessageEntry => SelectedFrontPageTemplateID == 0;
        public bool ShowLogToTaskEntry => SelectedFrontPageTemplateID == 0;

        /// <summary>
        /// True only for a loaded, non-empty template list.
        /// </summary>
        public bool ShowReportFrontPageEntry => FrontPageTemplateItems?.Any() == true;

        public string CustomFrontPageDescription => SelectedFrontPageTemplateID == 0 ? ""
        : L.T("The selected front page is sent instead of a message.\nIt is automatically logged to the task.");

        public bool ShowSendButton => !NoData && !IsBusy;

        public TaskReminderViewModel(int taskID)
        {
            PageTitle = L.T("Reminder");
            SelectedTaskID = taskID;
        }

        public async void Update()
        {
            NoData = true;
            IsBusy = true;
            SetStatusChanged();
            try
            {
                // Waits 1.5 seconds before the request.
                await Task.Delay(1500);
                var viewData = (await WS.Field.GetViewTaskReminderAsync(SelectedTaskIDs)).Value;
                // A null viewData throws here and ends in the catch with the error text.
                TaskName = string.Join(", ", viewData.TaskNames);
                Recipients = viewData.Recipients;
                FrontPageTemplateItems = viewData.FrontPageTemplateItems;
                NoData = false;

                // Raised by hand because the FrontPageTemplateItems setter does not notify.
                OnPropertyChanged(nameof(ShowReportFrontPageEntry));
            }
            catch (Exception e)
            {
                NoDataText = L.T("An error occurred");
                CalbedexUtil.ReportError(e);
            }
            finally
            {
                IsBusy = false;
                SetStatusChanged();

                // ShowSendButton depends on NoData and IsBusy, so it is refreshed after both have
                // settled.
                OnPropertyChanged(nameof(ShowSendButton));
            }
        }

        public event EventHandler<bool> TaskReminderSent;
        public event EventHandler<(string Title, string Message)> Failed;

        public async Task Send()
        {
            var missingFields = GetMissingFields();
            if (missingFields != null && missingFields.Any())
            {
                Failed?.Invoke(this, (L.T("Missing fields"), string.Join("\n", missingFields)));
                return;
            }

            SetStatusChanged();
            try
            {
                List<TaskNotificationTemplatePDF> attachmentTemplates = null;
                if (SelectedFrontPageTemplateID > 0)
                {
                    var logTaskFrontPagesPrintServiceClient = await WS.GetPrintService();
                    attachmentTemplates =
                        (await logTaskFrontPagesPrintServiceClient.GetNotifyTaskUserAttachmentUrlsAsync(SelectedTaskIDs,
                            SelectedRecipientSiteUserIDs, SelectedFrontPageTemplateID)).Value;
                    // A cancelled page returns here, so no notification is sent and no event is
                    // raised.
                    if (IsPageCancelled)
                        return;
                }

                var hasTemplateSelected = attachmentTemplates != null;
                // Any fetched attachment list forces the task log on. With no template, logging
                // follows LogToTask.
                var logToTask = LogToTask || hasTemplateSelected;

                await WS.Field.NotifyTaskUsersAsync(SelectedTaskIDs, SelectedRecipientSiteUserIDs, Message,
                    logToTask, hasTemplateSelected, attachmentTemplates, SelectedFrontPageTemplateID);
                // Listeners receive whether the reminder was actually logged.
                TaskReminderSent?.Invoke(this, logToTask);
            }
            catch (Exception e)
            {
                SetStatusChanged();
                Failed?.Invoke(this, (L.T("An error occurred"), null));
                CalbedexUtil.ReportError(e);
            }
        }

        public List<string> GetMissingFields()
        {
            var missingFields = new List<string>();
            // A null list adds nothing. Only a non-null empty list counts as missing.
            if (SelectedRecipientSiteUserIDs?.Any() == false)
                missingFields.Add(L.T("Recipients"));

            return missingFields;
        }
    }
}
