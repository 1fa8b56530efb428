/*
 * Lists checklists either for one template type, optionally narrowed by a control plan item,
 * zones, a locked building, an element or a room, or for a custom list backed by a room, zone or
 * 3D element cache. Each rebuild merges the cached checklists for the current status with unsent
 * new checklists from the outbox singleton, hands them to the searchable base and then recomputes
 * the footer texts. Setup subscribes to the cache and the outbox, and DisposeViewModel removes
 * those subscriptions. A compact item wraps unsent outbox actions as list rows. A popup view model
 * waits until a pending checklist has been sent, then requests its printed report URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Field.ViewModels.Popups;
using Xamarin.Forms;
using static Common.ViewModels.ActivityPopupViewModelBase;

namespace Field.ViewModels
{
    /// <summary>
    /// Two constructors build the same view: one keyed by template type ID, the other by a supplied
    /// cache with a filter covering every configured template type.
    /// </summary>
    public class ChecklistListViewModel : ViewModelSearchable<ChecklistCompactItem>
    {
        /// <summary>
        /// Raised from UpdateListData only when this list's cache was updated more recently than
        /// the project checklist folder.
        /// </summary>
        public event EventHandler CountChanged;

        private ChecklistStatusEnum _Status;
        /// <summary>
        /// Setting the status changes the filter first and then rebuilds the list, because
        /// UpdateListData reads Status both for the cache query and for the outbox closed flag. No
        /// property change is raised here.
        /// </summary>
        public ChecklistStatusEnum Status {
            get { return _Status; }
            set {
                _Status = value;
                ChecklistFilter.SetStatus(value);
                UpdateListData();
            }
        }

        private string _HeaderText;
        public string HeaderText {
            get { return _HeaderText; }
            set { _HeaderText = value; OnPropertyChanged(nameof(HeaderText)); }
        }

        private string _HeaderDetailText1;
        public string HeaderDetailText1 {
            get { return _HeaderDetailText1; }
            set { _HeaderDetailText1 = value; OnPropertyChanged(nameof(HeaderDetailText1)); }
        }

        private string _HeaderDetailText2;
        public string HeaderDetailText2 {
            get { return _HeaderDetailText2; }
            set { _HeaderDetailText2 = value; OnPropertyChanged(nameof(HeaderDetailText2)); }
        }

        private string _FooterText;
        public string FooterText {
            get { return _FooterText; }
            set { _FooterText = value; OnPropertyChanged(nameof(FooterText)); }
        }

        private string _FooterDetailText;
        public string FooterDetailText {
            get { return _FooterDetailText; }
            set { _FooterDetailText = value; OnPropertyChanged(nameof(FooterDetailText)); }
        }

        public int TypeID { get; }
        /// <summary>
        /// Zero means no control plan item is attached, and SetHeaderText then leaves the header
        /// texts unset.
        /// </summary>
        public int AttachedControlPlanItemID;
        public List<string> ZoneNames { get; }

        public readonly bool IsCustomChecklistList;
        /// <summary>
        /// In the type constructor this is true when the zone list is non-empty. In the custom
        /// constructor it is true whenever a building ID is passed.
        /// </summary>
        public readonly bool IsFilterBuildingLocked;

        public string TypeName => Template?.Name;
        /// <summary>
        /// Looked up from the project configuration on every access, so TypeName and
        /// TemplateIsActive follow the current configuration.
        /// </summary>
        public APP_ChecklistTemplate Template => ProjectCache.Instance.ChecklistConfiguration.GetTemplate(TypeID);
        public bool? TemplateIsActive => Template?.IsActive;
        public bool DownloadEnabled => this.GetItemCount() > 0;

        private readonly ChecklistListCache Cache;
        public ChecklistFilter ChecklistFilter => Filter as ChecklistFilter;

        /// <summary>
        /// Works on a clone so that counting another status does not change the filter this list is
        /// showing. A null count from the cache becomes 0.
        /// </summary>
        public int GetCount(ChecklistStatusEnum status) {
            var filter = (ChecklistFilter)ChecklistFilter.Clone();
            filter.SetStatus(status);
            return Cache.GetCount(filter).GetValueOrDefault();
        }

        public ChecklistListViewModel(int typeID, int? attachedControlPlanItemID, List<string> zoneNames, int? filterLockedBuildingBaseID, string elementUniqueID, string roomExternalID) {
            TypeID = typeID;
            AttachedControlPlanItemID = attachedControlPlanItemID ?? 0;

            ZoneNames = zoneNames;
            // A null zone list yields false, because null == true is false.
            IsFilterBuildingLocked = ZoneNames?.Any() == true;

            ViewBuilding building = null;
            if (filterLockedBuildingBaseID.HasValue) {
                building = ProjectCache.Instance.Bim.GetBuildingData(filterLockedBuildingBaseID.Value)?.Building;
            }

            PageTitle = TypeName;
            Cache = ProjectCache.Instance.GetChecklistListCache(TypeID);
            Filter = new ChecklistFilter
            {
                TypeID = typeID,
                Zones = zoneNames,
                Building = building,
                ElementUniqueID = elementUniqueID,
                RoomExternalID = roomExternalID
            };

            OrderBy = SortType.Modified;
            OrderDirection = SortDirection.Descending;

            PropertyChanged += OnPropertyChanged;

            // Cache is assigned above before Setup runs, because Setup subscribes to its events.
            // This constructor never calls UpdateListData directly; the list is filled when Status
            // is set or when the cache or outbox raises an event.
            Setup();
            UpdateStatus();
            SetHeaderText();
        }

        /// <summary>
        /// TypeID stays 0 in this constructor, so UpdateListData only picks up outbox actions whose
        /// TypeID is 0.
        /// </summary>
        public ChecklistListViewModel(string pageTitle, ChecklistListCache cache, int? filterLockedBuildingBaseID = null) {
            PageTitle = pageTitle;
            IsCustomChecklistList = true;
            ViewBuilding building = null;
            if (filterLockedBuildingBaseID.HasValue) {
                IsFilterBuildingLocked = true;
                building = ProjectCache.Instance.Bim.GetBuildingData(filterLockedBuildingBaseID.Value)?.Building;
            }
            Filter = new ChecklistFilter
            {
                TypeIDs = ProjectCache.Instance.ChecklistConfiguration.Templates?.Select(template => template.TypeID).ToList(),
                Building = building,
            };
            OrderBy = SortType.Modified;
            OrderDirection = SortDirection.Descending;
            PropertyChanged += OnPropertyChanged;

            // Must precede Setup, which would otherwise dereference a null Cache when subscribing.
            Cache = cache;
            Setup();
            SetHeaderText();

            // Runs with Status at its default enum value, since this constructor never sets it.
            UpdateListData();
        }

        /// <summary>
        /// Room and element caches are keyed by building plus name or ID. The zone cache below is
        /// keyed by zone name only, but the building ID is still passed to lock the filter.
        /// </summary>
        public static ChecklistListViewModel CreateForRoom(string pageTitle, string roomName, int baseBuildingID) {
            var cache = ProjectCache.Instance.GetRoomChecklistListCache(baseBuildingID, roomName);
            return new ChecklistListViewModel(pageTitle, cache, baseBuildingID);
        }

        public static ChecklistListViewModel CreateForZone(string pageTitle, string zoneName, int baseBuildingID) {
            var cache = ProjectCache.Instance.GetZoneChecklistListCache(zoneName);
            return new ChecklistListViewModel(pageTitle, cache, baseBuildingID);
        }

        public static ChecklistListViewModel CreateForElement3D(string pageTitle, string elementUniqueID, int baseBuildingID) {
            var cache = ProjectCache.Instance.GetElement3DChecklistListCache(baseBuildingID, elementUniqueID);
            return new ChecklistListViewModel(pageTitle, cache, baseBuildingID);
        }

        private void Setup() {
            // An explicit refresh bypasses the cache, while Update called without arguments also
            // passes false.
            RefreshCommand = new ClickCommand(() => {
                Update(loadFromCache: false);
            });

            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);

            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            Outbox<ChecklistAction>.Instance.Changed += Outbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent += Outbox_Sent;
            Outbox<ChecklistAction>.Instance.Fire(isNewRecord: false);
        }

        /// <summary>
        /// Recomputes the footer whenever the base republishes a non-null SearchedItems, so counts
        /// follow search text changes.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs p) {
            if (p.PropertyName == nameof(SearchedItems) && SearchedItems != null) {
                UpdateStatus();
            }
        }

        /// <summary>
        /// The outbox is a singleton holding delegates to this instance. Without these removals it
        /// would keep this view model alive and keep calling its handlers after the page closes.
        /// </summary>
        public override void DisposeViewModel() {
            PropertyChanged -= OnPropertyChanged;

            if (Cache != null) {
                Cache.CacheChanged -= Cache_CacheChanged;
                Cache.Failed -= Cache_Failed;
            }

            Outbox<ChecklistAction>.Instance.Changed -= Outbox_Changed;
            Outbox<ChecklistAction>.Instance.Sent -= Outbox_Sent;
        }

        /// <summary>
        /// The rebuild runs on a thread-pool task. Only a faulted task reaches
        /// CalbedexUtil.ReportError.
        /// </summary>
        private void Outbox_Changed(object sender, ChecklistAction e) {
            Task.Run(() => {
                UpdateListData();
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void Outbox_Sent(object sender, ChecklistAction e) {
            Update();
        }

        /// <summary>
        /// Ignored while busy. Otherwise the cache is asked to update, the outbox is fired, and the
        /// footer is recomputed immediately.
        /// </summary>
        public void Update(bool loadFromCache = false) {
            if (IsBusy) {
                return;
            }

            Cache.Update(loadFromCache: loadFromCache);
            Outbox<ChecklistAction>.Instance.Fire(false);
            UpdateStatus();
        }

        private void ExecutePullToRefresh() {
            // The flag is set before Update, which can return early when IsBusy is true.
            IsPullingToRefresh = true;
            Update();
        }

        /// <summary>
        /// Counts only the items that passed the current search, taken from the ungrouped list and
        /// matched against the hierarchy item using this list's filter.
        /// </summary>
        public int GetCount(DrawingHierarchyItem item) {
            return DrawingUtilities.GetCount(SearchedUngroupedItems, item, ChecklistFilter);
        }

        private void Cache_CacheChanged(object sender, object e) {
            UpdateListData();
        }

        /// <summary>
        /// Only outbox actions with ObjectID 0 are added, which are checklists not yet created on
        /// the server. For example, with Status Started, isClosed is false, so only open new
        /// actions of this TypeID are appended. If the cache returns null, compactItems stays null
        /// and the outbox items are dropped as well.
        /// </summary>
        private void UpdateListData() {
            bool isClosed = Status == ChecklistStatusEnum.Completed;
            List<ChecklistAction> outboxActions = Outbox<ChecklistAction>.Instance.GetActions(a => a.ObjectID == 0 && a.TypeID == TypeID && a.Closed == isClosed);

            var compactItems = Cache.GetChecklists(Status)?.ToList();
            compactItems?.AddRange(outboxActions.Select(c => new OutboxChecklistCompactItem(c)));

            SetCollectionFromList(compactItems);
            UpdateStatus();

            if (Cache.LastUpdated > ProjectCache.Instance.ChecklistFolder.LastUpdated) {
                CountChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Cache_Failed(object sender, object e) {
            UpdateStatus();
        }

        /// <summary>
        /// An item matches when the search words are found in its title or detail.
        /// </summary>
        protected override bool IncludeItem(string searchString, ChecklistCompactItem item) {
            return CalbedexUtil.ContainsWords(searchString, item.Title, item.Detail);
        }

        /// <summary>
        /// Outbox rows get Modified set to DateTime.Now each time they are built. Under the
        /// descending Modified order, they normally sort ahead of cached checklists.
        /// </summary>
        protected override DateTime? GetOrderByDate(ChecklistCompactItem item) {
            return item.Modified;
        }

        private void UpdateStatus() {
            string message = Status == ChecklistStatusEnum.Completed
                ? L.T("You have no completed checklists.")
                : L.T("You have no started checklists.");

            // The status-specific message covers the case where the cache has no data for the
            // selected status.
            UpdateNoDataWithDefaultBehaviour(Cache, L.T("No checklists"), message);

            var totalText = GetItemCount();
            var secondLine = ((Filter as ChecklistFilter)?.GetPrettyDescription());
            if (!String.IsNullOrEmpty(secondLine)) {
                // The filter description goes on a second line in parentheses. For example, 3
                // items with description "Building A" give "3 checklists" followed by a line
                // "(Building A)".
                secondLine = $"\n({secondLine})";
            }
            // The footer is left unchanged until the base has produced a searched list.
            if (SearchedItems != null) {
                FooterText = $"{Language.TranslateNumber(totalText, "1 checklist", "{0} checklists")}{secondLine}";
                if (Cache != null) {
                    FooterDetailText = CalbedexUtil.GetUpdatedText(Cache.LastUpdated);
                }
            }
        }

        public BimSelection GetSelection() {
            return ProjectCache.Instance.Settings.GetSelection();
        }

        /// <summary>
        /// Custom lists offer all ungrouped items minus those without write access. Type lists
        /// offer only the items that passed the search.
        /// </summary>
        public ActivityPopupViewModelBase GetOfflineDownloadViewModel() {
            var viewModel = new DrawingOfflineDownloadViewModel {
                Checklists = IsCustomChecklistList
                    ? ChecklistUtilities.RemoveItemsWithoutWriteAccess(UngroupedItems)
                    : SearchedUngroupedItems?.ToList()
            };
            return viewModel;
        }

        /// <summary>
        /// Uses items 1, 2 and 4 of the tuple: the plan, its type and the item. The detail lines
        /// read "type · plan" and the zone names joined by commas.
        /// </summary>
        private void SetHeaderText() {
            if (AttachedControlPlanItemID != 0) {
                var controlPlanInfo = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(AttachedControlPlanItemID);
                var controlPlan = controlPlanInfo.Item1;
                var controlPlanType = controlPlanInfo.Item2;
                var controlPlanItem = controlPlanInfo.Item4;
                HeaderText = controlPlanItem.GetSubjectWithNumber();
                HeaderDetailText1 = CalbedexUtil.Join(" · ", controlPlanType.Name, controlPlan.Name);
                HeaderDetailText2 = CalbedexUtil.Join(", ", ZoneNames);
            }
        }
    }

    /// <summary>
    /// Turns an unsent outbox action into a list row. The title gets a translated "(new)" suffix,
    /// and the status comes from the action's Closed flag.
    /// </summary>
    public class OutboxChecklistCompactItem : ChecklistCompactItem
    {
        public OutboxChecklistCompactItem(ChecklistAction action) {
            Title = action.IdentificationField + " (" + L.T("new") + ")";
            Detail = action.Detail;
            Modified = DateTime.Now;
            StatusColor = FieldUtilities.UnsentColor;
            TypeID = action.TypeID;
            ID = action.ObjectID;
            Guid = action.ObjectGuid;
            Status = action.Closed ? ChecklistStatusEnum.Completed : ChecklistStatusEnum.Started;
        }

        /// <summary>
        /// Carries the object GUID so the row stays identifiable while ID is still 0.
        /// </summary>
        public string Guid { get; set; }
    }

    /// <summary>
    /// Popup that fetches a checklist report. If the checklist still has an action in the outbox,
    /// the download waits until that action is sent.
    /// </summary>
    class ChecklistReportDownloadViewModel : ActivityPopupViewModelBase
    {
        public int ChecklistID;
        public ChecklistExportSettings ChecklistPrintSettings;
        public string ReportURL { get; private set; }
        public string LocalFilePath { get; private set; }

        public string Filename { get; set; }

        public ChecklistReportDownloadViewModel(int checklistID, ChecklistExportSettings checklistPrintSettings) {
            ChecklistID = checklistID;
            ChecklistPrintSettings = checklistPrintSettings;
            ShowButton = false;
        }

        public override void Start() {
            IsBusy = true;
            // The handler subscribed here removes itself once the matching checklist is sent, so a
            // single send triggers only one download.
            if (Outbox<ChecklistAction>.Instance.ContainsAction(ChecklistID)) {
                HeaderLabel = L.T("Saving checklist");
                Outbox<ChecklistAction>.Instance.Sent += Outbox_Sent;
            } else {
                DownloadReport();
            }
        }

        private void Outbox_Sent(object sender, ChecklistAction action) {
            // Sends for other checklists are ignored, and the popup keeps waiting.
            if (action.Data.ID == ChecklistID) {
                Outbox<ChecklistAction>.Instance.Sent -= Outbox_Sent;
                DownloadReport();
            }
        }

        /// <summary>
        /// Async void, so exceptions are caught inside and shown in the popup rather than thrown to
        /// the caller.
        /// </summary>
        private async void DownloadReport() {
            HeaderLabel = L.T("Preparing report");

            try {
                var printService = await WS.GetPrintService();
                var result = await printService.PrintChecklistAsync(ChecklistID, ChecklistPrintSettings);
                string url = result.Value;

                if (!string.IsNullOrWhiteSpace(url)) {
                    // The filename is the last URL segment with %20 turned into spaces, so
                    // ".../My%20Report.pdf" becomes "My Report.pdf".
                    Filename = url.Substring(url.LastIndexOf('/') + 1).Replace("%20", " ");
                    ReportURL = url;
                    // The close event is dispatched on the main thread and only for a non-empty
                    // URL. An empty URL leaves the popup open with IsBusy cleared.
                    Device.BeginInvokeOnMainThread(() => {
                        DispatchClosedEvent(ClosedEvent.OK);
                    });
                }

                IsBusy = false;
            } catch (Exception e) {
                ShowErrorMessage(title: L.T("Could not download report."), exception: e);
            }
        }
    }
}
