/*
 * Collects checklist print options from a popup and packs them into ChecklistPrintArgs for the
 * checklist given to the constructor. Each option property raises its own change notification when
 * set. IncludeTasks and SelectedTaskType also raise notifications for ShowSingleTaskReportOptions
 * and ShowWorkerReportOptions, which are true only when tasks are included and the matching task
 * type is chosen. GetChecklistPrintArgs copies the flags into ChecklistExportSettings and folds
 * the task type and its sub-option into one export enum value.
 */
using Common.ViewModels;

namespace Field.ViewModels.Popups
{
    public class PrintChecklistViewModel : ViewModelBase
    {
        /// <summary>
        /// _ExtraLargeImagesChecklist backs ExtraLargeImages for the checklist itself, while
        /// _ExtraLargeImagesTask is a separate option for single task reports.
        /// </summary>
        private bool _ExtraLargeImagesChecklist;
        private bool _IncludeHelpTexts;
        private bool _IncludeChecklistAttachments;
        private bool _IncludeTasks;
        private bool _IncludeTaskAttachments;
        private bool _IsWorkerReportSimple;
        private bool _ExtraLargeImagesTask;

        public int ChecklistID;

        public bool ExtraLargeImages
        {
            get { return _ExtraLargeImagesChecklist; }
            set { _ExtraLargeImagesChecklist = value; OnPropertyChanged(nameof(ExtraLargeImages)); }
        }

        public bool IncludeHelpTexts
        {
            get { return _IncludeHelpTexts; }
            set { _IncludeHelpTexts = value; OnPropertyChanged(nameof(IncludeHelpTexts)); }
        }

        public bool IncludeChecklistAttachments
        {
            get { return _IncludeChecklistAttachments; }
            set { _IncludeChecklistAttachments = value; OnPropertyChanged(nameof(IncludeChecklistAttachments)); }
        }

        public bool IncludeTasks
        {
            get { return _IncludeTasks; }
            set { _IncludeTasks = value; OnPropertyChanged(nameof(IncludeTasks)); UpdateReportOptionProperties(); }
        }

        public bool IncludeTaskAttachments
        {
            get { return _IncludeTaskAttachments; }
            set { _IncludeTaskAttachments = value; OnPropertyChanged(nameof(IncludeTaskAttachments)); }
        }

        /// <summary>
        /// Defaults to SingleReport, so ShowSingleTaskReportOptions becomes true as soon as
        /// IncludeTasks is set.
        /// </summary>
        private PrintTaskTypes? _SelectedTaskType = PrintTaskTypes.SingleReport;
        public PrintTaskTypes? SelectedTaskType
        {
            get { return _SelectedTaskType; }
            // Only the two derived visibility properties are notified, not SelectedTaskType
            // itself.
            set { _SelectedTaskType = value; UpdateReportOptionProperties(); }
        }

        public bool IsWorkerReportSimple
        {
            get { return _IsWorkerReportSimple; }
            set { _IsWorkerReportSimple = value; OnPropertyChanged(nameof(IsWorkerReportSimple)); }
        }

        public bool ExtraLargeImagesTask
        {
            get { return _ExtraLargeImagesTask; }
            set { _ExtraLargeImagesTask = value; OnPropertyChanged(nameof(ExtraLargeImagesTask)); }
        }

        public bool ShowSingleTaskReportOptions
        {
            // With IncludeTasks true and WorkerReport selected, this is false and
            // ShowWorkerReportOptions is true; both are false while IncludeTasks is false.
            get { return this.IncludeTasks && this.SelectedTaskType == PrintTaskTypes.SingleReport; }
        }

        public bool ShowWorkerReportOptions
        {
            get { return this.IncludeTasks && this.SelectedTaskType == PrintTaskTypes.WorkerReport; }
        }

        private void UpdateReportOptionProperties()
        {
            OnPropertyChanged(nameof(ShowSingleTaskReportOptions));
            OnPropertyChanged(nameof(ShowWorkerReportOptions));
        }

        public PrintChecklistViewModel(int checklistID)
        {
            this.ChecklistID = checklistID;
        }

        public ChecklistPrintArgs GetChecklistPrintArgs()
        {
            // TaskType is computed even when IncludeTasks is false. ExtraLargeImages maps to
            // IncludeLargeImages, while ExtraLargeImagesTask only affects TaskType.
            return new ChecklistPrintArgs()
            {
                ChecklistID = this.ChecklistID,
                ChecklistExportSettings = new Service.ChecklistExportSettings()
                {
                    IncludeLargeImages = this.ExtraLargeImages,
                    IncludeChecklistAttachments = this.IncludeChecklistAttachments,
                    IncludeHelpTexts = this.IncludeHelpTexts,
                    IncludeTasks = this.IncludeTasks,
                    IncludeTaskAttachments = this.IncludeTaskAttachments,
                    TaskType = this.GetChecklistExportChecklistTaskPrintType()
                }
            };
        }

        private Service.ChecklistExportChecklistTaskPrintTypeEnum GetChecklistExportChecklistTaskPrintType()
        {
            // A null task type or an unlisted value leaves the result at SingleReport.
            var res = Service.ChecklistExportChecklistTaskPrintTypeEnum.SingleReport;
            if(this.SelectedTaskType.HasValue)
            {
                switch (this.SelectedTaskType.Value)
                {
                    case PrintTaskTypes.SingleReport:
                        // Each sub-option only counts for its own type. WorkerReport with
                        // IsWorkerReportSimple true gives CorrespondanceReportSimple, and
                        // ExtraLargeImagesTask is ignored there.
                        res = this.ExtraLargeImagesTask ? Service.ChecklistExportChecklistTaskPrintTypeEnum.SingleReportLargeImages : Service.ChecklistExportChecklistTaskPrintTypeEnum.SingleReport;
                        break;
                    case PrintTaskTypes.WorkerReport:
                        res = this.IsWorkerReportSimple ? Service.ChecklistExportChecklistTaskPrintTypeEnum.CorrespondanceReportSimple : Service.ChecklistExportChecklistTaskPrintTypeEnum.CorrespondanceReport;
                        break;
                    case PrintTaskTypes.OverviewDrawing:
                        res = Service.ChecklistExportChecklistTaskPrintTypeEnum.OverviewDrawing;
                        break;
                    case PrintTaskTypes.StatusReport:
                        res = Service.ChecklistExportChecklistTaskPrintTypeEnum.StatusReport;
                        break;
                    default:
                        break;
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Carries the checklist ID and export settings that GetChecklistPrintArgs fills in.
    /// </summary>
    public class ChecklistPrintArgs
    {
        public int ChecklistID;
        public Service.ChecklistExportSettings ChecklistExportSettings;
    }
}
