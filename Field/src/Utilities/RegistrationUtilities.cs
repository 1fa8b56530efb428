/*
 * Helpers that decide which kinds of registration (tasks, forms/checklists, inspection and test
 * plans, 360 photos and photo albums) the user may create, and that open the matching compose
 * page. GetNewRegistrationPage(mode) first resolves the mode to a concrete (type, typeID, label)
 * from ProjectCache settings and templates, then builds a page for that type; when no type is
 * found it falls back to an empty ComposeTaskPage. ProjectCache.Instance and the Outbox<T>
 * singletons are the shared state behind the permission checks, outbox counts and page builders.
 * The file also maps modes to segmented-control options and back, picks folder icons and colours,
 * decides which drawing to show after a registration is sent, runs a drawing screenshot flow, and
 * defines the result and folder list types those screens use.
 */
using System;
using System.Collections.Generic;
using Field.Models;
using System.Linq;
using Common.DependencyServices;
using System.Threading.Tasks;
using Common.Caching.Synchronization;
using Common.Utilities;
using Xamarin.Forms;
using Field.Service;
using Field.Views;
using BIMProxy;
using Field.ViewModels;
using Common.Models;
using Field.Caching;
using Field.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Views;

namespace Field.Utilities
{
    internal static class RegistrationUtilities
    {
        /// <summary>
        /// True as soon as any one source grants creation: the task configuration, the checklist
        /// configuration, or write access to either capture type. Read-only access to a capture
        /// type does not count.
        /// </summary>
        public static bool CanCreateRegistrations
        {
            get
            {
                // Check if any type of registrations can be created (either by task templates, checklist templates or capture access levels)
                if (ProjectCache.Instance.TaskConfiguration.CanCreateTasks == true ||
                    ProjectCache.Instance.ChecklistConfiguration.CanCreateChecklists == true ||
                    CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Image360) == APP_CaptureAccessLevelEnum.WriteAccess ||
                    CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Photo) == APP_CaptureAccessLevelEnum.WriteAccess)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Same four-way check as CanCreateRegistrations, but it reads the flags from the given
        /// ProjectItem instead of from ProjectCache. This lets a project be judged from its list
        /// entry.
        /// </summary>
        public static bool CanCreateRegistrationsOnProject(this ProjectItem project)
        {
            // Check if any type of registrations can be created (either by task templates, checklist templates or capture access levels)
            return
                project.CanCreateTasks ||
                project.CanCreateChecklists ||
                project.Capture360AccessLevel == APP_CaptureAccessLevelEnum.WriteAccess ||
                project.CapturePhotoAlbumAccessLevel == APP_CaptureAccessLevelEnum.WriteAccess;
        }

        /// <summary>
        /// Returns at once: the five outboxes are fired one after another, in the listed order, on
        /// a thread-pool thread. The caller neither awaits this nor sees any exception thrown
        /// inside. clearErrors is passed unchanged to every outbox.
        /// </summary>
        public static void FireAllOutboxes(bool clearErrors = false)
        {
            Task.Run(() =>
            {
                Outbox<TaskAction>.Instance.Fire(clearErrors);
                Outbox<ChecklistAction>.Instance.Fire(clearErrors);
                Outbox<ControlPlanRegistrationAction>.Instance.Fire(clearErrors);
                Outbox<QuickFieldAction>.Instance.Fire(clearErrors);
                Outbox<CaptureAction>.Instance.Fire(clearErrors);
            });
        }

        /// <summary>
        /// The count comes from the folder of type Inbox in the cached task folders. The result is
        /// null when there is no task folder list or no Inbox folder. For example, an Inbox count
        /// of 0 gives null with the default zeroToNull, and 0 when zeroToNull is false.
        /// </summary>
        public static int? GetUnifiedInboxCount(bool zeroToNull = true)
        {
            // Get unified inbox count
            int? count = ProjectCache.Instance.TaskFolder?.Folders?.FirstOrDefault(x => x.FolderType == APP_TaskFolderTypeEnum.Inbox)?.Count;

            // Return null instead of zero, if specified
            if (zeroToNull && count == 0)
            {
                count = null;
            }

            // Return
            return count;
        }

        /// <summary>
        /// Sums four outboxes: task, checklist, control plan and capture. The QuickFieldAction
        /// outbox fired in FireAllOutboxes is not part of this total. A sum of 0 or less is
        /// returned as null, so 2 + 0 + 1 + 0 gives 3, while all zeros gives null.
        /// </summary>
        public static int? GetTotalOutboxCount()
        {
            // Get task
            var taskCount = Outbox<TaskAction>.Instance.GetProjectCount();

            // Get checklist
            var checklistCount = Outbox<ChecklistAction>.Instance.GetProjectCount();

            var controlPlanCount = Outbox<ControlPlanRegistrationAction>.Instance.GetProjectCount();

            // Get capture
            var captureCount = Outbox<CaptureAction>.Instance.GetProjectCount();

            // Return sum
            var count = taskCount + checklistCount + controlPlanCount + captureCount;
            return count > 0 ? count : default(int?);
        }

        /// <summary>
        /// Filters the fixed mode list by the include flags and converts the survivors into
        /// segmented-control options. Task is always kept.
        /// </summary>
        public static List<SegmentedControlOption> GetSegmentedControlOptions(bool includeForms, bool includeCapture360Photo, bool includeCapturePhotoAlbum, bool includeTestPlans, bool includeInspectionPlans)
        {
            var items = GetAllowedRegistrationModes(includeForms, includeCapture360Photo, includeCapturePhotoAlbum, includeTestPlans, includeInspectionPlans);
            return GetSegmentedControlOptions(items);
        }

        /// <summary>
        /// Each option's key is the enum name from Mode.ToString(), and its text is the localized
        /// label. ToRegistrationType converts that key back into a mode.
        /// </summary>
        public static List<SegmentedControlOption> GetSegmentedControlOptions(List<RegistrationModeItem> items)
        {
            return items.Select(e => new SegmentedControlOption(e?.Mode.ToString(), e?.Label)).ToList();
        }

        /// <summary>
        /// Only Form, InspectionPlan, TestPlan, Capture360 and CapturePhotoAlbum can be excluded.
        /// Any other mode, such as Task, has no case and is always added. For example, passing
        /// false for every flag returns only the Task item.
        /// </summary>
        public static List<RegistrationModeItem> GetAllowedRegistrationModes(
            bool includeForms,
            bool includeCapture360Photo,
            bool includeCapturePhotoAlbum,
            bool includeTestPlans,
            bool includeInspectionPlans)
        {
            var result = new List<RegistrationModeItem>();

            foreach (var item in RegistrationModes)
            {
                // Inside the switch, continue skips to the next foreach item and so drops this
                // mode. break falls through to the Add below.
                switch (item?.Mode)
                {
                    case (RegistrationMode.Form):
                        if (!includeForms) continue;
                        break;
                    case (RegistrationMode.InspectionPlan):
                        if (!includeInspectionPlans) continue;
                        break;
                    case (RegistrationMode.TestPlan):
                        if (!includeTestPlans) continue;
                        break;
                    case (RegistrationMode.Capture360):
                        if (!includeCapture360Photo) continue;
                        break;
                    case (RegistrationMode.CapturePhotoAlbum):
                        if (!includeCapturePhotoAlbum) continue;
                        break;
                }
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// A new list is built on every read, so labels are localized again each time. The order
        /// here decides the order of the options and which entry the FirstOrDefault lookups find.
        /// </summary>
        private static List<RegistrationModeItem> RegistrationModes
        {
            get
            {
                return new List<RegistrationModeItem>()
                {
                    new RegistrationModeItem(RegistrationMode.Task, L.T("Tasks")),
                    new RegistrationModeItem(RegistrationMode.Form, L.T("Forms")),
                    new RegistrationModeItem(RegistrationMode.InspectionPlan, L.T("Inspection plans")),
                    new RegistrationModeItem(RegistrationMode.TestPlan, L.T("Test plans")),
                    new RegistrationModeItem(RegistrationMode.Capture360, L.T("360 photo")),
                    new RegistrationModeItem(RegistrationMode.CapturePhotoAlbum, L.T("Photo album"))
                };
            }
        }

        /// <summary>
        /// Returns the localized label for the mode, or null if the mode is not in
        /// RegistrationModes (for example RegistrationMode.None).
        /// </summary>
        public static string ToString(RegistrationMode mode)
        {
            var result = RegistrationModes.FirstOrDefault(e => e?.Mode == mode);
            return result?.Label;
        }

        /// <summary>
        /// Matches against the enum name, not the localized label, so it accepts the keys produced
        /// by GetSegmentedControlOptions. For example, "TestPlan" gives RegistrationMode.TestPlan,
        /// and an unknown or null string gives RegistrationMode.None.
        /// </summary>
        public static RegistrationMode ToRegistrationType(string type)
        {
            var result = RegistrationModes.FirstOrDefault(e => e?.Mode.ToString() == type);
            return result?.Mode ?? RegistrationMode.None;
        }

        /// <summary>
        /// Task and Form depend on the type IDs in the project settings and on the matching
        /// template existing. Inspection and test plans go through
        /// GetNewControlPlanRegistrationType. Captures always succeed with type ID 0. A result of
        /// RegistrationType.None with ID 0 means no concrete type could be chosen, and
        /// GetNewRegistrationPage then shows the empty compose page.
        /// </summary>
        public static (RegistrationType type, int typeID, string label) GetNewRegistrationType(RegistrationMode mode)
        {
            switch (mode)
            {
                case (RegistrationMode.Task):
                    return GetNewTaskType();
                case (RegistrationMode.Form):
                    return GetNewChecklistType(ProjectCache.Instance.Settings.ChecklistTypeID);
                case (RegistrationMode.InspectionPlan):
                    return GetNewControlPlanRegistrationType(ControlPlanTypeEnum.InspectionPlan);
                case (RegistrationMode.TestPlan):
                    return GetNewControlPlanRegistrationType(ControlPlanTypeEnum.TestPlan);
                case (RegistrationMode.Capture360):
                    return (RegistrationType.Capture360, 0, L.T("360 photo"));
                case (RegistrationMode.CapturePhotoAlbum):
                    return (RegistrationType.CapturePhotoAlbum, 0, L.T("Photo album"));
                default:
                    return (RegistrationType.None, 0, null);
            }
        }

        /// <summary>
        /// Uses the project's configured task type. If that type has no template, None is returned,
        /// so the user gets the empty compose page instead of a task of an unknown type.
        /// </summary>
        private static (RegistrationType type, int typeID, string label) GetNewTaskType()
        {
            // Get task type
            var typeID = ProjectCache.Instance.Settings.TaskTypeID;
            var template = ProjectCache.Instance.TaskConfiguration.GetTemplate(typeID);
            if (template == null)
            {
                return (RegistrationType.None, 0, null);
            }
            return (RegistrationType.Task, typeID, template.Name);
        }

        /// <summary>
        /// The label is the template name. A type ID with no checklist template gives None with ID
        /// 0.
        /// </summary>
        private static (RegistrationType type, int typeID, string label) GetNewChecklistType(int typeID)
        {
            var checklistItem = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);
            if (checklistItem == null)
            {
                return (RegistrationType.None, 0, null);
            }

            return (RegistrationType.Checklist, typeID, checklistItem.Name);
        }

        /// <summary>
        /// A control plan item is used only when the settings hold exactly one item ID for the plan
        /// type. For example, InspectionPlanItemIDs = [42] picks item 42, while [3, 7], an empty
        /// list or null skip to the checklist type ID check. An item with an attached checklist
        /// type becomes a checklist registration. Without an item, a positive checklist type ID for
        /// the plan type is used. Otherwise the result is None.
        /// </summary>
        private static (RegistrationType type, int typeID, string label) GetNewControlPlanRegistrationType(ControlPlanTypeEnum planType)
        {
            // Get settings
            var settings = ProjectCache.Instance.Settings;
            var configuration = ProjectCache.Instance.ControlPlanConfiguration;

            var itemIDs = planType == ControlPlanTypeEnum.InspectionPlan ? settings.InspectionPlanItemIDs : settings.TestPlanItemIDs;
            var itemID = itemIDs?.Count == 1 ? itemIDs.First() : (int?)null;

            var checklistTypeID = planType == ControlPlanTypeEnum.InspectionPlan ? settings.InspectionPlanChecklistTypeID : settings.TestPlanChecklistTypeID;

            // Check control plan items
            if (itemID != null)
            {
                // Get info for control plan and item
                var item = configuration.GetControlPlanInformationFromItem(itemID.Value).item;

                // Check if attached to checklist. This takes precedence over item itself.
                if (item.AttachedChecklistTypeID != null)
                {
                    return GetNewChecklistType(item.AttachedChecklistTypeID.Value);
                }

                // For control plan registrations the returned ID is the item ID, not a type ID.
                // GetNewControlPlanRegistrationPage expects exactly that.
                return (RegistrationType.ControlPlanRegistration, item.ID, item.Subject);
            }

            // Check filter
            if (checklistTypeID > 0)
            {
                return GetNewChecklistType(checklistTypeID);
            }

            return (RegistrationType.None, 0, null);
        }

        /// <summary>
        /// The resolved label is not used here. typeID is always passed, so the id given to the
        /// overload below is never null on this path (it is 0 for None).
        /// </summary>
        public static async Task<Page> GetNewRegistrationPage(RegistrationMode mode, BimSelection selection = null)
        {
            // Get type
            var (type, typeID, _) = GetNewRegistrationType(mode);

            // Return
            return await GetNewRegistrationPage(mode, type, typeID, selection);
        }

        /// <summary>
        /// May return null: for an unknown registration type, when the user cancels an alert, or
        /// when capture write access is missing. Callers must treat null as nothing to show. The
        /// mode is used only for the None fallback.
        /// </summary>
        public static async Task<Page> GetNewRegistrationPage(RegistrationMode mode, RegistrationType registrationType, int? id = null, BimSelection selection = null)
        {
            switch (registrationType)
            {
                case (RegistrationType.Task):
                    return GetNewTaskPage(id, selection);
                case (RegistrationType.Checklist):
                    return await GetNewChecklistPage(id, selection);
                case (RegistrationType.ControlPlanRegistration):
                    return await GetNewControlPlanRegistrationPage(id, selection);
                case (RegistrationType.Capture360):
                    return await GetNewCapturePage(CaptureTypeEnum.Image360, selection);
                case (RegistrationType.CapturePhotoAlbum):
                    return await GetNewCapturePage(CaptureTypeEnum.Photo, selection);
                case (RegistrationType.None):
                    // None opens the empty compose page in the requested mode, where the user can
                    // choose a type.
                    return GetEmptyRegistrationPage(mode, selection);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The empty page is a ComposeTaskPage given only the mode and the location selection. It
        /// is used for every registration kind, not only tasks.
        /// </summary>
        public static Page GetEmptyRegistrationPage(RegistrationMode mode, BimSelection selection = null)
        {
            return new ComposeTaskPage(mode, selection);
        }

        private static Page GetNewTaskPage(int? typeID, BimSelection selection)
        {
            PostTask task = TaskUtilities.CreateTask();
            // A null typeID becomes type 0.
            task.TypeID = typeID.GetValueOrDefault();
            return new ComposeTaskPage(task, selection);
        }

        /// <summary>
        /// The second argument to CanCreateChecklist tells it whether a location selection exists.
        /// When creation is not allowed, an alert shows the returned error as title and the label
        /// as message. Accepting it opens the empty Form page, and cancelling returns null.
        /// </summary>
        private static async Task<Page> GetNewChecklistPage(int? typeID, BimSelection selection)
        {
            if (typeID == null)
            {
                return GetEmptyRegistrationPage(RegistrationMode.Form, selection);
            }

            // Check if type can create checklist
            var (postChecklist, canCreate, error, label) = ChecklistUtilities.CanCreateChecklist(typeID.Value, selection != null);
            if (canCreate)
            {
                return ChecklistUtilities.GetComposeChecklistPage(postChecklist, typeID.Value, selection);
            }
            else
            {
                var result = await CalbedexUtil.GetCurrentPage().DisplayAlert(error, label, L.T("Create a different type"), L.T("Cancel"));
                return result ? GetEmptyRegistrationPage(RegistrationMode.Form, selection) : null;
            }
        }

        /// <summary>
        /// The ID here is a control plan item ID, as returned by GetNewControlPlanRegistrationType.
        /// The new registration holds just that one item. Its plan and plan type are looked up from
        /// the control plan configuration.
        /// </summary>
        private static async Task<Page> GetNewControlPlanRegistrationPage(int? itemID, BimSelection selection)
        {
            if (itemID == null)
            {
                return GetEmptyRegistrationPage(RegistrationMode.None, selection);
            }

            // Create new registration with items
            var itemIDs = new List<int> { itemID.Value };

            // Get info for control plan and item
            var (controlPlan, planType, _, _) = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(itemID.Value);

            var (canEdit, error, label) = ControlPlanUtilities.CanEditControlPlanRegistration(itemIDs);
            // The fallback mode for the alert is derived from the plan's type. A missing plan or
            // an unmapped type gives the enum's default value.
            var mode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(controlPlan?.PlanType).GetValueOrDefault();

            if (!canEdit)
            {

                var result = await CalbedexUtil.GetCurrentPage().DisplayAlert(error, label, L.T("Create a different type"), L.T("Cancel"));
                return result ? GetEmptyRegistrationPage(mode, selection) : null;
            }
            else
            {
                // The registration is pre-filled with the single item, the plan ID and the plan
                // type name before it is handed to the compose page.
                return new ComposeControlPlanRegistrationPage(new APP_PostControlPlanRegistration
                {
                    ItemIDs = itemIDs,
                    ControlPlanID = controlPlan.ID,
                    ControlPlanType = planType.Name
                }, false, null, selection);
            }
        }

        /// <summary>
        /// Returns null without write access to this capture type. A photo album with a location
        /// selection goes to the photo-taking page, but only if camera permission is granted. Every
        /// other case, including a refused permission, opens the capture gallery for the selection.
        /// </summary>
        private static async Task<Page> GetNewCapturePage(CaptureTypeEnum captureType, BimSelection selection)
        {
            if (CaptureUtilities.GetAccessLevel(captureType) != APP_CaptureAccessLevelEnum.WriteAccess)
            {
                return null;
            }

            // If album with location
            // Check for permissions
            if (captureType == CaptureTypeEnum.Photo && selection != null)
            {
                var permission = await PermissionUtil.RequestCameraPermission();
                if (permission)
                {
                    // Take photo with a location
                    return new AddCapturePhotosPage(selection);
                }
            }

            // Open capture gallery
            return new CaptureGalleryPage(selection, captureType);
        }

        /// <summary>
        /// Image file name for a task folder type. Inbox, Closed and All have their own icons.
        /// Every other folder type shares the drafts icon.
        /// </summary>
        public static string FolderToImage(APP_TaskFolderTypeEnum folder)
        {
            switch (folder)
            {
                case (APP_TaskFolderTypeEnum.Inbox):
                    return "TaskUnifiedInbox.png";
                case (APP_TaskFolderTypeEnum.Closed):
                    return "TaskClosed.png";
                case (APP_TaskFolderTypeEnum.All):
                    return "TaskAll.png";
                default:
                    return "TaskDrafts.png";
            }
        }

        /// <summary>
        /// Only Ongoing, ApprovedFollowup and AwaitingApproval get a colour; all other folder types
        /// are transparent. The colour comes from a localized text resource that Color.FromHex
        /// parses. A "0x" prefix in that text is rewritten to "#" first so that FromHex accepts it.
        /// </summary>
        public static Color IconColor(APP_TaskFolderTypeEnum folder)
        {
            switch (folder)
            {
                case (APP_TaskFolderTypeEnum.Ongoing):
                    return Color.FromHex(L.T("#ongoing").Replace("0x", "#"));
                case (APP_TaskFolderTypeEnum.ApprovedFollowup):
                    return Color.FromHex(L.T("#approved followup").Replace("0x", "#"));
                case (APP_TaskFolderTypeEnum.AwaitingApproval):
                    return Color.FromHex(L.T("#awaiting approval").Replace("0x", "#"));
                default:
                    return Color.Transparent;
            }
        }

        /// <summary>
        /// A null filter kind gets its own icon. The unified All, Inbox and Closed kinds get the
        /// task folder icons. Any other kind falls back to the drafts icon.
        /// </summary>
        public static string FolderToImage(FolderFilterKindEnum? folder)
        {
            if (folder == null)
            {
                return "FolderNone.png";
            }
            switch (folder)
            {
                case (FolderFilterKindEnum.All):
                    return "TaskAll.png";
                case (FolderFilterKindEnum.UnifiedInbox):
                    return "TaskUnifiedInbox.png";
                case (FolderFilterKindEnum.UnifiedClosed):
                    return "TaskClosed.png";
                default:
                    return "TaskDrafts.png";
            }
        }

        /// <summary>
        /// Each listed filter kind reads its colour text from localization and sends it through the
        /// same "0x"-to-"#" rewrite and FromHex parse as the other IconColor. A null kind, an
        /// unlisted kind, or a localized value that is an empty string all leave result empty and
        /// give Transparent.
        /// </summary>
        public static Xamarin.Forms.Color IconColor(FolderFilterKindEnum? folder)
        {
            string result = "";
            if (folder != null)
            {
                switch (folder)
                {
                    case (FolderFilterKindEnum.Inbox):
                        result = L.T("#inbox");
                        break;
                    case (FolderFilterKindEnum.Ongoing):
                        result = L.T("#ongoing");
                        break;
                    case (FolderFilterKindEnum.Rejected):
                        result = L.T("#rejected");
                        break;
                    case (FolderFilterKindEnum.AwaitingApproval):
                        result = L.T("#awaiting approval");
                        break;
                    case (FolderFilterKindEnum.Completed):
                        result = L.T("#completed");
                        break;
                    case (FolderFilterKindEnum.ApprovedFollowup):
                        result = L.T("#approved followup");
                        break;
                    case (FolderFilterKindEnum.Approved):
                        result = L.T("#approved");
                        break;
                    case (FolderFilterKindEnum.Discontinued):
                        result = L.T("#discontinued");
                        break;
                    case (FolderFilterKindEnum.RejectedClosedRfi):
                        result = L.T("#RejectedClosedRfi");
                        break;
                    case (FolderFilterKindEnum.Archived):
                        result = L.T("#archived");
                        break;
                }
            }
            if (result == "")
            {
                return Color.Transparent;
            }
            return Color.FromHex(result.Replace("0x", "#"));
        }

        /// <summary>
        /// Drafts never open a drawing. For sent registrations, only Level, Document and Discipline
        /// selections lead to a DrawingPage, filtered by the registration's type. Any other
        /// location type, or no selection at all, gives null.
        /// </summary>
        public static DrawingPage GetDrawingAfterRegistrationSent(RegistrationSentResult result)
        {
            if (result.IsDraft)
            {
                return null;
            }

            var location = result.Selection;
            var selectionType = location?.LocationType;
            if (selectionType == LocationType.Level || selectionType == LocationType.Document || selectionType == LocationType.Discipline)
            {
                // This changes the selection object held by the result in place. The room is
                // cleared, and a Discipline selection is turned into Level before the drawing is
                // opened.
                location.Room = null;
                location.LocationType = selectionType == LocationType.Discipline ? LocationType.Level : selectionType.Value;
                return new DrawingPage(result.GetFilter(), location, true, true, false);
            }
            else
            {
                // Disabled for now
                return null;
            }
        }

        /// <summary>
        /// Two timestamps count as different only when they are more than one second apart, in
        /// either direction. For example, 10:00:00.4 local against 10:00:01.6 remote differs by 1.2
        /// s and is outdated, while a 0.9 s gap is not. A missing local value is outdated only when
        /// nonExistingIsOutdated is set. A missing remote value is never outdated.
        /// </summary>
        public static bool IsOutdated(DateTime? localModified, DateTime? remoteModified, bool nonExistingIsOutdated = false)
        {
            if (nonExistingIsOutdated && localModified == null)
            {
                return true;
            }

            if (localModified != null && remoteModified != null)
            {
                return Math.Abs((localModified.Value - remoteModified.Value).TotalSeconds) > 1;
            }
            return false;
        }

        /// <summary>
        /// Opens a DrawingPage in screen-capture mode and waits for it to report a selected
        /// location. The page is then closed the same way it was opened, and the callback receives
        /// the drawing photo and a clone of the location. Both handlers are declared as null first,
        /// so that each lambda can refer to itself and to the other when unsubscribing.
        /// </summary>
        public static void TakeDrawingScreenshot(Page parentPage, BimSelection screenCaptureLocation, System.Action<List<DocumentFile>, BimSelection> callback)
        {
            // Create page
            var page = new DrawingPage(screenCaptureLocation, Mode.ScreenCapture, true, true);

            // Event handler
            EventHandler<BimSelection> locationSelectedHandler = null;
            EventHandler poppedHandler = null;
            // This flag is set on the calling thread after the push is only scheduled, and is read
            // later in the selection handler. That tells the handler whether to pop a modal page
            // or a navigation page.
            bool pushedAsModal = false;

            // If page is popped - unsubscribe
            poppedHandler = (o, e) =>
            {
                // Unsubscribing on pop removes both handlers, so the page no longer holds
                // references to this callback once it is gone.
                page.LocationSelected -= locationSelectedHandler;
                page.Popped -= poppedHandler;
            };

            // Create event handler
            locationSelectedHandler = (o, location) =>
            {
                // The pop and the callback run on the main thread, because navigation changes must
                // happen there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (pushedAsModal)
                    {
                        await CalbedexUtil.GetCurrentPage().Navigation.PopModalAsyncFixed(false);
                    }
                    else
                    {
                        await parentPage.Navigation.PopAsyncFixed(false);
                    }
                    // Closing without a drawing photo still pops the page, but the callback is not
                    // called.
                    if (location?.HasDrawingPhoto ?? false)
                    {
                        callback.Invoke(new List<DocumentFile>() { (DocumentFile)location.GetDrawingPhoto() }, location.Clone());
                    }
                });
            };

            // Subscribe
            page.LocationSelected += locationSelectedHandler;
            // Both handlers are attached before the page is pushed, so no event can be missed.
            page.Popped += poppedHandler;

            // Show page as modal
            if (!DependencyServiceFactory.AppUtils.IsAndroid11OrNewer() || parentPage.Navigation.ModalStack.LastOrDefault() is PhotoAnnotationPage)
            {
                // The page is shown modally, wrapped in a navigation page, except on Android 11 or
                // newer, where it is pushed onto the parent's stack. The one exception is when the
                // top modal page is a PhotoAnnotationPage: then it is still shown modally.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), false, false);
                });
                pushedAsModal = true;
                return;
            }

            // Show page
            Device.BeginInvokeOnMainThread(() =>
            {
                parentPage.Navigation.PushAsyncFixed(page, false);
            });
        }
    }

    /// <summary>
    /// Describes a registration that has just been sent or saved. GetDrawingAfterRegistrationSent
    /// uses it to decide whether to open a drawing and with which filter and location.
    /// </summary>
    public class RegistrationSentResult
    {
        public RegistrationMode Mode { get; set; }
        public string Prefix { get; set; }
        public BimSelection Selection { get; set; }
        public RegistrationType Type { get; set; }
        public int TypeID { get; set; }
        public bool IsDraft { get; set; }
        public ControlPlanTypeEnum? PlanType { get; set; }
        public List<int> ControlPlanRegistrationItemIDs { get; set; }
        public int? ControlPlanID { get; set; }

        /// <summary>
        /// Builds the drawing filter for the registration type, or null for unknown types. For
        /// ControlPlanRegistration, ControlPlanID and PlanType must both be set, because reading
        /// .Value on an empty nullable throws InvalidOperationException.
        /// </summary>
        public IFilter GetFilter()
        {
            switch (Type)
            {
                case RegistrationType.Task:
                    return DrawingUtilities.GetDefaultTaskFilter(false);
                case RegistrationType.Checklist:
                    return new ChecklistFilter()
                    {
                        TypeID = TypeID
                    };
                case RegistrationType.ControlPlanRegistration:
                    var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(ControlPlanID.Value);
                    // Items with an attached checklist type are left out, because they are
                    // registered as checklists. If the plan is not found, ItemIDs is null.
                    var itemIds = controlPlan?.GetAllItems().Where(item => item.AttachedChecklistTypeID == null).Select(item => item.ID).ToList();
                    return new ControlPlanRegistrationFilter(PlanType.Value) { PlanID = ControlPlanID, ItemIDs = itemIds };
                case RegistrationType.Capture360:
                    return new CaptureFilter(CaptureTypeEnum.Image360);
                case RegistrationType.CapturePhotoAlbum:
                    return new CaptureFilter(CaptureTypeEnum.Photo);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A list of folder items with a title, so folders can be shown in titled groups.
    /// </summary>
    public class FolderGroup : List<FolderItem>
    {
        public string Title = "";
    }

    /// <summary>
    /// A display row for either a task folder or a checklist folder. Only the field for the folder
    /// kind that built it is set; the other stays null.
    /// </summary>
    public class FolderItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public APP_TaskFolder TaskFolder { get; set; }
        public APP_TaskFolderTypeEnum TaskFolderType { get; set; }
        public APP_ChecklistFolder ChecklistFolder { get; set; }
        public int Count { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// For task folders the shown value is the plain count, and ID stays 0.
        /// </summary>
        public FolderItem(APP_TaskFolder t)
        {
            Name = t.Name;
            Value = t.Count.ToString();
            TaskFolderType = t.FolderType;
            TaskFolder = t;
            Count = t.Count;
        }

        /// <summary>
        /// For checklist folders the value shows completed out of total, for example "3/5", and a
        /// non-zero total is added to the name, as in "Name (5)". ID is the checklist type ID, or 0
        /// when the folder has none.
        /// </summary>
        public FolderItem(APP_ChecklistFolder c)
        {
            Name = c.Name;
            Value = c.Completed.ToString() + "/" + c.Count.ToString();
            Count = c.Count;
            ID = c.ChecklistTypeID.GetValueOrDefault();
            ChecklistFolder = c;
            if (c.Count > 0)
            {
                Name = Name + " (" + c.Count.ToString() + ")";
            }
        }
    }
}
