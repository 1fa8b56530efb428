/*
 * Shows one task's report. It loads the report through a task cache, converts it into a
 * Common.Models.Report that is handed out by the ReportReady event, and keeps a coloured status
 * banner in step with the task and checklist outboxes. The private constructor wires the commands
 * and subscribes to the cache and to the static outbox instances. The public constructors then
 * point the cache at a task ID. Update asks the cache to reload. The cache's CacheChanged event
 * then refreshes Task, builds the report, raises ReportReady and recomputes the banner. The
 * outboxes hold references to this instance until DisposeViewModel detaches the handlers.
 */
using Field.Caching;
using Common.Caching.Synchronization;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Field.Views;
using Field.Views.Popups;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using L = Common.Utilities.L;

namespace Field.ViewModels
{
    public class ReportViewModel : Common.ViewModels.ViewModelBase
    {
        public event EventHandler<Common.Models.Report>? ReportReady;

        public event EventHandler? ReplyClicked;
        public event EventHandler? MoreClicked;
        public event EventHandler? OKClicked;

        private bool _IsModal = false;

        /// <summary>
        /// Holds all report, task and checklist data this view model reads. It is keyed by TaskID,
        /// which each public constructor sets after the private constructor has subscribed to it.
        /// </summary>
        private readonly TaskCache Cache = ProjectCache.Instance.GetTaskCache();

        private bool _ShowReviewStatus = false;
        private bool _ShowMessage = false;
        private bool _IsReplyEnabled = false;

        private string? _Message;
        private Color _MessageColor = CalbedexUtil.InfoColor;
        private Color _MessageTextColor = Color.White;

        private TaskCompactItem? _Task;
        private bool _IsMoreButtonEnabled = false;

        /// <summary>
        /// Handlers are attached before TaskID is known, so this first UpdateMessage runs against
        /// whatever task the cache held. Both public constructors call UpdateMessage again after
        /// setting TaskID. The preset Message text stays in place but hidden whenever UpdateMessage
        /// takes its final branch, which only clears ShowMessage.
        /// </summary>
        private ReportViewModel()
        {
            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() => { Update(); });
            ReplyCommand = new ClickCommand(() => { ReplyClicked?.Invoke(this, EventArgs.Empty); });

            Message = Common.Utilities.L.T("The task has an update in the outbox.");

            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Changed += ChecklistOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent += ChecklistOutbox_Sent;

            UpdateMessage();
        }

        /// <summary>
        /// Sets Task immediately, so PageTitle and ShowReplyButton are available before the cache
        /// has loaded anything.
        /// </summary>
        public ReportViewModel(TaskCompactItem item) : this()
        {
            Task = item;

            Cache.TaskID = item.TaskID;
            PageTitle = item.IdentificationField;

            UpdateMessage();
        }

        /// <summary>
        /// Leaves Task null until the first CacheChanged assigns it. Until then the TaskID property
        /// throws, because it dereferences Task with the null-forgiving operator.
        /// </summary>
        public ReportViewModel(int taskID) : this()
        {
            Cache.TaskID = taskID;

            UpdateMessage();
        }

        public ICommand ReplyCommand { get; private set; }

        public bool IsModal
        {
            get { return _IsModal; }
            set
            {
                _IsModal = value;
                OnPropertyChanged();
            }
        }

        public bool ShowReviewStatus
        {
            get { return _ShowReviewStatus; }
            set
            {
                _ShowReviewStatus = value;
                OnPropertyChanged();
            }
        }

        public bool ShowMessage
        {
            get { return _ShowMessage; }
            set
            {
                _ShowMessage = value;
                OnPropertyChanged();
            }
        }

        public bool IsReplyEnabled
        {
            get { return _IsReplyEnabled; }
            set
            {
                _IsReplyEnabled = value;
                OnPropertyChanged();
            }
        }

        public string? Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                OnPropertyChanged();
            }
        }

        public Color MessageColor
        {
            get { return _MessageColor; }
            set
            {
                _MessageColor = value;
                OnPropertyChanged();
            }
        }

        public Color MessageTextColor
        {
            get { return _MessageTextColor; }
            set
            {
                _MessageTextColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowReplyButton depends on Task, so its change notification is raised here. The
        /// breadcrumb is refreshed on every assignment, including null.
        /// </summary>
        public TaskCompactItem? Task
        {
            get { return _Task; }
            private set
            {
                _Task = value;
                BreadcrumbUtilities.UpdateBreadcrumb();
                OnPropertyChanged(nameof(ShowReplyButton));
            }
        }

        public bool IsMoreButtonEnabled
        {
            get { return _IsMoreButtonEnabled; }
            set
            {
                _IsMoreButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Falls back to 0 when no report is cached. UpdateMessage compares this value with
        /// Task.LatestRevisionID to decide whether the report is outdated.
        /// </summary>
        public int ReportLastRevisionID => Cache?.Report?.LastRevisionID ?? 0;
        public int TaskID => Task!.TaskID;

        /// <summary>
        /// Only the first location of the cached task is used. Any further locations are ignored.
        /// </summary>
        public BimSelection? Selection => BimSelection.From(Cache.Task?.Locations?.FirstOrDefault());

        /// <summary>
        /// Hidden in review mode and for managed hold point checklists. With Task null the
        /// comparison is null != true, which is true, so the button is shown.
        /// </summary>
        public bool ShowReplyButton => !ShowReviewStatus && Task?.IsManagedHoldPointsChecklist != true;

        /// <summary>
        /// Reply and More stay enabled while a report is already cached, so a refresh doesn't
        /// disable them. After asking the cache to update, the task outbox is fired as well.
        /// </summary>
        protected void LoadReport(bool loadFromCache = false)
        {
            IsReplyEnabled = IsMoreButtonEnabled = Cache.Report != null;

            Cache.Update(loadFromCache);
            Outbox<TaskAction>.Instance.Fire();
        }

        /// <summary>
        /// NoData follows only whether a report is cached. Passing the cache lets the base class
        /// derive the empty-state display from it.
        /// </summary>
        protected void UpdateBusy()
        {
            NoData = Cache.Report == null;
            UpdateNoData(Cache, false, L.T("No report"), "");
        }

        /// <summary>
        /// Returns null when no Task is set. The outer await obtains the print service and the
        /// inner one requests the PDF. The returned URL is passed through HTTPSify.
        /// </summary>
        public async Task<string?> GetPDFReportURL(PrintTaskSettings settings)
        {
            if (Task == null)
            {
                return null;
            }

            return (await (await WS.GetPrintService()).PrintPdfReportAsync(Task.TaskID, settings.IncludeAttachments, settings.ExtraLargeImages)).Value.HTTPSify();
        }

        /// <summary>
        /// Only actions for this task poke the cache. The banner is recomputed for any change
        /// because outbox state for other IDs can't be told apart here without it.
        /// </summary>
        private void TaskOutbox_Changed(object? sender, TaskAction e)
        {
            if (e.ObjectID == Cache.TaskID)
            {
                Cache.Poke(false);
            }

            UpdateMessage();
        }

        /// <summary>
        /// Skipped until checklist data is cached, because UpdateMessage derives the checklist ID
        /// and GUID from it.
        /// </summary>
        private void ChecklistOutbox_Changed(object? sender, ChecklistAction e)
        {
            if (Cache?.SendChecklist == null)
            {
                return;
            }

            UpdateMessage();
        }

        /// <summary>
        /// Gathers the instance IDs and the non-blank outline GUIDs of the cached checklists. The
        /// cache is reloaded when the sent action matches either. Example: checklists with instance
        /// IDs 12 and null, and outline GUID "g1", give ids [12] and guids ["g1"]; an action with
        /// ObjectID 12 triggers Cache.Update(false).
        /// </summary>
        private void ChecklistOutbox_Sent(object? sender, ChecklistAction action)
        {
            var instanceIDs = Cache.SendChecklist?.Checklists?.Select(c => c?.Instance?.ID).Where(id => id.HasValue).ToList();
            var instanceGuids = Cache.SendChecklist?.Checklists?.Select(c => c?.Outline?.InstanceGuid).Where(g => !string.IsNullOrWhiteSpace(g)).ToList();

            // refresh if this checklist is part of the task
            if ((instanceIDs?.Contains(action.ObjectID) == true) || instanceGuids?.Contains(action.ObjectGuid) == true)
            {
                Cache.Update(false);
            }
        }

        /// <summary>
        /// Task is assigned before ConvertToReport and UpdateMessage because both read it: the
        /// status colour, and the latest revision used in the outdated check. Report, Task and
        /// SendChecklist are passed with the null-forgiving operator.
        /// </summary>
        private void Cache_CacheChanged(object? sender, object? e)
        {
            IsBusy = false;
            IsReplyEnabled = IsMoreButtonEnabled = true;

            UpdateBusy();

            Task = Cache.GetItem();

            DispatchReportReady(ConvertToReport(Cache.Report!, Task!, Cache.SendChecklist!));

            PageTitle = Task?.IdentificationField;

            UpdateMessage();
        }

        /// <summary>
        /// Only refreshes the no-data state. IsBusy and the Reply and More buttons keep their
        /// current values.
        /// </summary>
        private void Cache_Failed(object? sender, object? e)
        {
            UpdateBusy();
        }

        /// <summary>
        /// Missing item defaults to Normal usage. Normal, SafetyIssue and SafetyObservation get the
        /// full layout: key/value columns, location images, custom properties and dated entries.
        /// Checklist usage gets status, checklist items and audits. Any other usage yields only the
        /// header fields. Color is set only for regular tasks and is read from the Task property,
        /// not from item.
        /// </summary>
        private Common.Models.Report ConvertToReport(APP_TaskReport report, TaskCompactItem item, SendChecklistTask sendChecklist)
        {
            var typeUsage = item?.TypeUsage ?? CommentTypeUsageEnum.Normal;
            var regularTask = typeUsage == CommentTypeUsageEnum.Normal || typeUsage == CommentTypeUsageEnum.SafetyIssue || typeUsage == CommentTypeUsageEnum.SafetyObservation;

            var result = new Common.Models.Report
            {
                Number = report.IdentificationField,
                Title = report.Title,
                TypeName = report.TypeName,
                Color = regularTask ? (Task?.StatusColor ?? 0) : null,
                FooterText = CalbedexUtil.GetUpdatedText(Cache.LastUpdated)
            };

            if (regularTask)
            {
                result.Groups.Add(new ReportColumn() { Formatting = RowFormatting.KeyValue, ColumnA = ToReportLines(report.ColumnA), ColumnB = ToReportLines(report.ColumnB) });

                // Location2D and Location2DWith3DTag both get near and far 2D images. Location3D
                // adds a 3D image. Any other location type adds no image group.
                var locationType = (item?.Location?.LocationTypeID).ToLocationType();
                if (locationType == LocationType.Location2D || locationType == LocationType.Location2DWith3DTag)
                {
                    result.Groups.Add(new ReportLocation2D() { ImageCloseURL = report.LocationImage2DNear(), ImageFarURL = report.LocationImage2DFar() });
                }
                else if (locationType == LocationType.Location3D)
                {
                    result.Groups.Add(new ReportLocation2D3D() { Image2DCloseURL = report.LocationImage2DNear(), Image2DFarURL = report.LocationImage2DFar(), Image3DURL = report.LocationImage3D() });
                }

                // The custom property group appears only when column A has entries. Column B is
                // converted regardless and may come out null.
                if (report.CustomPropertiesColumnA?.Any() == true)
                {
                    result.Groups.Add(new ReportColumn() { Formatting = RowFormatting.ValueValue, ColumnA = ToReportLines(report.CustomPropertiesColumnA), ColumnB = ToReportLines(report.CustomPropertiesColumnB) });
                }

                foreach (var entry in report.Entries)
                {
                    var resultEntry = new ReportEntry()
                    {
                        Header1 = entry.DateString,
                        Header2 = entry.Title,
                        Lines = entry.Lines?.Select(ToReportLine).ToList()
                    };
                    // Without attachments the entry's Attachments property is left unset rather
                    // than given an empty list.
                    if (entry.Attachments?.Any() == true)
                    {
                        resultEntry.Attachments = entry.Attachments.Select(x => new ReportAttachment() { Title = x.Caption, FileURL = x.RemoteFileUrl.HTTPSify(), ThumbnailURL = GetThumbnailURL(x).HTTPSify(), FileStoreUploadID = x.FileUploadID, NewVersionAvailable = x.NewVersionAvailable, NewVersionFileURL = x.NewVersionFileURL }).ToList();
                    }
                    result.Groups.Add(resultEntry);
                }
            }
            else if (typeUsage == CommentTypeUsageEnum.Checklist)
            {
                result.Groups.Add(new ReportHeader() { Title = L.T("Status") });
                result.Groups.Add(new SendChecklistStatus(sendChecklist));
                result.Groups.Add(new ReportHeader() { Title = L.T("Checklist") });
                foreach (var checklist in sendChecklist.Checklists)
                {
                    result.Groups.Add(new SendChecklistItem(checklist, sendChecklist.ChecklistTypeID, sendChecklist.ChecklistTypeName));
                }

                // The Comments header appears only when there are audit entries, but the
                // SendChecklistAudits group is added in every case.
                if (sendChecklist.AuditTrail.Any())
                {
                    result.Groups.Add(new ReportHeader() { Title = L.T("Comments") });
                }

                result.Groups.Add(new SendChecklistAudits(sendChecklist.AuditTrail));
            }

            return result;
        }

        /// <summary>
        /// A null list stays null rather than becoming an empty list.
        /// </summary>
        private List<ReportLine>? ToReportLines(List<APP_TaskReportProperty>? properties)
        {
            if (properties == null)
            {
                return null;
            }

            return properties.Select(ToReportLine).ToList();
        }

        /// <summary>
        /// A row is a link when it carries a direct or a reflected checklist ID. The stored colour
        /// is RGB only, so OR-ing in 0xff000000 makes it opaque. Example: 0x00FF8800 becomes
        /// 0xFFFF8800.
        /// </summary>
        private ReportLine ToReportLine(APP_TaskReportProperty property)
        {
            var result = new TaskReportLine()
            {
                IsLink = property.ChecklistID != null || property.ReflectedChecklistID != null,
                Key = property.Key,
                Value = property.Value,
                CircleColor = (property.Color == null) ? null : Color.FromUint(((uint)property.Color) | 0xff000000), // force alpha to be 255 since color has no alpha
                ChecklistID = property.ChecklistID,
                ChecklistTypeID = property.ChecklistTypeID,
                ReflectedChecklistID = property.ReflectedChecklistID,
            };

            // Rows with a direct checklist link drop the circle. Reflected checklist rows keep
            // their colour.
            if (property.ChecklistID != null)
            {
                result.CircleColor = null;
            }

            return result;
        }

        /// <summary>
        /// Entry lines are never links and carry no circle colour.
        /// </summary>
        private ReportLine ToReportLine(APP_TaskReportEntryLine line)
        {
            return new ReportLine()
            {
                IsLink = false,
                Key = line.Key,
                Value = line.Value
            };
        }

        /// <summary>
        /// Uses the server thumbnail when there is one. Otherwise images and PDFs use the file URL
        /// itself, and every other file type uses the bundled "DocumentThumbnail.png".
        /// </summary>
        private string? GetThumbnailURL(APP_TaskReportEntryAttachment attachment)
        {
            if (!string.IsNullOrEmpty(attachment.ThumbnailUrl))
            {
                return attachment.ThumbnailUrl;
            }

            var type = FileUtilities.GetFileType(attachment.RemoteFileUrl);
            if (type == FileType.Image || type == FileType.PDF)
            {
                return attachment.RemoteFileUrl;
            }
            else
            {
                return "DocumentThumbnail.png";
            }
        }

        /// <summary>
        /// When a TypeID is present, template availability is checked first; on failure an alert is
        /// shown and null is returned. isPdfType then chooses between ComposeChecklistPDFPage and
        /// ComposeChecklistPage in every branch. With a ChecklistID but no TypeID, isPdfType stays
        /// false. Returns null when the item has neither a ChecklistID nor a TypeID.
        /// </summary>
        public IComposePage? GetSendChecklistPage(SendChecklistItem item)
        {
            var isPdfType = false;
            if (item.TypeID.HasValue)
            {
                var (template, success, title, body) = ChecklistUtilities.IsChecklistTemplateAvailable(item.TypeID.Value);

                isPdfType = template is not null && template.IsChecklistPDFType();

                if (!success)
                {
                    Navigation.DisplayAlert(title, body, L.T("OK"));

                    return null;
                }
            }

            // For an existing checklist, a pending outbox action takes precedence, so unsent edits
            // are reopened instead of the server copy.
            if (item.ChecklistID != null)
            {
                int checklistID = item.ChecklistID.Value;

                var outbox = Outbox<ChecklistAction>.Instance.GetAction(checklistID);
                if (outbox != null)
                {
                    if (!isPdfType)
                        return new ComposeChecklistPage(outbox.Data, outbox.TypeID, null, false, outbox.PlannedID);
                    return new ComposeChecklistPDFPage(outbox.Data, outbox.TypeID, null, outbox.PlannedID);
                }

                if (!isPdfType)
                    return new ComposeChecklistPage(checklistID);
                return new ComposeChecklistPDFPage(checklistID, item.IdentificationNumber, false);
            }
            else if (item.TypeID.HasValue)
            {
                var outbox = Outbox<ChecklistAction>.Instance.GetAction(item.InstanceGuid!);
                if (outbox != null)
                {
                    if (!isPdfType)
                        return new ComposeChecklistPage(outbox.Data, outbox.TypeID, null, false, outbox.PlannedID);
                    return new ComposeChecklistPDFPage(outbox.Data, outbox.TypeID, null, outbox.PlannedID);
                }

                var typeId = item.TypeID.Value;

                // check no template error
                var (checklist, success, title, body) = ChecklistUtilities.CanCreateChecklist(typeId);
                if (!success)
                {
                    Navigation.DisplayAlert(title, body, L.T("OK"));

                    return null;
                }

                // The new checklist reuses the planned InstanceGuid, the same key used for the
                // outbox lookup above. It is tied to this task through TaskID, which requires Task
                // to be set.
                checklist.Guid = item.InstanceGuid;
                checklist.ManagedByCommentID = TaskID;

                if (!isPdfType)
                    return new ComposeChecklistPage(checklist, typeId);
                return new ComposeChecklistPDFPage(checklist, typeId);
            }

            return null;
        }
        
        /// <summary>
        /// Sets the pull-to-refresh flag, then runs the same reload as RefreshCommand.
        /// </summary>
        private void PullToRefresh()
        {
            IsPullingToRefresh = true;

            Update();
        }

        public void DispatchReportReady(Common.Models.Report report)
        {
            ReportReady?.Invoke(this, report);
        }

        /// <summary>
        /// Reloads first, then refreshes the no-data state from whatever the cache holds at that
        /// moment.
        /// </summary>
        public void Update(bool loadFromCache = false)
        {
            LoadReport(loadFromCache);
            UpdateBusy();
        }

        /// <summary>
        /// The checklist ID and GUID come from the first checklist that has each, which may be two
        /// different checklists. outdated needs a cached report and a known latest revision above
        /// the report's. Example: LatestRevisionID 7 against LastRevisionID 5 is outdated; a null
        /// LatestRevisionID gives 0 and HasValue false, so it is not outdated.
        /// </summary>
        private void UpdateMessage()
        {
            var checklistID = Cache?.SendChecklist?.Checklists?.Select(c => c.Instance?.ID).FirstOrDefault(id => id.HasValue);
            var checklistGuid = Cache?.SendChecklist?.Checklists?.Select(c => c.Outline?.InstanceGuid).FirstOrDefault(g => !string.IsNullOrWhiteSpace(g));

            bool showMessage = Cache?.Report != null;
            bool containsTaskAction = Outbox<TaskAction>.Instance.ContainsAction(Cache.TaskID);
            bool containsChecklistAction = (checklistID.HasValue && Outbox<ChecklistAction>.Instance.ContainsAction(checklistID.Value)) || (!string.IsNullOrEmpty(checklistGuid) && Outbox<ChecklistAction>.Instance.ContainsAction(checklistGuid!));
            bool isTaskProcessing = Outbox<TaskAction>.Instance.IsProcessing(Cache.TaskID);
            bool isChecklistProcessing = (checklistID.HasValue && Outbox<ChecklistAction>.Instance.IsProcessing(checklistID.Value)) || (!string.IsNullOrEmpty(checklistGuid) && Outbox<ChecklistAction>.Instance.IsProcessing(checklistGuid!));
            bool isOffline = !DependencyServiceFactory.AppUtils.IsInternetAvailable();
            var latestRevisionID = Task?.LatestRevisionID;
            var reportLastRevisionID = ReportLastRevisionID;
            bool outdated = latestRevisionID.GetValueOrDefault() > reportLastRevisionID && latestRevisionID.HasValue && showMessage;

            // Earlier branches win. The order is review mode, task sending, pending task update
            // (rejected, offline or just unsent), checklist saving, pending checklist, outdated
            // report. When none applies the banner is hidden.
            if (ShowReviewStatus)
            {
                if (outdated)
                {
                    ShowInfoMessage(L.T("Update the report and review the changes."));
                }
                else
                {
                    ShowInfoMessage(L.T("Review the changes and send again if necessary."));
                }
            }
            else if (isTaskProcessing)
            {
                ShowInfoMessage(L.T("Sending..."));
            }
            else if (containsTaskAction)
            {
                if (Outbox<TaskAction>.Instance.IsRejected(Cache.TaskID))
                {
                    ShowWarningMessage(L.T("Your update could not be sent."));
                }
                else if (isOffline)
                {
                    ShowOfflineMessage(L.T("Offline. Your update will be sent when you are online again."));
                }
                else
                {
                    ShowInfoMessage(L.T("Your update has not been sent yet."));
                }
            }
            else if (isChecklistProcessing)
            {
                ShowInfoMessage(L.T("Saving checklist") + "...");
            }
            else if (containsChecklistAction)
            {
                ShowOfflineMessage(L.T("Offline. Your checklist will be saved when you are online again."));
            }
            else if (outdated)
            {
                ShowWarningMessage(L.T("The report is outdated. Update to get the newest data."));
            }
            else
            {
                ShowMessage = false;
            }
        }

        /// <summary>
        /// Blue-info style: InfoColor background with white text.
        /// </summary>
        public void ShowInfoMessage(string message)
        {
            ShowStatusMessage(message, CalbedexUtil.InfoColor, Color.White);
        }

        /// <summary>
        /// Warning style: WarningColor background with the shared message text colour.
        /// </summary>
        public void ShowWarningMessage(string message)
        {
            ShowStatusMessage(message, CalbedexUtil.WarningColor, CalbedexUtil.MessageTextColor);
        }

        /// <summary>
        /// Offline style: gray background with white text.
        /// </summary>
        public void ShowOfflineMessage(string message)
        {
            ShowStatusMessage(message, Color.Gray, Color.White);
        }

        /// <summary>
        /// Sets visibility, text and both colours together, each raising its own property change.
        /// </summary>
        private void ShowStatusMessage(string message, Color messageColor, Color messageTextColor)
        {
            ShowMessage = true;
            Message = message;
            MessageColor = messageColor;
            MessageTextColor = messageTextColor;
        }

        /// <summary>
        /// Detaches the same five handlers the private constructor attached. Without this call the
        /// cache and the static outboxes keep delivering events to a discarded instance.
        /// </summary>
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;

            Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Changed -= ChecklistOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent -= ChecklistOutbox_Sent;
        }

        /// <summary>
        /// With Task null all three fields print empty.
        /// </summary>
        public override string ToString()
        {
            return $"TaskID={Task?.TaskID} IdentificationField={Task?.IdentificationField} Title={Task?.TaskTitle}";
        }
    }
}
