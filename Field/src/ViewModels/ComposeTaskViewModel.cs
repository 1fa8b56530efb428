/*
 * View model behind the task compose screen, used to create, update, forward, approve or close a
 * task. It edits a single PostTask held in NewTask and exposes its fields, the show/hide flags and
 * the validation to the page. Each constructor builds NewTask from a task list item, a BIM
 * selection, a draft, or an existing PostTask with its outbox context, and then calls Init. Init
 * restores the location, recomputes the page title, send label, visibility, responsible and
 * inspection plan, and remaps the action for RFIs and safety observations. Field edits go through
 * setters that latch IsChanged and save recovery data, and custom properties are stored in
 * NewTask.Properties keyed by MasterID. ValidateAndSend checks the form, and Send queues a
 * TaskAction in the outbox, stores defaults in the project settings and clears the recovery data.
 */
using Common.Controls;
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Common.Models;
using Field.Models;
using Field.Caching.Synchronization;
using Common.Caching;
using Common.Caching.Synchronization;
using Field.Utilities.ExtensionMethods;
using Common.Extensions;
using Common.DependencyServices;
using Field.Caching;
using Common.ViewModels;
using System.IO;

namespace Field.ViewModels
{
    class ComposeTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by Send after the action has been queued in the outbox and before the settings
        /// are saved. SaveAsDraft also goes through Send, so drafts raise it too.
        /// </summary>
        public event EventHandler TaskSent;
        /// <summary>
        /// Raised after either GetData overload has replaced NewTask with a loaded task. Views must
        /// rebind because NewTask now refers to a different object.
        /// </summary>
        public event EventHandler DataChanged;
        /// <summary>
        /// Rebuilt on every Init call. Each instance wraps ValidateAndSend.
        /// </summary>
        public ICommand SendCommand { get; private set; }
        public ICommand InspectionPlanDetailsCommand { get; set; }

        /// <summary>
        /// GetListItems reads this field to find the currently selected safety category when it
        /// builds the subcategory list. It must be set before subcategory items are requested.
        /// </summary>
        public ViewPropertyDefinition SafetyCategoryPropertyDefinition;
        public ViewPropertyDefinition SafetySubCategoryPropertyDefinition;
        public int? PredefinedSafetyCategoryID;

        /// <summary>
        /// Reassigned every time Location is set, and null when Location is null.
        /// </summary>
        public BimSelection ScreenCaptureLocation;
        private APP_TaskTemplate _Template;
        /// <summary>
        /// False while a report or draft still has to be loaded, or when loading failed. It keeps
        /// SendButtonEnabled false and makes UpdateStatus show the no-data state.
        /// </summary>
        private bool HasSufficientTaskData;

        public bool IsSafetyIssue => Template?.IsSafetyIssue ?? false;
        public bool IsSafetyObservation => Template?.IsSafetyObservation ?? false;
        /// <summary>
        /// True only for a safety issue whose task carries a LinkToTaskID.
        /// </summary>
        public bool IsCreatedFromSafetyObservation => IsSafetyIssue && NewTask?.LinkToTaskID != null;
        /// <summary>
        /// Passes straight through to NewTask. The getter tolerates a null NewTask, but the setter
        /// needs one.
        /// </summary>
        public bool ArchiveAssociatedSafetyObservation
        {
            get => NewTask?.ArchiveAssociatedObservations ?? false;
            set
            {
                NewTask.ArchiveAssociatedObservations = value;
                OnPropertyChanged("ArchiveAssociatedSafetyObservation");
            }
        }

        /// <summary>
        /// Reset in every Init call. Send reports the whole seconds elapsed since this moment as
        /// the registration duration.
        /// </summary>
        DateTime composeStarted = DateTime.Now;
        string _SendLabel = L.T("Send");

        #region Properties
        public bool AttachedToChecklist => NewTask.ChecklistTemplateID > 0;
        /// <summary>
        /// A null PlanRegistrationID counts as 0, so this is false.
        /// </summary>
        public bool AttachedToControlPlanRegistration => (NewTask.PlanRegistrationID ?? 0) > 0;
        /// <summary>
        /// This is the case in which ValidateAndSend asks the user to choose Assign, ApproveClose
        /// or ApproveFollowup before it validates.
        /// </summary>
        public bool CreatingInspectionNote => NewTask.Action == TaskActionEnum.Create && (Template?.AllowCreateClose ?? false);
        /// <summary>
        /// The user has creator rights in three cases: the task was created for the role the user
        /// currently acts in, the root role returned for that role has a user on it, or the project
        /// is a construction management project. SetVisibility uses this to decide which fields can
        /// be edited on Assign and Update.
        /// </summary>
        public bool HasCreatorRights
        {
            get
            {
                var isConstructionManagement = Caching.ProjectCache.Instance.ProjectConfiguration.Project.IsConstructionManagement;
                var roleIsRootRole = Caching.ProjectCache.Instance.TaskConfiguration.GetRootRoleForRole(NewTask.RecentUserRoleID);

                return NewTask.CreatedForRoleID == NewTask.RecentUserRoleID || 
                       (roleIsRootRole != null && roleIsRootRole.UserOnRole) || 
                       isConstructionManagement;
            }
        }
        /// <summary>
        /// UpdateStatus raises the change notification for this property, because neither of its
        /// inputs notifies on its own.
        /// </summary>
        public bool SendButtonEnabled => Template != null && HasSufficientTaskData;
        public bool IsDraft => NewTask.SaveAsDraft;
        public string Prefix => Template?.Prefix;
        public string TemplateName => Template?.Name;
        public bool HasInspectionPlan => Template?.HasInspectionPlan ?? false;
        public bool IsInspectionPlanSet => NewTask.InspectionPlanItemID > 0;
        public bool HasDeadline => Template?.HasDeadline ?? false;
        /// <summary>
        /// A TypeID of 0, or a type with no resolvable template, counts as having no type.
        /// UpdateStatus then shows the "No type selected" text.
        /// </summary>
        public bool HasType => (Template?.TypeID ?? 0) > 0;
        public PostTask NewTask { get; set; }
        /// <summary>
        /// A TaskID of 0 means the task has never been sent, and the action remapping in Init
        /// depends on it.
        /// </summary>
        public bool IsNew => NewTask.TaskID == 0;
        public bool IsRfi => Template?.IsRfi ?? false;
        private bool _IsChanged;
        /// <summary>
        /// Works as a latch. The setter writes only while the flag is false, so once it is true it
        /// stays true, and assigning false through the setter has no effect. Code that must undo a
        /// change caused by its own setup writes _IsChanged directly, as SetDefaultDescription,
        /// SetResponsibleAndInspectionPlan and GetData(draft) do.
        /// </summary>
        public bool IsChanged
        {
            get => _IsChanged;
            set
            {
                if(!IsChanged)
                {
                    _IsChanged = value;
                }
            }
        }

        /// <summary>
        /// Resolved lazily. The whole form setup reruns on the first read after NewTask.TypeID
        /// changes, not at the moment TypeID is assigned.
        /// </summary>
        public APP_TaskTemplate Template
        {
            get
            {
                // Lookup runs only when a type is set and the cached template is either missing or
                // belongs to another type.
                if(NewTask.TypeID > 0 && (_Template == null || _Template.TypeID != NewTask.TypeID))
                {
                    // Create looks the type up among the templates the user may create, so a type
                    // outside that list resolves to null. Every other action fetches the template
                    // directly by its ID.
                    if(NewTask.Action == TaskActionEnum.Create)
                    {
                        _Template = ProjectCache.Instance.TaskConfiguration.GetTaskTemplatesAllowed(false).FirstOrDefault(x => x.TypeID == NewTask.TypeID);
                    }
                    else
                    {
                        _Template = ProjectCache.Instance.TaskConfiguration.GetTemplate((int)NewTask.TypeID);
                    }

                    // TypeID is written from the resolved template before the setup calls below
                    // run, and those calls read Template themselves. This write stops them from
                    // re-entering this block. A type that did not resolve becomes 0, which leaves
                    // Template null until a new TypeID is set.
                    NewTask.TypeID = _Template?.TypeID ?? 0;
                    // Order matters here. SetVisibility has to run before
                    // SetResponsibleAndInspectionPlan, because that method returns early unless
                    // ShowResponsible is set and only sets a plan when ShowInspectionPlan is set.
                    SetPageTitle();
                    SetSendLabel();
                    SetVisibility();
                    SetDefaultDescription();
                    SetResponsibleAndInspectionPlan();
                    UpdateStatus();
                    IsChanged = false;
                    OnPropertyChanged("TypeName");
                    OnPropertyChanged("LocationRequired");
                }

                return _Template;
            }
        }

        private ObservableCollection<DocumentFile> _Photos;
        /// <summary>
        /// While no photo collection has been assigned, each read returns a new empty collection
        /// that is not stored in the field.
        /// </summary>
        public ObservableCollection<DocumentFile> Photos
        {
            get => _Photos ?? new ObservableCollection<DocumentFile>();
            set
            {
                // Marks a change in two cases: a collection already existed and the count differs
                // (for example 3 photos replaced by 2), or any PhotoFile in the new collection
                // reports IsChanged. The very first assignment counts only through the second
                // case.
                if((_Photos != null && _Photos.Count != value?.Count) || (value?.OfType<PhotoFile>().Any(p => p.IsChanged)??false))
                {
                    IsChanged = true;
                }

                _Photos = value;
                OnPropertyChanged("Photos");
                // This is the only caller that asks the recovery save to include the photos.
                SaveRecoveryData(true);
            }
        }
        private APP_Subordinate _Responsible;
        public APP_Subordinate Responsible
        {
            get => _Responsible;
            set
            {
                // Because of the IsChanged latch, this line can only raise the flag, never clear
                // it.
                IsChanged = !ReferenceEquals(_Responsible, value);
                _Responsible = value;
                // Clearing the responsible resets both the role ID and the work description ID on
                // the task to 0.
                NewTask.ResponsibleRoleID = _Responsible?.Role?.RoleID ?? 0;
                NewTask.WorkDescriptionID = _Responsible?.WorkDescriptionID ?? 0;
                OnPropertyChanged("ResponsibleNameFormatted");
                SaveRecoveryData();
            }
        }

        public string Description
        {
            get => NewTask?.Description ?? "";
            set
            {
                // The flag is raised only when the text actually differs from what the task
                // already holds.
                IsChanged = !CalbedexUtil.IsEqual(value, NewTask.Description);
                NewTask.Description = value;
                OnPropertyChanged("Description");
                SaveRecoveryData();
            }
        }

        public string Title
        {
            get => NewTask?.Title; 
            set
            {
                // Reflects only the most recent assignment, so setting the same text again turns
                // it back to false. SetListPropertyValue checks it before filling the title from a
                // safety category.
                UserChangedTitle = !CalbedexUtil.IsEqual(value, NewTask.Title);
                IsChanged = UserChangedTitle;
                NewTask.Title = value;
                OnPropertyChanged("Title");
                SaveRecoveryData();
            }
        }

        public DateTime? Deadline
        {
            get => NewTask.Deadline;
            set
            {
                // ValidateForm enforces the minimum-date check for existing tasks only when this
                // is true. Send stores the deadline as the next default only when this is true.
                UserChangedDeadline = NewTask.Deadline != value;
                IsChanged = UserChangedDeadline;
                NewTask.Deadline = value;
                OnPropertyChanged("Deadline");
                SaveRecoveryData();
            }
        }

        /// <summary>
        /// Set by the Deadline and Title setters and read by validation, Send and
        /// SetListPropertyValue.
        /// </summary>
        public bool UserChangedDeadline;
        public bool UserChangedTitle;
        private BimSelection _Location;
        public BimSelection Location
        {
            get => _Location;
            set
            {
                _Location = value;
                // Placement text that is already on the task takes priority, so choosing a new
                // location never overwrites placement the user typed. The selection's
                // PlacementText is used only when the task has none.
                NewTask.Placement = !string.IsNullOrEmpty(NewTask.Placement) ? NewTask.Placement : value?.PlacementText;
                // The task ends up with exactly one PostLocation, or null when the selection is
                // cleared.
                NewTask.Locations = ((BimSelection)Location != null) ? new List<PostLocation>() { value.ToPostLocation() } : null;
                // ValidateForm rechecks the 3D location image whenever this flag is set.
                NewTask.LocationChanged = true;
                ScreenCaptureLocation = Location?.Clone();
                OnPropertyChanged("LocationTextFormatted");
                SaveRecoveryData();
            }
        }

        public string Placement
        {
            get => NewTask.Placement;
            set
            {
                // Writes happen only when the text differs, so assigning the current placement
                // leaves LocationChanged untouched.
                if (value != NewTask.Placement)
                {
                    NewTask.Placement = value;
                    NewTask.LocationChanged = true;
                    OnPropertyChanged("Placement");
                }
            }
        }

        /// <summary>
        /// All of these Show flags are recomputed together by SetVisibility. A value set directly
        /// lasts only until the next SetVisibility call.
        /// </summary>
        private bool _ShowTitle;
        public bool ShowTitle
        {
            get => _ShowTitle;
            set
            {
                _ShowTitle = value;
                OnPropertyChanged("ShowTitle");
            }
        }
        private bool _ShowResponsible;
        public bool ShowResponsible
        {
            get => _ShowResponsible;
            set
            {
                _ShowResponsible = value;
                OnPropertyChanged("ShowResponsible");
            }
        }

        private bool _ShowPhotos;
        public bool ShowPhotos
        {
            get => _ShowPhotos;
            set
            {
                _ShowPhotos = value;
                OnPropertyChanged("ShowPhotos");
            }
        }
        private bool _ShowDeadline;
        public bool ShowDeadline
        {
            get => _ShowDeadline;
            set
            {
                _ShowDeadline = value;
                OnPropertyChanged("ShowDeadline");
            }
        }
        private bool _ShowInspectionPlan;
        public bool ShowInspectionPlan
        {
            get => _ShowInspectionPlan;
            set
            {
                _ShowInspectionPlan = value;
                OnPropertyChanged("ShowInspectionPlan");
            }
        }

        private bool _ShowInspectionPlanDetailsButton;
        public bool ShowInspectionPlanDetailsButton
        {
            get => _ShowInspectionPlanDetailsButton;
            set
            {
                _ShowInspectionPlanDetailsButton = value;
                OnPropertyChanged("ShowInspectionPlanDetailsButton");
            }
        }
        private bool _ShowLocation;
        public bool ShowLocation
        {
            get => _ShowLocation;
            set
            {
                _ShowLocation = value;
                OnPropertyChanged("ShowLocation");
            }
        }

        private bool _ShowPlacement;
        public bool ShowPlacement
        {
            get => _ShowPlacement;
            set
            {
                _ShowPlacement = value;
                OnPropertyChanged("ShowPlacement");
            }
        }

        private bool _ShowProperties;
        public bool ShowProperties
        {
            get => _ShowProperties;
            set
            {
                _ShowProperties = value;
                OnPropertyChanged("ShowProperties");
            }
        }

        /// <summary>
        /// The outbox action this screen is editing. It is non-null only when the screen is opened
        /// for an action already in the outbox.
        /// </summary>
        public TaskAction AssociatedAction { get; }
        public bool IsInOutbox => AssociatedAction != null;

        /// <summary>
        /// When no location has been chosen, falls back to a selection built from the project
        /// settings instead of returning null.
        /// </summary>
        public BimSelection LocationClone => Location?.Clone() ?? BimSelection.From(ProjectCache.Instance.Settings);

        /// <summary>
        /// Holds the error message of a failed outbox action. SetLastRevisionID clears it once the
        /// current report has been viewed.
        /// </summary>
        private string _CommitMessage;
        public string CommitMessage
        {
            get => _CommitMessage;
            set
            {
                _CommitMessage = value;
                OnPropertyChanged("CommitMessage");
            }
        }
        public bool ShowCommitMessage => !string.IsNullOrEmpty(CommitMessage);

        /// <summary>
        /// Starts from today, plus the template's minimum number of days when that option is
        /// enabled. For example, with DeadlineMinDays = 3 the earliest allowed deadline is today
        /// plus three days, at midnight.
        /// </summary>
        public DateTime DeadlineMinimumDate
        {
            get
            {
                if (!(Template?.DeadlineMinDaysEnabled ?? false))
                    return DateTime.Today;
                return DateTime.Today.AddDays(Template.DeadlineMinDays);
            }
        }

        public bool LocationRequired => Template?.IsLocationRequired ?? false;
        public string SendLabel { get => _SendLabel; set { _SendLabel = value; OnPropertyChanged("SendLabel"); } }

        private string _HeaderText;
        public string HeaderText
        {
            get => _HeaderText;
            set
            {
                _HeaderText = value;
                OnPropertyChanged("HeaderText");
            }
        }
        private string _HeaderDetail;
        public string HeaderDetail
        {
            get => _HeaderDetail;
            set
            {
                _HeaderDetail = value;
                OnPropertyChanged("HeaderDetail");
            }
        }

        public string TypeName => Template?.Name;
        /// <summary>
        /// Returns an empty FormattedString rather than null when no location is set.
        /// </summary>
        public FormattedString LocationTextFormatted => Location?.ToLocationTextFormatted("\n") ?? new FormattedString();
        #endregion

        /// <summary>
        /// Set by SetLastRevisionID. When true, GetLastRevisionID reloads the revision from the
        /// caches instead of trusting the value on the task.
        /// </summary>
        private bool ReportViewed { get; set; }
        /// <summary>
        /// Comes from the task list item's type usage. SetVisibility uses it to hide title,
        /// location, placement, inspection plan and photos. It is separate from
        /// AttachedToChecklist, which checks ChecklistTemplateID.
        /// </summary>
        private bool HasAttachedChecklist { get; set; }
        /// <summary>
        /// Set by SetInspectionPlan when an inspection point is forced on the task. It hides the
        /// inspection plan picker, restricts the responsible list and changes the header.
        /// </summary>
        public bool IsInspectionPointLocked { get; set; }
        /// <summary>
        /// Copied from the locked control plan's WorkPackageID and DisciplineID. GetResponsibleList
        /// keeps only subordinates whose role matches both values.
        /// </summary>
        public int? LockedInspectionPlanWorkPackageID { get; set; }
        public int? LockedInspectionPlanWorkflowID { get; set; }
        /// <summary>
        /// Set when SetResponsibleAndInspectionPlan locks an inspection point. Because it is a
        /// plain auto property, the view should read it after construction.
        /// </summary>
        public bool ShowHeaderInspectionPlanDetailsButton { get; set; }

        /// <summary>
        /// Opens an existing task from the task list with the requested action. The report is
        /// loaded only when the form needs its property values.
        /// </summary>
        public ComposeTaskViewModel(TaskCompactItem item, TaskActionEnum action)
        {
            NewTask = TaskUtilities.CreateTask(item, action);
            // Only tasks whose list item is marked as checklist usage get the reduced field set.
            HasAttachedChecklist = item.TypeUsage == CommentTypeUsageEnum.Checklist;

            // Init must run first, because the check below reads ShowProperties, which
            // SetVisibility computes inside Init.
            Init();

            //Always get report data if properties are shown or any property is "required on close"
            if (!this.ShowProperties && !(HasRequiredOnCloseProperties() && ShowRequiredOnCloseProperties()))
            {
                // No property values are needed, so the compact task data is enough and sending
                // can be enabled immediately.
                HasSufficientTaskData = true;
                UpdateStatus();
                return;
            }

            // Until GetData finishes, sending stays disabled. GetData is async void and is not
            // awaited, so the constructor returns while the report is still loading.
            HasSufficientTaskData = false;
            GetData();
        }
        /// <summary>
        /// Starts a brand new task, optionally placed at the given BIM selection.
        /// </summary>
        public ComposeTaskViewModel(BimSelection selection)
        {
            NewTask = TaskUtilities.CreateTask();
            if(selection != null)
            {
                // The location is set before Init, so Init's restore from NewTask.Locations is
                // skipped and the selection is what counts.
                Location = selection;
            }

            Init();
        }

        /// <summary>
        /// Opens a draft. An unsent draft (TaskID 0) becomes a Create and a sent one becomes an
        /// Update, and Init may remap either for RFIs or safety observations.
        /// </summary>
        public ComposeTaskViewModel(APP_Draft draft)
        {
            NewTask = TaskUtilities.CreateTask(draft);
            NewTask.Action = draft.TaskID == 0 ? TaskActionEnum.Create : TaskActionEnum.Update;

            Init();

            // The draft contents are loaded asynchronously. Until then NewTask holds only what
            // CreateTask built from the draft row, and HasSufficientTaskData stays false.
            GetData(draft);
        }

        /// <summary>
        /// Rebuilds the screen around a PostTask that already exists in memory. This covers new
        /// tasks, outbox actions being edited, and data restored from recovery.
        /// </summary>
        public ComposeTaskViewModel(PostTask task, TaskAction associatedAction, bool usePreviouslySelectedType, 
            ObservableCollection<DocumentFile> existingPhotos, APP_ControlPlanItem inspectionPoint, bool recovered, int? predefinedSafetyCategoryId)
        {
            composeStarted = DateTime.Now;
            _SendLabel = L.T("Send");
            NewTask = task;
            // The PostTask is treated as complete, so no report is loaded here.
            HasSufficientTaskData = true;
            // For a task that has not been sent there is no list item, so it never counts as
            // attached to a checklist through type usage.
            HasAttachedChecklist = (task.TaskID > 0 ? ProjectCache.Instance.GetTaskListCache().GetItem(task.TaskID)?.TypeUsage == CommentTypeUsageEnum.Checklist : false);
            Placement = task.Placement;
            // LocationChanged is cleared so that the placement arriving with the task is not
            // treated as a user edit.
            NewTask.LocationChanged = false;
            PredefinedSafetyCategoryID = predefinedSafetyCategoryId;

            AssociatedAction = associatedAction;
            // Photos are assigned before Init. Photos on the task take priority over the
            // collection passed in.
            SetPhotos(task, existingPhotos);

            // The remembered defaults from the settings apply only to a fresh, non-draft task that
            // is not already queued in the outbox.
            if (IsNew && !task.SaveAsDraft && !IsInOutbox)
            {
                var settings = ProjectCache.Instance.Settings;
                if(usePreviouslySelectedType)
                {
                    // On a checklist, the remembered type is reused only when
                    // IsTaskTypeAllowedOnChecklist accepts it. A type of 0 always passes.
                    if(!AttachedToChecklist || IsTaskTypeAllowedOnChecklist(settings.TaskTypeID))
                    {
                        // The type is set before the deadline check below, so DeadlineMinimumDate
                        // already uses this type's template.
                        task.TypeID = settings.TaskTypeID;
                    }
                }

                if(task.ResponsibleRoleID == 0)
                {
                    task.ResponsibleRoleID = settings.ResponsibleRoleID;
                }

                // A remembered deadline is reused only when the task has none and the remembered
                // date is not before the type's minimum date. For example, with the minimum at
                // today plus 2, a remembered date of today plus 1 is dropped.
                if ((!task.Deadline.HasValue) && settings.Deadline.HasValue && (settings.Deadline?.Date ?? DateTime.Now.Date) >= DeadlineMinimumDate.Date)
                {
                    task.Deadline = settings.Deadline;
                }
            }

            // A failed outbox action shows its error as the commit message. ShowCommitMessage is
            // notified by hand because it is computed from CommitMessage.
            if(AssociatedAction?.Failed ?? false)
            {
                CommitMessage = AssociatedAction.GetErrorMessage();
                OnPropertyChanged("ShowCommitMessage");
            }

            Init();

            // Init already ran the same step with no arguments. This second call passes the
            // inspection point and recovered state so the plan can be locked.
            SetResponsibleAndInspectionPlan(inspectionPoint, task.InspectionPlanItemID, task.ResponsibleRoleID, recovered);
        }

        #region Init

        /// <summary>
        /// Shared setup for every constructor and for GetData after a reload. It can run several
        /// times on the same instance.
        /// </summary>
        private void Init()
        {
            composeStarted = DateTime.Now;

            NewTask.ProjectID = ProjectCache.Instance.ProjectID;

            SendCommand = new ClickCommand(() => ValidateAndSend());

            // The first saved PostLocation is restored only when no usable location is selected
            // yet. The Location setter then rebuilds NewTask.Locations from that selection.
            if (NewTask.Locations?.Any() ?? false)
            {
                if (Location == null || Location.LocationType == LocationType.None)
                {
                    Location = BimSelection.From((NewTask.Locations.FirstOrDefault()));
                }
            }

            // These steps run in the same order as in the Template getter. Visibility comes before
            // responsible and inspection plan, and UpdateStatus comes last.
            SetPageTitle();
            SetSendLabel();
            SetVisibility();
            SetResponsibleAndInspectionPlan();
            UpdateStatus();

            // The remap runs after SetVisibility, so the flags set in this call still use the
            // incoming action. The new action takes effect in later SetVisibility calls and when
            // the task is sent.
            if (IsNew)
            {
                if (IsRfi)
                {
                    NewTask.Action = TaskActionEnum.ForwardRfi;
                }
                else if (IsSafetyObservation)
                {
                    NewTask.Action = TaskActionEnum.CreateObservation;
                }
                else
                {
                    NewTask.Action = TaskActionEnum.New;
                }
            }

            // Existing RFIs use the RFI variants of Update and ApproveClose.
            if(NewTask.Action == TaskActionEnum.Update && IsRfi)
            {
                NewTask.Action = TaskActionEnum.UpdateRfi;
            }

            if (NewTask.Action == TaskActionEnum.ApproveClose && IsRfi)
            {
                NewTask.Action = TaskActionEnum.ApproveCloseRfi;
            }
        }

        /// <summary>
        /// Falls back to the "Select type" text when no template is resolved.
        /// </summary>
        private void SetPageTitle()
        {
            PageTitle = Template?.Name ?? L.T("Select type");
        }

        /// <summary>
        /// Header priority is: attached checklist first, then a locked inspection point, then the
        /// action name for existing tasks. A new task that matches neither gets an empty header.
        /// HeaderDetail is only written in the first two branches.
        /// </summary>
        private void SetSendLabel()
        {
            SendLabel = L.T("Send");
            HeaderText = "";

            if(NewTask != null)
            {
                // Shows the checklist's name and the name of the checklist item whose key matches
                // the task's ChecklistDataClassItemID.
                if (AttachedToChecklist)
                {
                    var template = Caching.ProjectCache.Instance.ChecklistConfiguration.GetTemplateByTemplateID(NewTask.ChecklistTemplateID);
                    HeaderText = L.T("Attached to checklist") + ": " + template?.Name;
                    HeaderDetail = template?.Items?.FirstOrDefault(t => t.Key == NewTask.ChecklistDataClassItemID)?.Name;
                    return;
                }
                else if (IsInspectionPointLocked)
                {
                    // Uses the texts SetInspectionPlan builds, so it must run after they are
                    // filled in. SetInspectionPlan calls this method again for exactly that
                    // reason.
                    HeaderText = InspectionPlanHeaderText;
                    HeaderDetail = InspectionPlanDetailsText;
                    return;
                }

                else if (!IsNew)
                {
                    // Existing tasks show their action in the header. A new task keeps the empty
                    // header.
                    HeaderText = TaskUtilities.TaskActionEnumToString(NewTask.Action);
                }
            }
        }

        /// <summary>
        /// Fills in the template's default description only for an untouched, new, non-draft task
        /// with an empty description. Because it is called from the Template getter, the default
        /// appears when a type is first resolved.
        /// </summary>
        private void SetDefaultDescription()
        {
            if (!IsChanged && Template != null && IsNew && !NewTask.SaveAsDraft && string.IsNullOrEmpty(NewTask.Description))
            {
                // The Description setter would latch IsChanged, so the previous flag is saved here
                // and restored afterwards. This keeps the default text from counting as a user
                // edit.
                var changedValue = this._IsChanged;
                Description = Template.DefaultDescription;
                this._IsChanged = changedValue;
            }
        }

        #endregion
        #region Responsible and inspection plan

        /// <summary>
        /// Chooses which roles the task may be sent to, in this priority: RFIs, then safety issues,
        /// then assigning a control plan registration, and otherwise the general subordinate list,
        /// filtered when an inspection point is locked.
        /// </summary>
        public List<APP_Subordinate> GetResponsibleList()
        {
            if (IsRfi)
            {
                // An RFI information request goes up to the superiors. Every other RFI action goes
                // down to the subordinates.
                if (NewTask.Action == TaskActionEnum.RequestInfoRfi)
                    return TaskUtilities.GetRfiSuperiors(NewTask.RecentUserRoleID);
                return TaskUtilities.GetRfiSubordinates(IsNew, NewTask.TypeID, NewTask.RecentUserRoleID);
            }

            else if (IsSafetyIssue)
            {
                return TaskUtilities.GetSafetyIssueSubordinates(NewTask.TypeID, IsNew, NewTask.RecentUserRoleID);
            }

            else if(AttachedToControlPlanRegistration && NewTask.Action == TaskActionEnum.Assign)
            {
                // Assigning a task from a control plan registration offers the subordinates whose
                // parent role is the current role.
                return ProjectCache.Instance.TaskConfiguration.GetSubordinatesWithParentRoleID(NewTask.RecentUserRoleID);
            }

            var subordinates = TaskUtilities.GetTaskSubordinates(NewTask.TypeID, IsNew, NewTask.RecentUserRoleID);
            // A locked inspection point keeps only subordinates whose work package and discipline
            // match the locked control plan. SetInspectionPlan stores those IDs before this list
            // is built.
            if(IsInspectionPointLocked)
            {
                return subordinates.Where(x => x.Role.WorkPackageID == LockedInspectionPlanWorkPackageID
                    && x.Role.DisciplineID == LockedInspectionPlanWorkflowID).ToList();
            }
            return subordinates;
        }

        /// <summary>
        /// Sets the inspection plan first and then the responsible, because the responsible list
        /// depends on any lock the plan step sets. None of the automatic choices made here count as
        /// user changes.
        /// </summary>
        private void SetResponsibleAndInspectionPlan(APP_ControlPlanItem inspectionPoint = null, 
            int inspectionPlanItemID = 0, int responsibleRoleID = 0, bool recovered = false)
        {
            // When the responsible picker is hidden nothing in this method runs, including the
            // plan step, so NewTask.InspectionPlanItemID stays as it was.
            if (!ShowResponsible) return;

            // The plan is locked when an inspection point is passed in, or when recovered data has
            // a plan item but no responsible. For example, recovered plan item 42 with responsible
            // role 0 is locked to item 42.
            if (inspectionPoint != null || (recovered && inspectionPlanItemID != 0 && responsibleRoleID == 0))
            {
                SetInspectionPlan(inspectionPoint?.ID ?? inspectionPlanItemID, true);
                ShowHeaderInspectionPlanDetailsButton = true;
            }
            else
            {
                SetInspectionPlan(NewTask.InspectionPlanItemID);
            }

            // Saved so the latch can be restored after the Responsible assignments below.
            var changedValue = this._IsChanged;

            var responsibleList = GetResponsibleList();

            if (Responsible != null && Template != null)
            {
                // A chosen responsible is kept only while the list still holds an entry with the
                // task's role and work description. A type change that narrows the list therefore
                // clears it.
                if (!responsibleList.Any(s => s.Role?.RoleID == NewTask.ResponsibleRoleID && s.WorkDescriptionID == Common.Utilities.Utilities.ZeroToNull(NewTask.WorkDescriptionID)))
                {
                    Responsible = null;
                }
            }
            else if (Responsible == null)
            {
                if (NewTask.ResponsibleRoleID > 0)
                {
                    // With a work description set, the match is on the work description alone.
                    // Otherwise it is on the role ID.
                    Responsible = responsibleList?.FirstOrDefault(x => NewTask.WorkDescriptionID > 0 ? x.WorkDescriptionID == NewTask.WorkDescriptionID : x.Role.RoleID == NewTask.ResponsibleRoleID);
                }
                else if ((NewTask.RecentUserRoleID > 0 && NewTask.Action == TaskActionEnum.Assign) && NewTask.TaskID != 0)
                {
                    // When assigning an existing task, the default is the subordinate acting for
                    // ModifiedForRoleID whose parent is the current user's role. It is narrowed by
                    // work description when one is set.
                    var taskResponsibles = responsibleList.Where(s => s.Role.RoleID == NewTask.ModifiedForRoleID).Where(s => NewTask.RecentUserRoleID == s.Role.ParentID);
                    if (NewTask.WorkDescriptionID > 0)
                        taskResponsibles = taskResponsibles.Where(s => s.WorkDescriptionID == NewTask.WorkDescriptionID);
                    Responsible = taskResponsibles.FirstOrDefault();
                }

                // When exactly one candidate exists, it is picked automatically.
                if(Responsible == null && responsibleList?.Count == 1)
                {
                    Responsible = responsibleList.FirstOrDefault();
                }
            }

            // Safety observations never carry a responsible. ValidateForm exempts them and
            // ResponsibleNameFormatted shows the safety managers instead.
            if(IsSafetyObservation)
            {
                Responsible = null;
            }

            // Written directly, bypassing the latch, so the automatic choices above do not mark
            // the form as changed.
            this._IsChanged = changedValue;
        }

        /// <summary>
        /// Applies or clears an inspection plan item and derives the header and name texts from the
        /// control plan configuration. Locking also fixes the responsible filter and the header.
        /// </summary>
        internal void SetInspectionPlan(int inspectionPlanItemID, bool lockInspectionPlan = false)
        {
            // A hidden picker or item 0 clears the item, its texts and the details button.
            // IsInspectionPointLocked keeps its previous value in this case.
            if(!ShowInspectionPlan || inspectionPlanItemID == 0)
            {
                NewTask.InspectionPlanItemID = 0;
                InspectionPlanName = null;
                InspectionPlanDescription = null;
                ShowInspectionPlanDetailsButton = false; 
                return;
            }

            IsInspectionPointLocked = lockInspectionPlan;
            // Choosing a different item raises the latch. Choosing the same item leaves it alone.
            IsChanged = (NewTask.InspectionPlanItemID != inspectionPlanItemID);
            NewTask.InspectionPlanItemID = inspectionPlanItemID;

            // The lookup returns the plan, the plan type, the group and the item, in that order.
            var info = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(NewTask.InspectionPlanItemID);
            APP_ControlPlan controlPlan = info.Item1;
            APP_ControlPlanType controlPlanType = info.Item2;
            APP_ControlPlanGroup controlPlanGroup = info.Item3;
            APP_ControlPlanItem controlPlanItem = info.Item4;

            // When locked, the details button in the plan row is left as it is, and the header
            // button set by SetResponsibleAndInspectionPlan is used instead.
            if(!lockInspectionPlan)
            {
                ShowInspectionPlanDetailsButton = controlPlanItem != null;
            }
            
            // Builds two lines: the plan name, then the type and group joined by " · ".
            if(controlPlan != null && controlPlanType != null && controlPlanGroup != null)
            {
                InspectionPlanHeaderText = controlPlan.Name + "\n" + CalbedexUtil.Join(" · ", controlPlanType.Name, controlPlanGroup.Name);
            }

            if(controlPlanItem != null)
            {
                InspectionPlanDetailsText = controlPlanItem.Subject;
            }

            // The name shown in the picker is "plan ► item subject".
            if(controlPlan != null && controlPlanItem != null)
            {
                InspectionPlanName = controlPlan.Name + " ► " + controlPlanItem.Subject;
            }

            // Stores the plan's work package and discipline for GetResponsibleList, then refreshes
            // the header so it shows the texts built above.
            if(IsInspectionPointLocked)
            {
                LockedInspectionPlanWorkPackageID = controlPlan.WorkPackageID;
                LockedInspectionPlanWorkflowID = controlPlan.DisciplineID;
                SetSendLabel();
            }

            // Visibility is recomputed because a lock hides the inspection plan picker.
            SetVisibility();
        }

        private string _InspectionPlanName;
        public string InspectionPlanName
        {
            get => _InspectionPlanName;
            set
            {
                _InspectionPlanName = value;
                OnPropertyChanged("InspectionPlanName");
            }
        }
        public string InspectionPlanDetailsLabel => L.T("Inspection plan details");

        private string _InspectionPlanDescription;
        public string InspectionPlanDescription
        {
            get => _InspectionPlanDescription;
            set
            {
                _InspectionPlanDescription = value;
                OnPropertyChanged("InspectionPlanDescription");
            }
        }

        private string _InspectionPlanHeaderText;
        public string InspectionPlanHeaderText
        {
            get => _InspectionPlanHeaderText;
            set
            {
                _InspectionPlanHeaderText = value;
                OnPropertyChanged("InspectionPlanHeaderText");
            }
        }

        private string _InspectionPlanDetailsText;
        public string InspectionPlanDetailsText
        {
            get => _InspectionPlanDetailsText;
            set
            {
                _InspectionPlanDetailsText = value;
                OnPropertyChanged("InspectionPlanDetailsText");
            }
        }

        /// <summary>
        /// Safety observations show the safety managers text instead of a person, matching the
        /// forced null responsible.
        /// </summary>
        public FormattedString ResponsibleNameFormatted => IsSafetyObservation ? L.T("Safety managers") : ResponsibleItem.GetSubordinateFormattedString(Responsible);

        #endregion
        #region Visibility and validation

        /// <summary>
        /// Derives each Show flag from the action, the creator rights and the template. For
        /// example, Assign without creator rights shows only the responsible and photos, plus the
        /// properties for RFIs.
        /// </summary>
        private void SetVisibility()
        {
            var action = NewTask.Action;
            // A root role doing UpdateRfi is treated like Update, and a root role doing ForwardRfi
            // is treated like Assign.
            var isUpdateWithRootRole = action == TaskActionEnum.UpdateRfi && TaskUtilities.IsRootRole(NewTask.RecentUserRoleID);
            var isForwardWithRootRole = action == TaskActionEnum.ForwardRfi && TaskUtilities.IsRootRole(NewTask.RecentUserRoleID);

            var isAssignWithCreatorRights = ((action == TaskActionEnum.Assign) || isForwardWithRootRole) && HasCreatorRights;
            var isUpdateWithCreatorRights = ((action == TaskActionEnum.Update) || isUpdateWithRootRole) && HasCreatorRights;
            var isAssignWithoutCreatorRights = (action == TaskActionEnum.Assign) && !HasCreatorRights;
            var isNew = IsNew;

            // The same editable condition recurs in several lines below: Assign or Update with
            // creator rights, creating an inspection note, or a new task.
            ShowTitle = ((isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote) || isNew);
            // The responsible is also shown on Assign without creator rights and on the two RFI
            // routing actions.
            ShowResponsible = isAssignWithCreatorRights || isAssignWithoutCreatorRights || isNew || CreatingInspectionNote || action == TaskActionEnum.RequestInfoRfi || action == TaskActionEnum.ForwardRfi;
            ShowDeadline = HasDeadline && ((isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote) || isNew);
            // The plan picker is additionally hidden when a point is locked, for control plan
            // registrations, and on Update and UpdateRfi.
            ShowInspectionPlan = HasInspectionPlan && !IsInspectionPointLocked && (isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote || isNew) && !AttachedToControlPlanRegistration && action != TaskActionEnum.Update && action != TaskActionEnum.UpdateRfi;
            ShowLocation = (isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote || isNew) && !AttachedToControlPlanRegistration;
            ShowPlacement = (isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote || isNew) && ProjectCache.Instance.ProjectConfiguration.Project?.EnableLocationPlacement == true;
            ShowProperties = (isAssignWithCreatorRights || isUpdateWithCreatorRights || CreatingInspectionNote || isNew || IsRfi);
            ShowPhotos = true;

            // A checklist-attached task hides title, location, placement, inspection plan and
            // photos, whatever the action.
            ShowTitle = ShowTitle && !HasAttachedChecklist;
            ShowLocation = ShowLocation && !HasAttachedChecklist;
            ShowPlacement = ShowPlacement && !HasAttachedChecklist;
            ShowInspectionPlan = ShowInspectionPlan && !HasAttachedChecklist;
            ShowPhotos = ShowPhotos && !HasAttachedChecklist;
        }

        /// <summary>
        /// Sets the no-data texts and re-notifies SendButtonEnabled. Call it after any change to
        /// the type or to HasSufficientTaskData.
        /// </summary>
        private void UpdateStatus()
        {
            NoDataText = null;
            NoDataDetail = null;
            // A missing type takes priority over missing data when choosing the text.
            NoData = !HasType || !HasSufficientTaskData;

            if (!HasType)
            {
                NoDataText = L.T("No type selected");
            }
            else if (!HasSufficientTaskData)
            {
                // When data is missing, the text depends on connectivity: "No connection" with an
                // offline hint when offline, and a general error otherwise.
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    NoDataText = L.T("No connection");
                    NoDataDetail = L.T("Use Prepare for offline or make sure that you have an internet connection.");
                }
                else
                {
                    NoDataText = L.T("An error occurred");
                }
            }
            OnPropertyChanged("SendButtonEnabled");
            SetStatusChanged();
        }

        /// <summary>
        /// Decides whether a task type may be attached to the task's checklist.
        /// </summary>
        private bool IsTaskTypeAllowedOnChecklist(int TaskTemplateTypeID)
        {
            // A type of 0 is always accepted.
            if (TaskTemplateTypeID == 0) return true;

            var template = Caching.ProjectCache.Instance.ChecklistConfiguration.GetTemplateByTemplateID(NewTask.ChecklistTemplateID);

            // The allowed templates come from the checklist template's workflow.
            var allowedTaskTemplates = ProjectCache.Instance.TaskConfiguration.GetAllowedTemplatesForAttachedChecklist(template.WorkflowID);

            //if trying to attach a defect to a standard checklist
            if(!template.IsSafetyChecklist && ProjectCache.Instance.TaskConfiguration.GetTemplate(TaskTemplateTypeID).IsSafetyIssue)
            {
                return false;
            }

            //if trying to attach a safety observation to any checklist
            if(ProjectCache.Instance.TaskConfiguration.GetTemplate(TaskTemplateTypeID).IsSafetyObservation)
            {
                return false;
            }

            // Apart from the two exclusions above, the type must appear among the templates
            // allowed for that workflow.
            return allowedTaskTemplates.Any(t => t.TypeID == TaskTemplateTypeID);
        }
        #endregion

        #region ClickCommands

        /// <summary>
        /// Validates the form and then sends the task
        /// </summary>
        /// <returns></returns>
        public async Task ValidateAndSend()
        {
            // The draft flag is cleared first so that ValidateForm applies its full checks.
            NewTask.SaveAsDraft = false;
            var oldAction = NewTask.Action;
            // When creating with create/close allowed, the user picks the actual action.
            // ApproveFollowup is offered only when the project enables it.
            if (NewTask.Action == TaskActionEnum.Create && Template.AllowCreateClose)
            {
                var actions = new List<TaskActionEnum>() { TaskActionEnum.Assign, TaskActionEnum.ApproveClose };
                if (ProjectCache.Instance.ProjectConfiguration.HasApproveFollowUp)
                {
                    actions.Add(TaskActionEnum.ApproveFollowup);
                }

                ActionSheetItem result = await ActionSheet.Show(TaskUtilities.GetTaskActionLabelsForActions(actions)
                    .Select(t => new ActionSheetItem(t.Label, null, false, default(Color), false, t.Action)).ToList());
                // A dismissed sheet returns without validating or sending, and the action is left
                // as it was.
                if (result == null) return;
                TaskActionEnum action = (TaskActionEnum)result.Data;
                NewTask.Action = action;
            }
            if (!await ValidateForm())
            {
                // The original action is restored so that the next attempt shows the action sheet
                // again.
                NewTask.Action = oldAction;
                return;
            }
            // Types without a deadline never send one, even if one was remembered or entered.
            if (!Template.HasDeadline)
            {
                NewTask.Deadline = null;
            }
            NewTask.SaveAsDraft = false;
            Send();
        }

        /// <summary>
        /// Turns the edited task into a queued outbox action and records the user's choices as
        /// defaults for the next compose.
        /// </summary>
        private void Send()
        {
            // The duration is the seconds since composeStarted, rounded by Convert.ToInt32. For
            // example, 12.6 seconds is sent as 13.
            Analytics.TrackEvent("Registration", "Send", "Task", Convert.ToInt32((DateTime.Now - composeStarted).TotalSeconds));

            // The placement text is always written into the location. Without a selected location,
            // an empty PostLocation carries only that text.
            var newLocation = Location == null ?
                new PostLocation() : Location.ToPostLocation();
            newLocation.LocationText = Placement;

            // Photos are converted to post photos at send time. The whole location list is
            // replaced with the single location built above.
            NewTask.Photos = Photos?.Select(x => x.ToPostPhoto(true))?.ToList();
            NewTask.LastRevisionID = GetLastRevisionID();
            NewTask.Locations = new List<PostLocation>() { newLocation };
            var taskItem = ProjectCache.Instance.GetTaskListCache().GetItem(NewTask.TaskID);
            // An existing task keeps its identification field from the task list cache. A new task
            // uses the template prefix.
            var identificationField = taskItem?.IdentificationField ?? Template.Prefix;
            TaskAction task = new TaskAction(NewTask, identificationField);
            // When location is hidden for an existing task, the action takes the cached task
            // location instead of the one built above.
            if(!ShowLocation && taskItem != null && !IsNew)
            {
                task.SetLocation(taskItem.Location);
            }
            // Any queued action with the same ObjectGuid is removed first, so sending again
            // replaces it rather than queuing a duplicate.
            Outbox<TaskAction>.Instance.DeleteAction(task.ObjectGuid);
            Outbox<TaskAction>.Instance.AddAction(task);
            Outbox<TaskAction>.Instance.Fire(false);

            TaskSent?.Invoke(this, EventArgs.Empty);

            // Checklist-attached tasks leave the registration mode unchanged.
            if (!AttachedToChecklist)
            {
                ProjectCache.Instance.Settings.RegistrationMode = RegistrationMode.Task;
            }
            if (UserChangedDeadline && Template.HasDeadline)
            {
                ProjectCache.Instance.Settings.Deadline = NewTask.Deadline;
            }
            // Type and responsible are remembered only for new, unlocked tasks. The PostTask
            // constructor reads them back as defaults.
            if (IsNew && !IsInspectionPointLocked)
            {
                ProjectCache.Instance.Settings.ResponsibleRoleID = NewTask.ResponsibleRoleID;
                ProjectCache.Instance.Settings.TaskTypeID = Template.TypeID;
            }
            ProjectCache.Instance.Settings.Save();

            // Recording the task as a latest task happens on a worker thread, and IsNew is
            // evaluated when that thread runs.
            Task.Run(() =>
            {
                if (IsNew)
                {
                    ProjectCache.Instance.LatestTasks.Add(NewTask);
                }
            });

            // Recovery data is cleared last, after the action is queued and the settings are
            // saved.
            TaskDataRecovery.Clear();
        }
        /// <summary>
        /// Calls Send directly, so drafts skip ValidateForm, the action sheet and the deadline
        /// clearing.
        /// </summary>
        public void SaveAsDraft()
        {
            NewTask.SaveAsDraft = true;
            Send();
        }

        /// <summary>
        /// Shows an alert and returns false for the first blocking problem, or for all missing
        /// fields at once. It returns true, or the user's answer to the no-location prompt, when
        /// the form can be sent.
        /// </summary>
        private async Task<bool> ValidateForm()
        {
            // The 3D image check runs before the draft bypass, so it applies to drafts too. It
            // only runs when the location changed or the task is new.
            if ((NewTask.LocationChanged || IsNew) && (NewTask.Locations?.FirstOrDefault()).IsMissing3DLocationImage())
            {
                await Navigation.DisplayAlert(L.T("Error in selected 3D location"),
                    L.T("Please choose the 3D location again."), L.T("OK"));
                CalbedexUtil.ReportError("Missing 3D image in ComposeTaskViewModel");
                return false;
            }

            if (NewTask.SaveAsDraft)
            {
                //saving as draft bypasses all forms validation
                return true;
            }

            // Missing fields are collected so that one alert can list them all. Title length and
            // deadline problems stop validation immediately.
            var missingFields = new List<string>();
            if (Template == null)
            {
                missingFields.Add(L.T("Type"));
            }
            else
            {
                // Titles over 100 characters are rejected only when the title field is shown.
                if (ShowTitle && NewTask.Title?.Length > 100)
                {
                    await Navigation.DisplayAlert(L.T("Title too long"), L.T("The task title must be less than 100 characters long."), L.T("OK"));
                    return false;
                }

                // Checked for new tasks or when the user changed the deadline. For example, with a
                // minimum of today plus 2, a deadline of today plus 1 gives -1 days and is
                // rejected, and the alert names today plus 1 as the date it must be after. Any
                // time on today plus 2 passes.
                if (HasDeadline && (IsNew || UserChangedDeadline))
                {
                    //We find the difference to determine if it's in the past
                    if (Deadline.HasValue && (Deadline.Value - DeadlineMinimumDate).TotalDays < 0)
                    {
                        //if it's in the past, show a warning
                        await Navigation.DisplayAlert(L.T("Invalid deadline"),
                            string.Format(L.T("The deadline for this task type has to be after {0}."), CalbedexUtil.FormatDate(DeadlineMinimumDate.AddDays(-1))),
                            L.T("OK"));
                        return false;
                    }
                }

                // A responsible role of 0 or below counts as missing, but only when the picker is
                // shown and the task is not a safety observation.
                if (ShowResponsible && (NewTask.ResponsibleRoleID <= 0) && !IsSafetyObservation)
                {
                    missingFields.Add(L.T("Responsible"));
                }
                if (ShowTitle && string.IsNullOrWhiteSpace(NewTask.Title))
                {
                    missingFields.Add(L.T("Subject"));
                }

                // A location counts as set only when the first PostLocation has a type other than
                // None.
                var locationSet = NewTask.Locations?.Count > 0 && NewTask.Locations[0].GetLocationType() != LocationType.None;
                if (ShowLocation && Template.IsLocationRequired && !locationSet)
                {
                    missingFields.Add(L.T("Location"));
                }

                if (ShowDeadline && Template.IsDeadlineRequired)
                {
                    if (NewTask.Deadline == null)
                    {
                        missingFields.Add(L.T("Deadline"));
                    }
                }

                // The template's description requirement applies only to new tasks.
                if ((IsNew && Template.IsDescriptionRequired) && string.IsNullOrWhiteSpace(NewTask.Description))
                {
                    missingFields.Add(L.T("Description"));
                }

                // Both reject actions need a description, which serves as the reason, whatever the
                // template says.
                if (NewTask.Action == TaskActionEnum.Reject || NewTask.Action == TaskActionEnum.RejectCloseRfi)
                {
                    if (string.IsNullOrWhiteSpace(NewTask.Description))
                    {
                        missingFields.Add(L.T("Reason"));
                    }
                }

                // Required-on-close properties are checked on closing actions even when the
                // properties section is hidden.
                var required = ShowRequiredOnCloseProperties();
                if (ShowProperties || required)
                {
                    foreach (var propertyDefinition in GetVisiblePropertyDefinitions() ?? new List<ViewPropertyDefinition>())
                    {
                        // A definition is checked when it is shown and required, or required on
                        // close during a close, and only if it is active and not deleted.
                        if ((((ShowProperties && propertyDefinition.IsRequired) || (propertyDefinition.IsRequiredOnClose && required))) && propertyDefinition.IsActive && !propertyDefinition.IsDeleted)
                        {
                            var value = GetPropertyValue(propertyDefinition);
                            // A value is empty when it has no stored text, no date, no date-time
                            // and no list selection. A property with no value entry at all also
                            // counts as empty.
                            if (string.IsNullOrEmpty(value?.StoredValue) &&
                                value?.DateValue == null &&
                                value?.DateTimeValue == null &&
                                value?.ListSelectionValues?.Any() != true)
                            {
                                missingFields.Add(propertyDefinition.Name);
                            }
                        }
                    }
                }
            }

            if (missingFields.Any())
            {
                // Produces a heading, a blank line, then one "• name" line per missing field.
                var missingFieldsString = L.T("The following fields are required") + "\n\n• " + string.Join("\n• ", missingFields);
                await Navigation.DisplayAlert(L.T("Missing fields"), missingFieldsString, L.T("OK"));
                return false;
            }
            // Reached only when nothing is missing. For projects that may contain buildings, it
            // asks for confirmation before sending without a location.
            if (!IsInOutbox && ShowLocation && BimUtilities.ProjectPotentiallyContainsBuildings() && Location == null)
            {
                return await Navigation.DisplayAlert(L.T("No location"), 
                    L.T("Are you sure you want to send the task without location?"),
                     L.T("Send without location"), L.T("Cancel"));
            }
            return true;
        }

        /// <summary>
        /// True for the approve/close actions, and for an Update of a task that the task list cache
        /// places in an approved, closed-RFI or approved-followup folder.
        /// </summary>
        public bool ShowRequiredOnCloseProperties()
        {
            var currentTask = ProjectCache.Instance.GetTaskListCache().GetItem(NewTask.TaskID);
            // A task missing from the list cache counts as not closing.
            var isClosing = currentTask?.Folder == FolderFilterKindEnum.Approved || currentTask?.Folder == FolderFilterKindEnum.ApprovedClosedRfi || currentTask?.Folder == FolderFilterKindEnum.ApprovedFollowup;

            return NewTask.Action == TaskActionEnum.ApproveFollowup || 
                   NewTask.Action == TaskActionEnum.ApproveClose ||
                   NewTask.Action == TaskActionEnum.ApproveCloseRfi ||
                   (NewTask.Action == TaskActionEnum.Update && isClosing);
        }

        /// <summary>
        /// Uses the flattened definitions, so a nested required-on-close property counts even when
        /// its condition is not met.
        /// </summary>
        private bool HasRequiredOnCloseProperties()
        {
            var properties = GetPropertyDefinitions();
            if (properties == null)
                return false;
            return properties.Any(p => p.IsRequiredOnClose);
        }

        #endregion

        #region Task numbers

        /// <summary>
        /// To be called if a report has been viewed online. It adjusts the LastRevisionID of this task if the last revision is larger
        /// </summary>
        public void SetLastRevisionID(int lastRevisionID)
        {
            // Never lowers the revision. For example, with 7 stored and 5 passed in, the task
            // keeps 7.
            NewTask.LastRevisionID = Math.Max(lastRevisionID, NewTask.LastRevisionID);
            ReportViewed = true;
            // Viewing the report clears the outbox error. ShowCommitMessage is notified by hand
            // because it is computed.
            CommitMessage = null;
            OnPropertyChanged("ShowCommitMessage");
        }

        /// <summary>
        /// Returns the most recent RevisionID if a report has been viewed, if not it returns what is stored in NewTask.LastRevisionID
        /// </summary>
        public int GetLastRevisionID()
        {
            if (ReportViewed)
            {
                var cache = ProjectCache.Instance.GetTaskCache();
                // Points the task cache at this task and pokes it before reading its report.
                cache.TaskID = NewTask.TaskID;
                cache.Poke(false, false);
                var report = cache.Report?.LastRevisionID ?? 0;
                var latest = ProjectCache.Instance.GetTaskListCache().GetItem(NewTask.TaskID)?.LatestRevisionID ?? 0;
                // Takes the larger of the report's revision and the list's latest revision. For
                // example, report 12 and list 15 give 15.
                return Math.Max(report, latest);
            }
            else
            {
                return NewTask.LastRevisionID;
            }
        }
        #endregion
        #region PropertyValues
        /// <summary>
        /// Creates the value entry if needed, so a property can be set before it ever had a value.
        /// </summary>
        public void SetPropertyValue(string newValue, ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition, true);

            // The latch is raised only when the stored text actually changes.
            if (value.StoredValue != newValue) IsChanged = true;

            value.StoredValue = newValue;
            SaveRecoveryData();
        }

        /// <summary>
        /// Stores list selections as the value and clears the stored text, so only the selections
        /// describe the value afterwards.
        /// </summary>
        public void SetListPropertyValue(string[] values, ViewPropertyDefinition propertyDefinition)
        {
            var propertyValue = GetPropertyValue(propertyDefinition, true);
            var valuesList = values?.ToList();

            if (!TaskUtilities.IsMultiSelectList(propertyDefinition))
            {
                //Single select list
                var value = valuesList?.FirstOrDefault();
                // A single-select list toggles. With ["A"] selected, choosing A or a blank clears
                // the selection, while choosing B gives ["B"].
                var valueIsSame = propertyValue.ListSelectionValues?.FirstOrDefault() == value;

                //Remove selection if empty or the same
                valuesList = !String.IsNullOrWhiteSpace(value) && !valueIsSame ? new List<string> { value } : null;
            }

            if (!propertyValue.ListSelectionValues.UnorderedEqual(valuesList)) IsChanged = true;

            propertyValue.ListSelectionValues = valuesList;
            propertyValue.StoredValue = null;

            // Safety category and subcategory values keep a display text. A category also fills an
            // empty title as long as the user has not changed the title.
            if (propertyDefinition.ValueType == PropertyTypeEnum.SafetyCategory || propertyDefinition.ValueType == PropertyTypeEnum.SafetySubcategory)
            {
                propertyValue.DisplayValue = GetPropertyDisplayValue(propertyDefinition);
                if(!UserChangedTitle && string.IsNullOrEmpty(Title) && propertyDefinition.ValueType == PropertyTypeEnum.SafetyCategory)
                {
                    Title = propertyValue.DisplayValue;
                }
            }

            SaveRecoveryData();
        }

        /// <summary>
        /// Stored as the text of the bool, which GetPropertyBooleanValue parses back.
        /// </summary>
        public void SetPropertyValue(bool boolean, ViewPropertyDefinition propertyDefinition)
        {
            SetPropertyValue(boolean.ToString(), propertyDefinition);
        }

        /// <summary>
        /// Date properties keep only a date in DateValue. Every other type goes to DateTimeValue.
        /// </summary>
        public void SetPropertyValue(DateTime? dateValue, ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition, true);

            if (propertyDefinition.ValueType == PropertyTypeEnum.Date)
            {
                if (!value.DateValue.IsEqual(dateValue)) IsChanged = true;
                value.DateValue = dateValue.ToSimpleDate();
            }
            else
            {
                if (!value.DateTimeValue.IsEqual(dateValue)) IsChanged = true;
                value.DateTimeValue = dateValue.ToSimpleDateTime();
            }

            SaveRecoveryData();
        }

        /// <summary>
        /// Flattens the type's definition tree, so nested definitions are included regardless of
        /// whether their conditions are met.
        /// </summary>
        public List<ViewPropertyDefinition> GetPropertyDefinitions()
        {
            return GetChildrenRecursively(ProjectCache.Instance.TaskConfiguration.GetPropertyDefinitions(NewTask.TypeID)).ToList();
        }

        /// <summary>
        /// Walks the tree depth first. Conditional nodes are left out, but their children are kept.
        /// For example, A with a conditional child C whose child is B gives [A, B].
        /// </summary>
        public static IEnumerable<ViewPropertyDefinition> GetChildrenRecursively(List<ViewPropertyDefinition> properties)
        {
            var allDefinitions = new List<ViewPropertyDefinition>();
            foreach (var p in properties ?? new List<ViewPropertyDefinition>())
            {
                if (p.ValueType != PropertyTypeEnum.Conditional)
                {
                    allDefinitions.Add(p);
                }
                allDefinitions.AddRange(GetChildrenRecursively(p.Children));
            }
            return allDefinitions;
        }

        /// <summary>
        /// Unlike GetPropertyDefinitions, this returns the top-level definitions plus only those
        /// nested ones whose conditions match the current selections.
        /// </summary>
        public List<ViewPropertyDefinition> GetVisiblePropertyDefinitions()
        {
            var definitions = new List<ViewPropertyDefinition>();
            List<ViewPropertyDefinition> foundDefinitions;
            if (IsRfi)
            {
                //For RFIs: we only want to get the propertydefinitions available for the subordinate we're sending to
                if (NewTask.Action == TaskActionEnum.UpdateRfi)
                {
                    // For UpdateRfi the list is empty unless the responsible role exists and has a
                    // user on it.
                    var role = ProjectCache.Instance.TaskConfiguration.GetRole(NewTask.ResponsibleRoleID);
                    if (role == null || !role.UserOnRole)
                        return definitions;
                }

                // A new RFI uses the parent role of the chosen responsible, which is null before
                // one is chosen. An existing RFI uses the current user's role.
                var forRole = IsNew ? Responsible?.Role?.ParentID : NewTask.RecentUserRoleID;
                foundDefinitions = ProjectCache.Instance.TaskConfiguration.GetPropertyDefinitions(NewTask.TypeID, forRole);
            }
            else
            {
                foundDefinitions = ProjectCache.Instance.TaskConfiguration.GetPropertyDefinitions(NewTask.TypeID);
            }
            foreach (ViewPropertyDefinition propertyDefinition in foundDefinitions)
            {
                definitions.Add(propertyDefinition);
                definitions.AddRange(GetVisibleConditionalItems(propertyDefinition));
            }
            return definitions;
        }

        /// <summary>
        /// Non-conditional children are always included along with their descendants. A conditional
        /// child and its subtree are included only when its parent's selected key matches.
        /// </summary>
        private List<ViewPropertyDefinition> GetVisibleConditionalItems(ViewPropertyDefinition propertyDefinition)
        {
            var visibleDefinitions = new List<ViewPropertyDefinition>();
            foreach (var p in propertyDefinition?.Children ?? new List<ViewPropertyDefinition>())
            {
                if (p.ValueType == PropertyTypeEnum.Conditional)
                {
                    // Reading the selection can store the parent's default value on the task,
                    // through GetPropertySingleSelectListValueItem.
                    string value = GetPropertySingleSelectListValueItem(propertyDefinition)?.Key; //key can be null if the value is for example set blank
                    // The condition matches ValueDefinition or any of the ConditionValues. For
                    // example, a selected key "2" with ValueDefinition "1" and ConditionValues
                    // ["2"] shows the branch.
                    List<string> ShowingFor = new List<string>() { p.ValueDefinition };
                    if (p.ConditionValues?.Any() == true) ShowingFor.AddRange(p.ConditionValues);
                    if (string.IsNullOrWhiteSpace(value) || !ShowingFor.Contains(value)) continue;
                }

                visibleDefinitions.Add(p);
                visibleDefinitions.AddRange(GetVisibleConditionalItems(p));
            }
            return visibleDefinitions;
        }

        public string GetPropertyTextValue(ViewPropertyDefinition propertyDefinition)
        {
            return GetPropertyValue(propertyDefinition)?.StoredValue;
        }

        /// <summary>
        /// Expects a stored "True" or "False", as written by the bool overload of SetPropertyValue.
        /// </summary>
        public bool GetPropertyBooleanValue(ViewPropertyDefinition propertyDefinition)
        {
            return bool.Parse(GetPropertyValue(propertyDefinition)?.StoredValue);
        }

        /// <summary>
        /// Multi-select values are joined with " ∙ ". Safety category, subcategory and severity
        /// read the safety item list, and every other list reads the general one. An empty
        /// single-select gives "".
        /// </summary>
        public string GetPropertyListValue(ViewPropertyDefinition propertyDefinition)
        {
            string output;
            if (TaskUtilities.IsMultiSelectList(propertyDefinition))
            {
                var value = GetPropertyMultiSelectListValueItems(propertyDefinition);
                output = CalbedexUtil.Join(" ∙ ", value?.Select(x => x.Value));
            }
            else
            {
                var valueType = propertyDefinition.ValueType;
                output = (valueType == PropertyTypeEnum.SafetyCategory || valueType == PropertyTypeEnum.SafetySubcategory || valueType == PropertyTypeEnum.Severity) ? 
                    GetPropertySingleSelectSafetyListValueItem(propertyDefinition)?.Value ?? "" : 
                    GetPropertySingleSelectListValueItem(propertyDefinition)?.Value ?? "";
            }
            return output;
        }

        /// <summary>
        /// Reads DateValue or DateTimeValue according to the definition type, mirroring the date
        /// setter.
        /// </summary>
        public DateTime? GetPropertyDateValue(ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition);
            if (propertyDefinition.ValueType == PropertyTypeEnum.Date)
            {
                return value?.DateValue.ToDateTime();
            }
            else
            {
                return value?.DateTimeValue.ToDateTime();
            }
        }

        /// <summary>
        /// When no value entry exists, reading can also store the default. Otherwise list
        /// selections take priority over the stored text.
        /// </summary>
        public EnumerationItem GetPropertySingleSelectListValueItem(ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition);
            // With no value entry and a DefaultValue that matches a list key, a value holding that
            // key is added to NewTask.Properties. Reading a list with a default therefore stores
            // the default. An entry that exists but is empty never gets the default back.
            if (value == null && !string.IsNullOrWhiteSpace(propertyDefinition.DefaultValue))
            {
                var item = propertyDefinition.EnumListItems.FirstOrDefault(x => x.Key == propertyDefinition.DefaultValue);
                if (item != null)
                {
                    var propertyValue = new PropertyValue { StoredValue = item.Key, MasterID = propertyDefinition.MasterID };
                    propertyValue.ListSelectionValues = new List<string> { item.Key };
                    NewTask.Properties.Add(propertyValue);
                    return item;
                }
            }
            else if (value?.ListSelectionValues?.Any() == true)
            {
                // When several keys are selected, the first match in EnumListItems order wins.
                return propertyDefinition.EnumListItems.FirstOrDefault(x => value.ListSelectionValues.Contains(x.Key));
            }
            else if (!String.IsNullOrWhiteSpace(value?.StoredValue))
            {
                return propertyDefinition.EnumListItems.FirstOrDefault(x => x.Key == value.StoredValue);
            }
            return null;
        }

        /// <summary>
        /// The safety variant reads only list selections. It has no default and no stored-text
        /// fallback.
        /// </summary>
        public EnumerationItemSafety GetPropertySingleSelectSafetyListValueItem(ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition);

            if (value?.ListSelectionValues?.Any() == true)
            {
                return propertyDefinition.EnumListItemsSafety.FirstOrDefault(x => value.ListSelectionValues.Contains(x.Key));
            }
            return null;
        }

        /// <summary>
        /// Returns null when nothing is selected. Otherwise it returns the matched items in the
        /// definition's order.
        /// </summary>
        public List<EnumerationItem> GetPropertyMultiSelectListValueItems(ViewPropertyDefinition propertyDefinition)
        {
            var value = GetPropertyValue(propertyDefinition);
            if (value?.ListSelectionValues?.Any() != true)
            {
                return null;
            }

            return propertyDefinition.EnumListItems.Where(x => value.ListSelectionValues.Contains(x.Key)).ToList();
        }

        /// <summary>
        /// Values are matched on MasterID and the first match wins. Setters pass true so an entry
        /// always exists, while readers get null when nothing is stored.
        /// </summary>
        public PropertyValue GetPropertyValue(ViewPropertyDefinition propertyDefinition, bool createNewIfNeeded = false)
        {
            //First try to get the value from the currently open task
            var propertyValue = NewTask.Properties.FirstOrDefault(x => x.MasterID == propertyDefinition.MasterID);

            //If no current task value, create a new one if requested
            if (propertyValue == null && createNewIfNeeded)
            {
                propertyValue = new PropertyValue { MasterID = propertyDefinition.MasterID };
                NewTask.Properties.Add(propertyValue);
            }

            return propertyValue;
        }

        public List<ListItem> GetListItems(ViewPropertyDefinition propertyDefinition)
        {
            var propertyValue = GetPropertyValue(propertyDefinition);
            var listSelectionValues = new List<string>();

            // Selections take priority. A single-select list with no selections falls back to the
            // stored text, which is how a value written by the text setter shows up as checked.
            if (propertyValue?.ListSelectionValues?.Any() == true)
            {
                listSelectionValues.AddRange(propertyValue.ListSelectionValues);
            }
            else if(!TaskUtilities.IsMultiSelectList(propertyDefinition))
            {
                if (!String.IsNullOrWhiteSpace(propertyValue?.StoredValue))
                {
                    listSelectionValues.Add(propertyValue.StoredValue);
                }
            }

            var listItems = new List<ListItem>();
            switch (propertyDefinition.ValueType)
            {
                // Subcategories are limited to items whose ParentID, written as text, equals the
                // selected category key. With no category selected, the list is empty.
                case PropertyTypeEnum.SafetySubcategory:

                    string predefinedCategory = GetPropertyValue(SafetyCategoryPropertyDefinition)?.ListSelectionValues?.FirstOrDefault();

                    if (!String.IsNullOrEmpty(predefinedCategory))
                    {
                        var items = propertyDefinition.EnumListItemsSafety.FindAll(x => x.ParentID.ToString().Equals(predefinedCategory));
                        listItems.AddRange(items.Select(x => new ListItem { MatchName = x.Key, Name = x.Value, SearchString = x.Value, Checked = listSelectionValues.Contains(x.Key) }));
                    }
                    break;
                case PropertyTypeEnum.Severity:
                case PropertyTypeEnum.SafetyCategory:
                    // Severity items get a dot image tinted by their severity level. Category
                    // items get no image.
                    bool setSeverityColor = propertyDefinition.ValueType == PropertyTypeEnum.Severity;

                    listItems.AddRange(propertyDefinition.EnumListItemsSafety.Select(x => new ListItem {
                                                MatchName = x.Key, 
                                                Name = x.Value, 
                                                SearchString = x.Value, 
                                                Checked = listSelectionValues.Contains(x.Key),
                                                Image = setSeverityColor ? "RegistrationDot.png" : null,
                                                ImageTintColor = setSeverityColor ? TaskUtilities.GetSafetySeverityColor(x.SeverityLevel) : Color.Default
                                             }));
                    break;
                default:
                    listItems.AddRange(propertyDefinition.EnumListItems.Select(x => new ListItem { MatchName = x.Key, Name = x.Value, SearchString = x.Value, Checked = listSelectionValues.Contains(x.Key) }));
                break;
            }

            return listItems;
        }

        /// <summary>
        /// Types not listed below display the raw stored text.
        /// </summary>
        public string GetPropertyDisplayValue(ViewPropertyDefinition viewPropertyDefinition)
        {
            var value = GetPropertyValue(viewPropertyDefinition);
            var valueString = value?.StoredValue;
            string output = valueString;
            switch (viewPropertyDefinition.ValueType)
            {
                case PropertyTypeEnum.Text:
                    output = valueString;
                    break;
                // Numbers are parsed and rendered again, so the display follows the parsed value
                // rather than the stored text.
                case PropertyTypeEnum.Integer:
                    output = CalbedexUtil.ParseInteger(valueString)?.ToString();
                    break;
                case PropertyTypeEnum.Float:
                    output = CalbedexUtil.ParseDouble(valueString)?.ToString();
                    break;
                case PropertyTypeEnum.Color:
                    output = ColorRGYUtilities.DataStringToIcon(valueString);
                    break;
                case PropertyTypeEnum.Date:
                    output = CalbedexUtil.FormatDate(value?.DateValue.ToDateTime());
                    break;
                case PropertyTypeEnum.DateTime:
                    output = CalbedexUtil.FormatDate(value?.DateTimeValue.ToDateTime(), true);
                    break;
                case PropertyTypeEnum.MultiSelectList:
                case PropertyTypeEnum.MultiSelectPerson:
                    var multivalue = GetPropertyMultiSelectListValueItems(viewPropertyDefinition);
                    IEnumerable<string> stringValues = multivalue?.Select(x => x.Value);
                    output = CalbedexUtil.Join(" ∙ ", stringValues);
                    break;

                case PropertyTypeEnum.Enum:
                case PropertyTypeEnum.Person:
                case PropertyTypeEnum.ProjectCompany:
                    output = GetPropertySingleSelectListValueItem(viewPropertyDefinition)?.Value;
                    break;
                case PropertyTypeEnum.Severity:
                case PropertyTypeEnum.SafetyCategory:
                case PropertyTypeEnum.SafetySubcategory:
                    output = GetPropertySingleSelectSafetyListValueItem(viewPropertyDefinition)?.Value;
                    break;
            }
            return output;
        }
        /// <summary>
        /// Static because it uses only the definition. Types other than the list kinds and Color
        /// get no options.
        /// </summary>
        public static List<SegmentedControlOption> GetSegmentedControlOptions(ViewPropertyDefinition viewPropertyDefinition)
        {
            switch (viewPropertyDefinition.ValueType)
            {
                case PropertyTypeEnum.Enum:
                case PropertyTypeEnum.Person:
                case PropertyTypeEnum.ProjectCompany:
                    return viewPropertyDefinition.EnumListItems.Select(x => new SegmentedControlOption(x.Value) { Text = x.Value, Data = x.Key }).ToList();
                case PropertyTypeEnum.Color:
                    return ColorRGYUtilities.GetColorSegmentedControlOptions();
                default:
                    return new List<SegmentedControlOption>();
            }
        }

        #endregion
        #region Setting photos and location

        /// <summary>
        /// Photos on the task take priority over the existing collection passed in. Draft file data
        /// supplies file-store details by UploadID.
        /// </summary>
        private void SetPhotos(PostTask task, ObservableCollection<DocumentFile> existingPhotos = null, APP_DraftData draftData = null)
        {
            if (task.Photos != null)
            {
                var newPhotos = task.Photos.Select(p => ToPhotoFile(p, draftData)).ToList();
                newPhotos.RemoveAll(x => x == null);
                // Null conversions are dropped and reported with both counts. For example, 5
                // photos with 1 null gives originalCount 5 and filteredCount 4.
                if(newPhotos.Count != task.Photos.Count)
                {
                    CalbedexUtil.ReportError(new NullReferenceException($"Some of the task photos were null. originalCount:{task.Photos.Count} - filteredCount:{newPhotos.Count}"));
                }
                // Goes through the Photos setter, which compares counts and saves recovery data
                // with photos.
                Photos = new ObservableCollection<DocumentFile>(newPhotos);
            }
            else if (existingPhotos != null)
            {
                Photos = new ObservableCollection<DocumentFile>(existingPhotos);
            }
        }

        /// <summary>
        /// Photos with an UploadID become file-store entries. Every other photo is kept locally
        /// from its bytes.
        /// </summary>
        private static DocumentFile ToPhotoFile(PostTaskPhoto p, APP_DraftData draftData = null)
        {
            DocumentFile output;
            if (p.UploadID != null)
            {
                // SingleOrDefault requires at most one draft entry per UploadID.
                var fileData = draftData?.FileStoreFileData?.SingleOrDefault(f => f.UploadID == p.UploadID);
                // Without a draft entry, file information is built from the photo's file name,
                // with URLs under a newly generated GUID host. A blank name gives ".png" as the
                // download path.
                if (fileData == null)
                {
                    fileData = new APP_DraftFileStoreFileInformation
                    {
                        Filename = p.FileName,
                        DownloadURL2 = "http://" + Guid.NewGuid().ToString() + ".com/" + (string.IsNullOrWhiteSpace(p.FileName) ? ".png" : p.FileName),
                        ThumbnailURL = "http://" + Guid.NewGuid().ToString() + ".com/" + p.FileName + ".png",
                        UploadID = p.UploadID.Value
                    };
                }
                // File-store photos can be deleted but not edited, and their Data carries the
                // UploadID.
                output = new DocumentFile
                {
                    Caption = fileData.Filename,
                    OriginalPath = FileStoreUtilities.GetURL(fileData.DownloadURL2),
                    ThumbnailPath = fileData.ThumbnailURL,
                    IsDeletable = true,
                    IsEditable = false,
                    Data = fileData.UploadID,
                    OverlayImage = "FileStoreGray.png"
                };
            }
            else
            {
                //fall back to the old way and store them locally or get them from the post task
                var path = Guid.NewGuid().ToString() + "." + p.Extension;
                // Only the photo's Extension decides the file type, because the rest of the path
                // is a new GUID.
                var fileType = FileUtilities.GetFileType(path);

                // 3D images and points are created through the platform photo service, and the
                // photo's metadata is copied onto them.
                if (fileType == FileType.Image3D || fileType == FileType.Point3D)
                {
                    output = DependencyService.Get<Common.DependencyServices.IPhotoUtil>().CreatePhotoFile(p.Data);
                    output.Metadata = p.Metadata?.Select(e => new KeyValuePair<string, string>(e.Key, e.Value)).ToList();
                }
                else
                {
                    var file = Path.Combine(DocumentFile.DocumentFileTempDirectoryPath, path);
                    // The temp file name is a new GUID, so each conversion writes its own copy of
                    // the bytes.
                    if (!File.Exists(file))
                    {
                        File.WriteAllBytes(file, p.Data);
                    }
                    // The caption is the original name without its extension plus the photo's
                    // Extension. For example, "site.jpeg" with Extension "jpg" becomes "site.jpg".
                    // With no name the caption is empty.
                    output = new DocumentFile
                    {
                        FileBytes = p.Data,
                        OriginalPath = file,
                        Caption = !string.IsNullOrWhiteSpace(p.FileName) ? Path.GetFileNameWithoutExtension(p.FileName ?? string.Empty) + "." + p.Extension : string.Empty
                    };
                }

                output.IsDeletable = true;
                output.IsEditable = true;
            }
            return output;
        }

        /// <summary>
        /// Deleting an attachment marks the form as changed. The caption and photo data are handled
        /// elsewhere through the Photos collection.
        /// </summary>
        public void OnDocumentAttachmentDeleted(DocumentFile document)
        {
            IsChanged = true;
        }
        #endregion
        #region Data recovery and fetching

        /// <summary>
        /// Started from the first constructor and not awaited. It reloads the full report and
        /// reruns Init over the loaded task.
        /// </summary>
        private async void GetData()
        {
            // Offline, it only refreshes the status, which shows the no-connection text because
            // HasSufficientTaskData is still false.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                IsBusy = false;
                UpdateStatus();
                return;
            }

            IsBusy = true;
            var taskCache = ProjectCache.Instance.GetTaskCache();
            try
            {
                var (revision, task, _) = await taskCache.LoadReportAsync(NewTask.TaskID, true);
                HasSufficientTaskData = true;
                // The loaded task replaces NewTask, but the action chosen for this screen is kept.
                var action = NewTask.Action;
                NewTask = task;
                NewTask.Action = action;
                NewTask.SetGuids();
                // Init reruns over the new object, so visibility, responsible, labels and
                // composeStarted are all recomputed.
                Init();
                UpdateStatus();
                Placement = task.Placement; //the PostLocation in PostTask does not have the correct locationtext from TaskRegistrationTextFragment
                // Cleared so the loaded location is not treated as edited by the 3D check in
                // ValidateForm.
                NewTask.LocationChanged = false;
                DataChanged?.Invoke(this, EventArgs.Empty);
                IsBusy = false;
            }
            catch (Exception)
            {
                // Any failure leaves sending disabled, and the status shows an error or the
                // no-connection text.
                HasSufficientTaskData = false;
                IsBusy = false;
                UpdateStatus();
            }
        }
        /// <summary>
        /// Loads the draft contents on a worker thread, then rebuilds the screen on the calling
        /// context.
        /// </summary>
        private async void GetData(APP_Draft draft)
        {
            PostTask task = null;
            APP_DraftData draftData = null;
            IsBusy = true;
            // An outdated draft is deleted first, so the task read afterwards can be null.
            await Task.Run(async () =>
            {
                try
                {
                    await ProjectCache.Instance.DraftList.DeleteDraftIfOutdated(draft.DraftID);
                    draftData = await ProjectCache.Instance.Draft.GetDraftData(draft.DraftID, false);
                    task = draftData?.Task;
                }
                catch (Exception)
                {
                    //fail-safe - maybe the draft can't be read anymore
                    HasSufficientTaskData = false;
                }
            });
            // When no task was read, NewTask stays as built from the draft row and
            // HasSufficientTaskData stays false, so the screen shows the no-data state.
            if (task != null)
            {
                HasSufficientTaskData = true;
                NewTask = task;
                SetPhotos(task, null, draftData);
                Init();
                Placement = task.Placement; //the PostLocation in PostTask does not have the correct locationtext from TaskRegistrationTextFragment
                NewTask.LocationChanged = false;
                // Written directly to clear the latch after the setters that ran during Init, so a
                // freshly opened draft counts as unchanged.
                _IsChanged = false;
                DataChanged?.Invoke(this, EventArgs.Empty);
            }
            IsBusy = false;
            UpdateStatus();
        }

        /// <summary>
        /// Saves only after a change. Photos are included only when the Photos setter asks, and
        /// Send clears the saved data.
        /// </summary>
        public void SaveRecoveryData( bool savePhotos = false)
        {
            if (IsChanged)
            {
                TaskDataRecovery.Save(NewTask, Photos, savePhotos);
            }
        }
        #endregion
    }
}
