/*
 * Lists the registrations made against one control plan item. It merges completed registrations
 * from a per-checklist-type cache, unsent registrations still waiting in the outbox and,
 * optionally, planned ones, then narrows them by zone. The constructor resolves the item's plan
 * and type, subscribes to the cache and the outbox, fires the outbox once, builds the filter and
 * header texts, and computes the status. Cache changes, outbox changes and outbox sends all lead
 * back to UpdateListData or Update, which rebuild the collection and the footer. DisposeViewModel
 * detaches every handler the constructor attached.
 */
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
using Field.Utilities;
using Field.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static Field.ModelExtensions;

namespace Field.ViewModels
{
    public class ControlPlanRegistrationListViewModel : ViewModelSearchable<ChecklistCompactItem>
    {
        /// <summary>
        /// Header and footer texts raise PropertyChanged on every set. The constructor fills the
        /// headers, and UpdateStatus fills the footers.
        /// </summary>
        private string _FooterText;
        public string FooterText { get { return _FooterText; } set { this._FooterText = value; OnPropertyChanged(); } }

        private string _FooterDetailText;
        public string FooterDetailText { get { return _FooterDetailText; } set { this._FooterDetailText = value; OnPropertyChanged(); } }

        private string _HeaderText;
        public string HeaderText { get { return _HeaderText; } set { this._HeaderText = value; OnPropertyChanged(); } }

        private string _HeaderDetailText1;
        public string HeaderDetailText1 { get { return _HeaderDetailText1; } set { this._HeaderDetailText1 = value; OnPropertyChanged(); } }

        private string _HeaderDetailText2;
        public string HeaderDetailText2 { get { return _HeaderDetailText2; } set { this._HeaderDetailText2 = value; OnPropertyChanged(); } }

        public string TypeName { get; private set; }
        public string Subject { get; private set; }
        /// <summary>
        /// Zero when the plan has no reflected checklist type, because of GetValueOrDefault. It
        /// also selects which registration list cache the constructor takes from ProjectCache.
        /// </summary>
        public int ReflectedChecklistTypeID { get; private set; }

        public string ZoneName { get; private set; }
        public APP_ControlPlanItem Item { get; }
        public int ControlPlanID { get; set; }
        public ControlPlanTypeEnum PlanType { get; set; }
        public bool CanCreateRegistrations { get; set; }

        private ControlPlanRegistrationListCache Cache;

        private bool ShowPlannedRegistrations;
        /// <summary>
        /// True only while the current item count is above zero.
        /// </summary>
        public bool DownloadEnabled => GetItemCount() > 0;
        public ControlPlanRegistrationFilter ControlPlanRegistrationFilter => Filter as ControlPlanRegistrationFilter;

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs p)
        {
            // Reacts only to a new non-null SearchedItems, which is when the footer count can
            // change.
            if (p.PropertyName == "SearchedItems" && SearchedItems != null)
            {
                UpdateStatus();
            }
        }

        public ControlPlanRegistrationListViewModel(int controlPlanItemID, string zoneName, int? filterLockedBuildingBaseID, string elementUniqueID, string roomExternalID, bool showPlannedRegistrations)
        {
            (var controlPlan, var controlPlanType, _, var item) = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(controlPlanItemID);
            PageTitle = item.ItemNumber;
            if (!string.IsNullOrWhiteSpace(zoneName))
                PageTitle += $" ({zoneName})";
            Item = item;

            TypeName = controlPlanType.Name;
            Subject = item.Subject;
            ReflectedChecklistTypeID = controlPlan.ReflectedChecklistTypeID.GetValueOrDefault();
            ZoneName = zoneName;
            ControlPlanID = controlPlan.ID;
            PlanType = controlPlan.PlanType;
            CanCreateRegistrations = controlPlan.CanCreateRegistrations;

            ShowPlannedRegistrations = showPlannedRegistrations;

            RefreshCommand = new ClickCommand(() => Update(false));
            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);
            Cache = ProjectCache.Instance.GetControlPlanRegistrationListCache(ReflectedChecklistTypeID);
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Changed += Outbox_Changed;
            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Sent += Outbox_Sent;

            // Sends pending registration actions once when the list opens; the argument is the
            // same forceResend flag that Update passes on.
            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Fire(false);

            ViewBuilding viewBuilding = null;

            // When a locked building ID is given but no building data is found, viewBuilding stays
            // null and the filter has no building.
            if (filterLockedBuildingBaseID.HasValue)
                viewBuilding = ProjectCache.Instance.Bim.GetBuildingData(filterLockedBuildingBaseID.Value)?.Building;

            // A null zone name leaves Zones null rather than a one-element sequence, and the item
            // ID always becomes a one-element sequence.
            Filter = new ControlPlanRegistrationFilter(controlPlan.PlanType)
            {
                PlanID = controlPlan.ID,
                ItemIDs = item.ID.LYield(),
                Zones = zoneName == null ? null : zoneName.LYield(),
                Building = viewBuilding,
                ElementUniqueID = elementUniqueID,
                RoomExternalID = roomExternalID
            };

            OrderBy = SortType.modified;
            OrderDirection = SortDirection.Descending;

            HeaderText = item.GetSubjectWithNumber();

            HeaderDetailText1 = CalbedexUtil.Join(" · ", new[] { controlPlanType.Name, controlPlan.Name });
            HeaderDetailText2 = zoneName;

            UpdateStatus();
            // Attached last, so the handler only sees changes made after construction.
            PropertyChanged += OnPropertyChanged;
        }

        public override void DisposeViewModel()
        {
            PropertyChanged -= OnPropertyChanged;
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Changed -= Outbox_Changed;
            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Sent -= Outbox_Sent;
        }

        private void Outbox_Changed(object sender, ControlPlanRegistrationAction e)
        {
            // The rebuild runs on a worker task. Only faults reach CalbedexUtil.ReportError, so an
            // exception there is reported rather than left unobserved.
            Task.Run(() =>
            {
                UpdateListData();
            })
            .ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void Outbox_Sent(object sender, ControlPlanRegistrationAction e)
        {
            // A send triggers a full Update, which reloads the cache and fires the outbox again,
            // rather than only rebuilding from the data already held.
            Update();
        }

        public void Update(bool loadFromCache = false, bool forceResend = false)
        {
            // Skipped while busy, so refresh requests made during a load do nothing.
            if (IsBusy)
                return;

            Cache.Update(loadFromCache, true);
            Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.Fire(forceResend);
            UpdateStatus();
        }

        private void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            // Pull-to-refresh is the only caller here that forces a resend of the outbox.
            Update(false, true);
        }

        public int GetCount(DrawingHierarchyItem item)
        {
            return DrawingUtilities.GetCount(SearchedItems as ObservableCollection<ChecklistCompactItem>, item, null);
        }

        private void Cache_CacheChanged(object sender, object e)
        {
            UpdateListData();
        }

        private void UpdateListData()
        {
            // Only outbox actions with ObjectID 0 whose ItemIDs contain the pipe-wrapped ID are
            // taken; for example, item 12 is searched as "|12|".
            var itemID = "|" + Item.ID.ToString() + "|";
            var actions = Outbox<ControlPlanRegistrationAction>.Instance.GetActions(a => a.ObjectID == 0 && a.ItemIDs.Contains(itemID));

            var list = Cache.GetRegistrations(Item.ID, ChecklistStatusEnum.Completed).ToList();
            // Outbox items are appended after the completed registrations. Their Modified is set
            // to the time they are built, so the descending modified order set in the constructor
            // shows them first.
            list.AddRange(actions.Select(x => new OutboxControlPlanRegistrationCompactItem(x)));

            if (ShowPlannedRegistrations)
            {
                list.AddRange(Cache.GetRegistrations(Item.ID, ChecklistStatusEnum.Planned));
            }

            if (!string.IsNullOrWhiteSpace(ZoneName))
            {
                // Only the first location's zones are checked. Whenever a zone is set,
                // registrations with null or empty Locations are removed.
                list.RemoveAll(registration => registration.Locations == null
                    || registration.Locations.Any() == false
                    || registration.Locations[0].Zones.Contains(ZoneName) == false);
            }

            // The collection is replaced before the status is computed, so the footer count
            // reflects the new list.
            SetCollectionFromList(list);
            UpdateStatus();
        }

        private void Cache_Failed(object sender, object e)
        {
            UpdateStatus();
        }

        protected override bool IncludeItem(string searchString, ChecklistCompactItem item)
        {
            // An item matches when the search words are found in its title or its detail.
            return CalbedexUtil.ContainsWords(searchString, item.Title, item.Detail);
        }

        protected override DateTime? GetOrderByDate(ChecklistCompactItem item)
        {
            return item.Modified;
        }

        private void UpdateStatus()
        {
            UpdateNoDataWithDefaultBehaviour(Cache, L.T("No registrations"));

            var count = GetItemCount();

            // When the filter has a description, it goes on its own line in parentheses after the
            // count, e.g. "3 registrations" then "(…)" below.
            var extraText = (this.Filter as ControlPlanRegistrationFilter)?.GetPrettyDescription();
            if (!string.IsNullOrEmpty(extraText)) extraText = "\n(" + extraText + ")";

            // The footers are set only once search results exist; before that, they keep their
            // previous values.
            if (SearchedItems != null)
            {
                // Picks the singular or plural form by count, e.g. 1 gives "1 registration" and 5
                // gives "5 registrations".
                FooterText = Language.TranslateNumber(count, "1 registration", "{0} registrations") + extraText;
                FooterDetailText = CalbedexUtil.GetUpdatedText(Cache.LastUpdated);
            }
        }

        public BimSelection GetSelection()
        {
            return ProjectCache.Instance.Settings.GetSelection();
        }

        public ActivityPopupViewModelBase GetOfflineDownloadViewModel()
        {
            return new DrawingOfflineDownloadViewModel
            {
                ControlPlanRegistrations = SearchedUngroupedItems?.ToList()
            };
        }
    }

    public class OutboxControlPlanRegistrationCompactItem : ChecklistCompactItem
    {
        /// <summary>
        /// Wraps a pending outbox action so it can sit in the same list as cached registrations. It
        /// is titled with "(new)", coloured as unsent and given Completed status.
        /// </summary>
        public OutboxControlPlanRegistrationCompactItem(ControlPlanRegistrationAction action)
        {
            Title = action.Name + " (" + L.T("new") + ")";
            Detail = action.Detail;
            // Set to the current time on every rebuild, which keeps outbox items at the top of the
            // descending modified order.
            Modified = DateTime.Now;
            StatusColor = FieldUtilities.UnsentColor;
            ID = action.ObjectID;
            Guid = action.ObjectGuid;
            ControlPlanID = action.ControlPlanID;
            ControlPlanItemIDs = action.GetItemsIDs();
            Status = ChecklistStatusEnum.Completed;
        }

        public string Guid { get; set; }
    }

}
