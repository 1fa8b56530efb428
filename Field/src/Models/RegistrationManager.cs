/*
 * Keeps a drawing's registration overlay in step with one active registration mode at a time:
 * tasks, forms checklists, inspection or test plan registrations, or 360 and photo-album captures.
 * Assigning Mode runs a Setup step that picks or swaps the list cache for the current filter and
 * subscribes to its events, and cache and outbox events are then turned into RegistrationsChanged
 * and IsBusyChanged. GetRegistrationItems builds signs from the active cache and filter and stores
 * the item lists that GetNearestRegistrations later searches, so the nearest-item lookup reflects
 * the last sign build. Per-mode filters live in separate fields, and the ChecklistFilter,
 * ControlPlanRegistrationFilter and CaptureFilter properties read the one for the current Mode.
 * Dispose removes the handlers this class adds.
 */
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.ViewModels;
using Calbedex.Shared.Geometry2D;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Controls;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;

namespace Field.Models
{
    public class RegistrationManager
    {
        /// <summary>
        /// Assigning a new TaskFilter does not rebuild the task cache by itself; the cache is only
        /// swapped when Mode is assigned and SetupTaskFilter compares this filter's folders with
        /// the cache's.
        /// </summary>
        public TaskFilter TaskFilter { get; set; }
        /// <summary>
        /// One checklist filter is kept per mode so that switching between Form, TestPlan and
        /// InspectionPlan brings back each mode's own filter; the ChecklistFilter property picks
        /// among these three by Mode.
        /// </summary>
        public ChecklistFilter FormsChecklistFilter;
        public ChecklistFilter TestPlanChecklistFilter;
        public ChecklistFilter InspectionPlanChecklistFilter;
        /// <summary>
        /// One registration filter per plan type, selected through ControlPlanRegistrationFilter by
        /// the current Mode and stored by the filter's own PlanType.
        /// </summary>
        public ControlPlanRegistrationFilter TestPlanRegistrationFilter;
        public ControlPlanRegistrationFilter InspectionPlanRegistrationFilter;
        /// <summary>
        /// One capture filter per capture type; both capture modes share one cache, so these
        /// filters are what tells their sign sets apart.
        /// </summary>
        public CaptureFilter Capture360Filter;
        public CaptureFilter CapturePhotoAlbumFilter;

        /// <summary>
        /// Filled as a side effect of GetTaskRegistrationItems and read by GetNearestTasks; it is
        /// null until signs have been built in Task mode, or when the sign build returns null.
        /// </summary>
        public List<TaskCompactItem> Tasks { get; private set; }
        private List<APP_Draft> drafts;
        private List<TaskAction> outboxTasks;
        /// <summary>
        /// Written by both the Form and the plan-mode sign builds, so it holds the checklists of
        /// whichever of those modes built signs last.
        /// </summary>
        private List<ChecklistCompactItem> checklists;
        public List<ChecklistCompactItem> Checklists
        {
            get
            {
                return checklists;
            }
            private set
            {
                checklists = value;
            }
        }
        private List<ChecklistAction> outboxChecklists;
        /// <summary>
        /// Set by GetControlPlanRegistrationItems and searched by
        /// GetNearestControlPlanRegistrations; it keeps the last plan-mode result after switching
        /// to another mode.
        /// </summary>
        public List<ChecklistCompactItem> ControlPlanRegistrations { get; private set; }
        private List<ControlPlanRegistrationAction> outboxControlPlanRegistrations;
        private List<APP_CaptureCompactItem> captureItems;
        private List<CaptureAction> outboxCaptureItems;

        /// <summary>
        /// Each cache reference is the one this manager is subscribed to; the Setup methods detach
        /// handlers from the previous cache before subscribing to a new one.
        /// </summary>
        private TaskListCache TaskCache;
        private ChecklistListCache ChecklistCache;
        private ControlPlanRegistrationListCache ControlPlanRegistrationCache;
        private CaptureListCache CaptureCache;

        private RegistrationMode _Mode;

        /// <summary>
        /// Raised synchronously on whatever thread runs the triggering Setup call, outbox handler
        /// or cache handler.
        /// </summary>
        public event EventHandler RegistrationsChanged;
        public event EventHandler IsBusyChanged;

        /// <summary>
        /// The getter follows the current Mode, but the setter files the value by the filter's own
        /// Mode, so the two can disagree: with Mode TestPlan, assigning a filter whose Mode is Form
        /// replaces FormsChecklistFilter while the getter still returns TestPlanChecklistFilter.
        /// Null assignments are ignored, and the getter returns null outside the three checklist
        /// modes.
        /// </summary>
        public ChecklistFilter ChecklistFilter { 
            get { return GetChecklistFilter(Mode); } 
            set{ SetChecklistFilter(value); } 
        }

        /// <summary>
        /// The getter follows the current Mode, while the setter stores by the filter's PlanType,
        /// so assigning an InspectionPlan filter in TestPlan mode does not change what this getter
        /// returns.
        /// </summary>
        public ControlPlanRegistrationFilter ControlPlanRegistrationFilter
        {
            get { return GetControlPlanFilter(Mode); }
            set { SetControlPlanFilter(value); }
        }

        /// <summary>
        /// The getter follows the current Mode; the setter routes Image360 filters to
        /// Capture360Filter and Photo filters to CapturePhotoAlbumFilter, whatever the current Mode
        /// is.
        /// </summary>
        public CaptureFilter CaptureFilter
        {
            get { return GetCaptureFilter(Mode); }
            set { SetCaptureFilter(value); }
        }

        /// <summary>
        /// True when the task filter has at least one folder filter, when the forms checklist
        /// filter reports that it is filtering, or whenever a capture mode is active; the plan-mode
        /// filters are not consulted. A missing TaskFilter or FormsChecklistFilter makes its test
        /// false through the null-conditional comparisons.
        /// </summary>
        public bool HasFilter => TaskFilter?.Filters?.Count > 0 || FormsChecklistFilter?.IsFiltering() == true || Mode == RegistrationMode.Capture360 || Mode == RegistrationMode.CapturePhotoAlbum;

        /// <summary>
        /// All eight filters are created before Mode is assigned because the Mode setter runs the
        /// matching Setup step, which dereferences TaskFilter, ChecklistFilter or
        /// ControlPlanRegistrationFilter. The outbox subscriptions made here stay on the shared
        /// Outbox instances until Dispose removes them.
        /// </summary>
        public RegistrationManager(BimSelection selection, RegistrationMode registrationMode)
        {
            // Setup default filters
            TaskFilter = DrawingUtilities.GetDefaultTaskFilter();
            FormsChecklistFilter = DrawingUtilities.GetDefaultChecklistFilter(RegistrationMode.Form);
            TestPlanChecklistFilter = DrawingUtilities.GetDefaultChecklistFilter(RegistrationMode.TestPlan);
            TestPlanRegistrationFilter = DrawingUtilities.GetDefaultControlPlanRegistrationFilter(ControlPlanTypeEnum.TestPlan);
            InspectionPlanChecklistFilter = DrawingUtilities.GetDefaultChecklistFilter(RegistrationMode.InspectionPlan);
            InspectionPlanRegistrationFilter = DrawingUtilities.GetDefaultControlPlanRegistrationFilter(ControlPlanTypeEnum.InspectionPlan);
            Capture360Filter = DrawingUtilities.GetDefaultCapture360Filter();
            CapturePhotoAlbumFilter = DrawingUtilities.GetDefaultCapturePhotoAlbumFilter();

            // Setup properties
            Selection = selection;
            // This already selects and subscribes to the cache for the starting mode; the
            // RegistrationsChanged it raises reaches no listener yet, because none can be attached
            // during construction.
            Mode = registrationMode;

            // Observe outboxes
            Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;
            Outbox<TaskAction>.Instance.Sent += TaskOutbox_Sent;
            Outbox<ChecklistAction>.Instance.Changed += ChecklistOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent += ChecklistOutbox_Sent;
            Outbox<ControlPlanRegistrationAction>.Instance.Changed += ControlPlanRegistrationOutbox_Changed;
            Outbox<ControlPlanRegistrationAction>.Instance.Sent += ControlPlanRegistrationOutbox_Sent;
            Outbox<CaptureAction>.Instance.Changed += CaptureOutbox_Changed;
            Outbox<CaptureAction>.Instance.Sent += CaptureOutbox_Sent;
        }

        public BimSelection Selection { get; set; }
        /// <summary>
        /// Each cache contributes its Updating and LoadingLocalData flags, and a null cache yields
        /// nulls, which don't count, so with no caches at all the result is false. For example, if
        /// only ChecklistCache.LoadingLocalData is true, the result is true.
        /// </summary>
        public bool IsBusy => new List<bool?>() {
            TaskCache?.Updating,
            TaskCache?.LoadingLocalData,
            ChecklistCache?.Updating,
            ChecklistCache?.LoadingLocalData,
            ControlPlanRegistrationCache?.Updating,
            ControlPlanRegistrationCache?.LoadingLocalData,
            CaptureCache?.Updating,
            CaptureCache?.LoadingLocalData
        }.Any(x => x == true);

        /// <summary>
        /// Every assignment re-runs SetMode, even when the value is unchanged, so assigning the
        /// current mode again is what makes a changed filter take effect on the caches.
        /// </summary>
        public RegistrationMode Mode
        {
            get => _Mode;
            set
            {
                _Mode = value;
                SetMode();
            }
        }

        /// <summary>
        /// Plan modes set up the registration cache before the checklist cache, and each step
        /// raises RegistrationsChanged, so listeners get two notifications. Modes outside the
        /// switch leave the caches as they are.
        /// </summary>
        private void SetMode()
        {
            switch (Mode)
            {
                case RegistrationMode.Task:
                    SetupTaskFilter();
                    break;
                case RegistrationMode.Form:
                    SetupChecklistFilter();
                    break;
                case RegistrationMode.InspectionPlan:
                case RegistrationMode.TestPlan:
                    SetupControlPlanRegistrationFilter();
                    SetupChecklistFilter();
                    break;
                case RegistrationMode.Capture360:
                case RegistrationMode.CapturePhotoAlbum:
                    SetupCaptureFilter();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plan modes fall to the default and report 0. Task and form counts apply the current
        /// filter, while capture counts use the cache's per-type list with no filter; a null cache
        /// passes a null list on to DrawingUtilities.GetCount.
        /// </summary>
        public int GetCount(BIMProxy.DrawingHierarchyItem item)
        {
            switch (Mode)
            {
                case RegistrationMode.Task:
                    return DrawingUtilities.GetCount(TaskCache?.Tasks, item, TaskFilter);
                case RegistrationMode.Form:
                    return DrawingUtilities.GetCount(ChecklistCache?.Checklists, item, ChecklistFilter);
                case RegistrationMode.Capture360:
                    return DrawingUtilities.GetCount(CaptureCache?.Capture360Items, item);
                case RegistrationMode.CapturePhotoAlbum:
                    return DrawingUtilities.GetCount(CaptureCache?.CapturePhotoAlbumItems, item);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Besides returning signs, each branch stores the item lists that the matching GetNearest
        /// method reads, so it should run in the current mode before GetNearestRegistrations. Rooms
        /// and zones are passed on only in the checklist-based modes.
        /// </summary>
        public List<RegistrationSign> GetRegistrationItems(List<RoomDrawingPolygon> rooms, List<ZoneDrawingPolygon> zones)
        {
            switch (Mode)
            {
                case RegistrationMode.Task:
                    return GetTaskRegistrationItems();
                case RegistrationMode.Form:
                    return GetChecklistRegistrationItems(rooms, zones);
                case RegistrationMode.InspectionPlan:
                case RegistrationMode.TestPlan:
                    return GetControlPlanRegistrationItems(rooms, zones);
                case RegistrationMode.Capture360:
                case RegistrationMode.CapturePhotoAlbum:
                    return GetCaptureRegistrationItems();

                default:
                    return new List<RegistrationSign>();
            }
        }

        /// <summary>
        /// Mode is read when the background task runs, not when Update is called, so a mode change
        /// in between refreshes the new mode's caches. Cache events raised synchronously inside it
        /// fire on the thread-pool thread, and an exception goes to CalbedexUtil.ReportError
        /// instead of reaching the caller.
        /// </summary>
        public void Update()
        {
            // NO LINQ, PLEASE

            Task.Run(() =>
            {
                switch (Mode)
                {
                    case RegistrationMode.Task:
                        TaskCache?.Update(true, true);
                        break;
                    case RegistrationMode.Form:
                        ChecklistCache?.Update(true, true);
                        break;
                    case RegistrationMode.InspectionPlan:
                    case RegistrationMode.TestPlan:
                        ChecklistCache?.Update(true, true);
                        ControlPlanRegistrationCache?.Update(true, true);
                        break;
                    case RegistrationMode.Capture360:
                    case RegistrationMode.CapturePhotoAlbum:
                        CaptureCache?.Update(true, true, true);
                        break;
                    default:
                        break;
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Works like Update, but forwards canUpdate and forceCacheLoad positionally to each
        /// cache's Poke; plan modes poke both the checklist cache and the registration cache.
        /// </summary>
        public void Poke(bool canUpdate = true, bool forceCacheLoad = false)
        {
            // NO LINQ, PLEASE

            Task.Run(() =>
            {
                switch (Mode)
                {
                    case RegistrationMode.Task:
                        TaskCache?.Poke(canUpdate, forceCacheLoad);
                        break;
                    case RegistrationMode.Form:
                        ChecklistCache?.Poke(canUpdate, forceCacheLoad);
                        break;
                    case RegistrationMode.InspectionPlan:
                    case RegistrationMode.TestPlan:
                        ChecklistCache?.Poke(canUpdate, forceCacheLoad);
                        ControlPlanRegistrationCache?.Poke(canUpdate, forceCacheLoad);
                        break;
                    case RegistrationMode.Capture360:
                    case RegistrationMode.CapturePhotoAlbum:
                        CaptureCache?.Poke(canUpdate, forceCacheLoad);
                        break;
                    default:
                        break;
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Only the task filter and the current mode's checklist and control plan filters are
        /// cleared; filters stored for other modes keep their location filtering, and capture
        /// filters are left alone. Caches are not rebuilt here; listeners are only told to redraw.
        /// </summary>
        public void RemoveZoneFromFilters()
        {
            TaskFilter?.RemoveLocationFiltering();
            ChecklistFilter?.RemoveLocationFiltering();
            ControlPlanRegistrationFilter?.RemoveLocationFiltering();

            DispatchRegistrationChanged();
        }

        /// <summary>
        /// Returns the Zones of the current mode's filter, or null in capture modes and any mode
        /// outside the switch. The plan branch calls GetControlPlanFilter, which for these two
        /// modes gives the same filter as the ControlPlanRegistrationFilter property.
        /// </summary>
        public List<string> GetZones()
        {
            List<string> zones = null;

            switch (Mode)
            {
                case RegistrationMode.Task:
                    zones = TaskFilter.Zones;
                    break;
                case RegistrationMode.Form:
                    zones = ChecklistFilter.Zones;
                    break;
                case RegistrationMode.InspectionPlan:
                case RegistrationMode.TestPlan:
                    zones = GetControlPlanFilter(Mode).Zones;
                    break;
                default:
                    break;
            }

            return zones;
        }

        /// <summary>
        /// Widens or replaces filters so that a registration that was just sent is covered by them.
        /// It only changes filter fields and neither swaps caches nor raises RegistrationsChanged,
        /// so the effect on the caches appears the next time Mode is assigned.
        /// </summary>
        public void UpdateAfterRegistrationSent(RegistrationSentResult result)
        {
            switch (result.Type)
            {
                case RegistrationType.Task:
                    {
                        // allow tasks filter to catch up
                        if (Mode != RegistrationMode.Task)
                        {
                            // Outside Task mode the task filter is rebuilt from the filters of the
                            // Inbox and Ongoing folders only, and the next switch to Task mode
                            // builds its cache from this filter.
                            var taskFilter = new TaskFilter();

                            ProjectCache.Instance.TaskFolder.GetTaskFolder(APP_TaskFolderTypeEnum.Inbox).Filters.ForEach(taskFilter.AddFilter);
                            ProjectCache.Instance.TaskFolder.GetTaskFolder(APP_TaskFolderTypeEnum.Ongoing).Filters.ForEach(taskFilter.AddFilter);

                            TaskFilter = taskFilter;
                        }
                        else if (TaskFilter?.Filters?.Contains(FolderFilterKindEnum.Ongoing) == false
                            && TaskFilter?.Filters?.Contains(FolderFilterKindEnum.All) == false)
                        {
                            // In Task mode the existing filter is widened with Ongoing unless it
                            // already has Ongoing or All; if TaskFilter or its Filters is null,
                            // both comparisons give false, so nothing is added.
                            TaskFilter.AddFilter(FolderFilterKindEnum.Ongoing);
                        }
                        break;
                    }
                case RegistrationType.Checklist:
                    {
                        // allow filters to catch up
                        var registrationMode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(result.PlanType) ?? RegistrationMode.Form;
                        if (ChecklistFilter?.Contains(result.TypeID) != true)
                        {
                            if (registrationMode == RegistrationMode.Form)
                            {
                                // Stored through the ChecklistFilter setter, which files it under
                                // Form by its own Mode; this replaces FormsChecklistFilter even
                                // when the current mode is a plan mode.
                                ChecklistFilter = new ChecklistFilter
                                {
                                    TypeID = result.TypeID,
                                    Mode = registrationMode
                                };
                            }
                            else if (result.PlanType != null)
                            {
                                // A plan registration rebuilds both filters from the plan looked
                                // up by ControlPlanID, which must then have a value; the property
                                // setters file each new filter by the type field its constructor
                                // sets.
                                var plan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(result.ControlPlanID.Value);
                                ControlPlanRegistrationFilter = new ControlPlanRegistrationFilter(plan);
                                ChecklistFilter = new ChecklistFilter(plan);
                            }
                        }
                        break;
                    }
                case RegistrationType.ControlPlanRegistration:
                    {
                        // The plan is looked up before the containment check, so ControlPlanID
                        // must have a value even when the current filter already covers the sent
                        // items.
                        var plan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(result.ControlPlanID.Value);
                        if (ControlPlanRegistrationFilter?.Contains(result.ControlPlanRegistrationItemIDs) != true)
                        {
                            ControlPlanRegistrationFilter = new ControlPlanRegistrationFilter(plan);
                            ChecklistFilter = new ChecklistFilter(plan);
                        }
                        break;
                    }
                case RegistrationType.Capture360:
                    // Capture filters are simply reset to a fresh filter of the matching capture
                    // type, whatever they held before.
                    Capture360Filter = new CaptureFilter(CaptureTypeEnum.Image360);
                    break;
                case RegistrationType.CapturePhotoAlbum:
                    CapturePhotoAlbumFilter = new CaptureFilter(CaptureTypeEnum.Photo);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Results are concatenated in a fixed order (tasks, checklists, control plan
        /// registrations, captures), and limit keeps only the first entries. For example, in
        /// TestPlan mode with 2 nearby checklists, 4 registrations and limit 3, the result is both
        /// checklists and the first registration. The branches are independent ifs, so plan modes
        /// fill two of them.
        /// </summary>
        public List<DrawingCalloutItem> GetNearestRegistrations(Double2 tapPosition, DrawingTileMapView tileMapView, Func<DrawingCalloutItem, System.Windows.Input.ICommand> moreCommand, int? limit = null)
        {
            var retval = new List<DrawingCalloutItem>();

            if (Mode == RegistrationMode.Task)
            {
                var tasks = GetNearestTasks(tapPosition, tileMapView, moreCommand);
                retval.AddRange(tasks);
            }

            if (Mode == RegistrationMode.Form || Mode == RegistrationMode.InspectionPlan || Mode == RegistrationMode.TestPlan)
            {
                var checklists = GetNearestChecklists(tapPosition, tileMapView);
                retval.AddRange(checklists);
            }

            if (Mode == RegistrationMode.InspectionPlan || Mode == RegistrationMode.TestPlan)
            {
                var registrations = GetNearestControlPlanRegistrations(tapPosition, tileMapView);
                retval.AddRange(registrations);
            }

            if (Mode == RegistrationMode.Capture360 || Mode == RegistrationMode.CapturePhotoAlbum)
            {
                var captures = GetNearestCaptureItems(tapPosition, tileMapView, moreCommand);
                retval.AddRange(captures);
            }

            if (limit.HasValue && retval.Count > limit)
            {
                retval = retval.GetRange(0, (int)limit);
            }

            return retval;
        }

        #region Tasks
        /// <summary>
        /// Searches the Tasks and outboxTasks lists stored by the last GetTaskRegistrationItems
        /// call, and passes moreCommand on for the callouts.
        /// </summary>
        private List<DrawingCalloutItem> GetNearestTasks(Double2 tapPosition, DrawingTileMapView tileMapView, Func<DrawingCalloutItem, System.Windows.Input.ICommand> moreCommand)
        {
            return DrawingUtilities.GetNearestRegistrations(Tasks, outboxTasks, tapPosition, tileMapView, Selection, moreCommand);
        }

        /// <summary>
        /// DrawingUtilities.SetTasksChanged is called on every setup, before any cache check. A new
        /// cache is fetched when the filter's folder filters and the current cache's filters are
        /// not UnorderedEqual; a null Filters list makes the negated result null, which ?? turns
        /// into true. When they match but the filter has no folders, the cache is dropped instead.
        /// </summary>
        private void SetupTaskFilter()
        {
            DrawingUtilities.SetTasksChanged();

            if (!TaskFilter.Filters?.UnorderedEqual(TaskCache?.Filters) ?? true)
            {
                DisposeTaskCache();

                TaskCache = ProjectCache.Instance.GetTaskListCache(TaskFilter);
                // Handlers are attached to the new cache only after DisposeTaskCache has removed
                // them from the old one, so events from a replaced cache no longer reach this
                // manager.
                TaskCache.CacheChanged += TaskCacheCacheChanged;
                TaskCache.StatusChanged += TaskCacheStatusChanged;
            }
            else if (TaskFilter.NoFolders)
            {
                DisposeTaskCache();
            }

            DispatchRegistrationChanged();
        }

        /// <summary>
        /// A null result clears the stored task, outbox and draft lists and yields an empty sign
        /// list.
        /// </summary>
        private List<RegistrationSign> GetTaskRegistrationItems()
        {
            var result = DrawingUtilities.GetSigns(TaskFilter, TaskCache?.Tasks, Selection, true, true);
            Tasks = result?.Tasks;
            outboxTasks = result?.OutboxTasks;
            drafts = result?.Drafts;
            return result?.Signs ?? new List<RegistrationSign>();
        }

        /// <summary>
        /// Ignored outside Task mode. RegistrationsChanged is raised before the background poke
        /// starts, and IsBusyChanged right after it is queued, so the poke may not have begun when
        /// listeners read IsBusy.
        /// </summary>
        private void TaskOutbox_Changed(object sender, TaskAction action)
        {
            if (Mode != RegistrationMode.Task) return;

            DispatchRegistrationChanged();

            // Update cache as we now have a chance for having
            // inserted a new task in observations that has
            // now gotten a location
            Task.Run(() =>
            {
                TaskCache?.Poke(false, true);
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);

            DispatchIsBusyChanged();
        }

        /// <summary>
        /// Unlike the Changed handler, this runs in every mode. The Update call is made directly on
        /// the thread raising the event, not through Task.Run, and TaskCache is null-checked
        /// because it stays null until Task mode is first set up.
        /// </summary>
        private void TaskOutbox_Sent(object sender, TaskAction action)
        {
            if (action.ArchiveAssociatedObservations)
            {
                // Update the task cache to catch up with the archive status
                TaskCache?.Update(false, true);
            }

            DispatchRegistrationChanged();
        }

        private void TaskCacheCacheChanged(object sender, object e) => DispatchRegistrationChanged();

        private void TaskCacheStatusChanged(object sender, EventArgs eventArgs) => DispatchIsBusyChanged();

        /// <summary>
        /// Detaches both handlers before dropping the reference; the cache object is only forgotten
        /// here, not disposed.
        /// </summary>
        private void DisposeTaskCache()
        {
            if (TaskCache != null)
            {
                TaskCache.CacheChanged -= TaskCacheCacheChanged;
                TaskCache.StatusChanged -= TaskCacheStatusChanged;
            }

            TaskCache = null;
        }
        #endregion

        #region Checklists
        /// <summary>
        /// Adds linked checklists, the second item of GetLinkedChecklists' result, to the
        /// positional hits, then removes duplicates by ID. A checklist that is both near and linked
        /// therefore appears once, as its positional entry, because that entry was added first.
        /// </summary>
        private List<DrawingCalloutItem> GetNearestChecklists(Double2 tapPosition, DrawingTileMapView tileMapView)
        {
            var checklists = DrawingUtilities.GetNearestRegistrations(Checklists, outboxChecklists, tapPosition, tileMapView, Selection);

            // Find linked registrations which are not visible
            var linkedChecklists = ChecklistUtilities.GetLinkedChecklists(Checklists, ChecklistFilter, Selection).Item2;
            checklists.AddRange(linkedChecklists.Select(c => new ChecklistDrawingCalloutItem(c)));

            return checklists.DistinctBy(c => c.ID).ToList();
        }

        /// <summary>
        /// A cache for the current ChecklistFilter's type IDs is always fetched first, then
        /// compared by TypeIDs with the cache in use, and only a difference swaps it. When they
        /// match and the filter has no types, the handlers are detached but the ChecklistCache
        /// field is kept. This reads the mode-dependent ChecklistFilter, so it relies on Mode being
        /// a checklist mode.
        /// </summary>
        private void SetupChecklistFilter()
        {
            var checklistCache = ProjectCache.Instance.GetChecklistListCache(ChecklistFilter.TypeIDs);
            if (!checklistCache.TypeIDs.UnorderedEqual(ChecklistCache?.TypeIDs))
            {
                DisposeChecklistCache();

                ChecklistCache = checklistCache;
                ChecklistCache.CacheChanged += ChecklistCacheCacheChanged;
                ChecklistCache.StatusChanged += ChecklistCacheStatusChanged;
            }
            else if (ChecklistFilter.NoTypes)
            {
                DisposeChecklistCache();
            }

            DispatchRegistrationChanged();
        }

        /// <summary>
        /// Uses FormsChecklistFilter directly instead of the mode-dependent property; its only
        /// caller is the Form branch, where the two are the same filter.
        /// </summary>
        private List<RegistrationSign> GetChecklistRegistrationItems(List<RoomDrawingPolygon> rooms, List<ZoneDrawingPolygon> zones)
        {
            var result = DrawingUtilities.GetSigns(FormsChecklistFilter, ChecklistCache?.Checklists, Selection, true, rooms, zones);
            Checklists = result?.Checklists;
            outboxChecklists = result?.OutboxChecklists;

            var retval = new List<RegistrationSign>();
            retval.AddRange(result?.Signs ?? new List<RegistrationSign>());
            return retval;
        }

        /// <summary>
        /// A sent checklist can affect both lists in plan modes, so both the checklist cache and
        /// the registration cache are refreshed. In Form mode the registration cache is either one
        /// left from an earlier plan mode or null.
        /// </summary>
        private void ChecklistOutbox_Sent(object sender, ChecklistAction e)
        {
            if (Mode != RegistrationMode.Form && Mode != RegistrationMode.InspectionPlan && Mode != RegistrationMode.TestPlan) return;

            ChecklistCache?.Update(false, true);
            ControlPlanRegistrationCache?.Update(false, true);

            DispatchRegistrationChanged();
        }

        private void ChecklistCacheCacheChanged(object sender, object e) => DispatchRegistrationChanged();

        private void ChecklistCacheStatusChanged(object sender, EventArgs eventArgs) => DispatchIsBusyChanged();

        /// <summary>
        /// Raised in every mode, unlike the Sent handler, which checks the mode first.
        /// </summary>
        private void ChecklistOutbox_Changed(object sender, ChecklistAction action) => DispatchRegistrationChanged();

        /// <summary>
        /// Only detaches the handlers; ChecklistCache keeps its reference, which is why
        /// SetupChecklistFilter assigns the new cache right after calling this.
        /// </summary>
        private void DisposeChecklistCache()
        {
            if (ChecklistCache != null)
            {
                ChecklistCache.CacheChanged -= ChecklistCacheCacheChanged;
                ChecklistCache.StatusChanged -= ChecklistCacheStatusChanged;
            }
        }

        #endregion

        #region Control plan registration
        private List<DrawingCalloutItem> GetNearestControlPlanRegistrations(Double2 tapPosition, DrawingTileMapView tileMapView)
        {
            return DrawingUtilities.GetNearestRegistrations(ControlPlanRegistrations, outboxControlPlanRegistrations, tapPosition, tileMapView, Selection);
        }

        /// <summary>
        /// Checklist signs are built with the current plan mode's checklist filter and the room and
        /// zone polygons, and registration signs with the plan's registration filter and no
        /// polygons; checklist signs come first in the returned list. Both result sets are stored
        /// for the nearest-item lookups.
        /// </summary>
        private List<RegistrationSign> GetControlPlanRegistrationItems(List<RoomDrawingPolygon> rooms, List<ZoneDrawingPolygon> zones)
        {
            var result = DrawingUtilities.GetSigns(ChecklistFilter, ChecklistCache?.Checklists, Selection, true, rooms, zones);
            var regResult = DrawingUtilities.GetSigns(ControlPlanRegistrationFilter, ControlPlanRegistrationCache?.Registrations, Selection, true);

            Checklists = result?.Checklists;
            outboxChecklists = result?.OutboxChecklists;
            ControlPlanRegistrations = regResult?.Registrations;
            outboxControlPlanRegistrations = regResult?.OutboxRegistrations;

            var retval = new List<RegistrationSign>();
            retval.AddRange(result?.Signs ?? new List<RegistrationSign>());
            retval.AddRange(regResult?.Signs ?? new List<RegistrationSign>());
            return retval;
        }

        /// <summary>
        /// The registration filter's item IDs are mapped to reflected checklist type IDs, and the
        /// registration cache is fetched and compared by those. The cache's StatusChanged is routed
        /// to the same handler as CacheChanged, so its status changes raise RegistrationsChanged
        /// rather than IsBusyChanged.
        /// </summary>
        private void SetupControlPlanRegistrationFilter()
        {
            var reflectedChecklistTypeIDs = ControlPlanUtilities.GetReflectedChecklistTypeIDs(ControlPlanRegistrationFilter.ItemIDs);
            var registrationCache = ProjectCache.Instance.GetControlPlanRegistrationListCache(reflectedChecklistTypeIDs);
            if (!registrationCache.ReflectedChecklistTypeIDs.UnorderedEqual(ControlPlanRegistrationCache?.ReflectedChecklistTypeIDs))
            {
                DisposeControlPlanRegistrationCache();

                ControlPlanRegistrationCache = registrationCache;
                ControlPlanRegistrationCache.CacheChanged += ControlPlanRegistrationCache_CacheChanged;
                ControlPlanRegistrationCache.StatusChanged += ControlPlanRegistrationCache_CacheChanged;
            }
            else if (ControlPlanRegistrationFilter.NoItemIDs)
            {
                DisposeControlPlanRegistrationCache();
            }

            DispatchRegistrationChanged();
        }

        private void ControlPlanRegistrationCache_CacheChanged(object sender, object e) => DispatchRegistrationChanged();

        private void ControlPlanRegistrationOutbox_Changed(object sender, ControlPlanRegistrationAction action) => DispatchRegistrationChanged();

        /// <summary>
        /// Refreshes the registration cache and then the checklist cache in plan modes; it is
        /// ignored in every other mode.
        /// </summary>
        private void ControlPlanRegistrationOutbox_Sent(object sender, ControlPlanRegistrationAction e)
        {
            if (Mode != RegistrationMode.InspectionPlan && Mode != RegistrationMode.TestPlan) return;

            ControlPlanRegistrationCache?.Update(false, true);
            ChecklistCache?.Update(false, true);

            DispatchRegistrationChanged();
        }

        /// <summary>
        /// Mirrors the subscriptions made in SetupControlPlanRegistrationFilter, including
        /// StatusChanged on the CacheChanged handler; the field keeps its reference.
        /// </summary>
        private void DisposeControlPlanRegistrationCache()
        {
            if (ControlPlanRegistrationCache != null)
            {
                ControlPlanRegistrationCache.CacheChanged -= ControlPlanRegistrationCache_CacheChanged;
                ControlPlanRegistrationCache.StatusChanged -= ControlPlanRegistrationCache_CacheChanged;
            }
        }
        #endregion

        #region 360 Captures
        /// <summary>
        /// Searches the capture lists stored by the last GetCaptureRegistrationItems, which already
        /// applied the current capture filter, so the results depend on which capture mode built
        /// signs last.
        /// </summary>
        private List<DrawingCalloutItem> GetNearestCaptureItems(Double2 tapPosition, DrawingTileMapView tileMapView, Func<DrawingCalloutItem, System.Windows.Input.ICommand> moreCommand)
        {
            return DrawingUtilities.GetNearestRegistrations(captureItems, outboxCaptureItems, tapPosition, tileMapView, Selection, moreCommand);
        }

        /// <summary>
        /// One capture cache serves both capture modes and takes no filter. It is fetched on every
        /// call but subscribed only when none is held yet, so switching between Capture360 and
        /// CapturePhotoAlbum keeps the same cache and handlers.
        /// </summary>
        private void SetupCaptureFilter()
        {
            var captureCache = ProjectCache.Instance.GetCaptureListCache();
            if (CaptureCache == null)
            {
                CaptureCache = captureCache;
                CaptureCache.CacheChanged += CaptureCacheCacheChanged;
                CaptureCache.StatusChanged += CaptureCacheStatusChanged;
            }

            DispatchRegistrationChanged();
        }

        /// <summary>
        /// Reads CaptureCache without a null check, so it depends on SetupCaptureFilter having run,
        /// which the Mode setter does for both capture modes. The split between 360 and photo items
        /// comes only from the mode-dependent CaptureFilter passed here.
        /// </summary>
        private List<RegistrationSign> GetCaptureRegistrationItems()
        {
            var result = DrawingUtilities.GetSigns(CaptureFilter, CaptureCache.CaptureItems, Selection, true);
            captureItems = result?.CaptureItems;
            outboxCaptureItems = result?.OutboxCaptureItems;
            return result?.Signs ?? new List<RegistrationSign>();
        }

        /// <summary>
        /// The failed flag is not used; any status change just raises IsBusyChanged.
        /// </summary>
        private void CaptureCacheStatusChanged(object sender, bool failed) => DispatchIsBusyChanged();

        private void CaptureCacheCacheChanged(object sender, EventArgs e) => DispatchRegistrationChanged();

        private void CaptureOutbox_Changed(object sender, CaptureAction e) => DispatchRegistrationChanged();

        /// <summary>
        /// Ignored outside the capture modes; otherwise it refreshes the shared capture cache with
        /// the same three-argument Update used in Update.
        /// </summary>
        private void CaptureOutbox_Sent(object sender, CaptureAction e)
        {
            if (Mode != RegistrationMode.Capture360 && Mode != RegistrationMode.CapturePhotoAlbum)
            {
                return;
            }

            CaptureCache?.Update(false, true, true);
            DispatchRegistrationChanged();
        }

        private void DisposeCaptureCache()
        {
            if (CaptureCache != null)
            {
                CaptureCache.CacheChanged -= CaptureCacheCacheChanged;
                CaptureCache.StatusChanged -= CaptureCacheStatusChanged;
            }
        }
        #endregion

        #region Filters
        /// <summary>
        /// Public, so callers can read a plan mode's filter without switching Mode; it returns null
        /// for any other mode.
        /// </summary>
        public ControlPlanRegistrationFilter GetControlPlanFilter(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.InspectionPlan:
                    return InspectionPlanRegistrationFilter;
                case RegistrationMode.TestPlan:
                    return TestPlanRegistrationFilter;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ignores null and any plan type other than the two handled, leaving the stored filters
        /// unchanged in those cases.
        /// </summary>
        private void SetControlPlanFilter(ControlPlanRegistrationFilter filter)
        {
            if (filter is null)
            {
                return;
            }
            else
            {
                switch (filter.PlanType)
                {
                    case ControlPlanTypeEnum.InspectionPlan:
                        InspectionPlanRegistrationFilter = filter;
                        break;
                    case ControlPlanTypeEnum.TestPlan:
                        TestPlanRegistrationFilter = filter;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Public counterpart of the ChecklistFilter getter for an explicit mode; it returns null
        /// for the Task and capture modes.
        /// </summary>
        public ChecklistFilter GetChecklistFilter(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.Form:
                    return FormsChecklistFilter;
                case RegistrationMode.TestPlan:
                    return TestPlanChecklistFilter;
                case RegistrationMode.InspectionPlan:
                    return InspectionPlanChecklistFilter;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ignores null and any filter Mode outside Form, TestPlan and InspectionPlan, so such an
        /// assignment has no effect.
        /// </summary>
        private void SetChecklistFilter(ChecklistFilter filter)
        {
            if (filter is null)
            {
                return;
            }
            else
            {
                switch (filter.Mode)
                {
                    case RegistrationMode.Form:
                        FormsChecklistFilter = filter;
                        break;
                    case RegistrationMode.TestPlan:
                        TestPlanChecklistFilter = filter;
                        break;
                    case RegistrationMode.InspectionPlan:
                        InspectionPlanChecklistFilter = filter;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null for every mode other than the two capture modes.
        /// </summary>
        public CaptureFilter GetCaptureFilter(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.Capture360:
                    return Capture360Filter;
                case RegistrationMode.CapturePhotoAlbum:
                    return CapturePhotoAlbumFilter;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ignores null and capture types other than Image360 and Photo.
        /// </summary>
        private void SetCaptureFilter(CaptureFilter filter)
        {
            if (filter is null)
            {
                return;
            }
            else
            {
                switch (filter.CaptureType)
                {
                    case CaptureTypeEnum.Image360:
                        Capture360Filter = filter;
                        break;
                    case CaptureTypeEnum.Photo:
                        CapturePhotoAlbumFilter = filter;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Invokes synchronously on the calling thread; the null-conditional skips the call when
        /// nothing is subscribed.
        /// </summary>
        private void DispatchRegistrationChanged() => RegistrationsChanged?.Invoke(this, EventArgs.Empty);

        private void DispatchIsBusyChanged() => IsBusyChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Removes every handler this manager added: the cache helpers detach it from the current
        /// caches, and the outbox lines detach it from the shared Outbox instances, which otherwise
        /// keep the manager reachable and its handlers running after it is no longer used.
        /// </summary>
        public void Dispose()
        {
            DisposeTaskCache();
            DisposeChecklistCache();
            DisposeControlPlanRegistrationCache();
            DisposeCaptureCache();

            Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;
            Outbox<TaskAction>.Instance.Sent -= TaskOutbox_Sent;
            Outbox<ChecklistAction>.Instance.Changed -= ChecklistOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent -= ChecklistOutbox_Sent;
            Outbox<ControlPlanRegistrationAction>.Instance.Changed -= ControlPlanRegistrationOutbox_Changed;
            Outbox<ControlPlanRegistrationAction>.Instance.Sent -= ControlPlanRegistrationOutbox_Sent;
            Outbox<CaptureAction>.Instance.Changed -= CaptureOutbox_Changed;
            Outbox<CaptureAction>.Instance.Sent -= CaptureOutbox_Sent;
        }
    }
}
