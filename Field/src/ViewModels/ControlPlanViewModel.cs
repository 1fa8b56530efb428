/*
 * Holds one control plan, looked up by ID from the shared configuration cache, along with optional
 * context: a zone, a building, a room, an element or a set of item IDs. Each constructor stores
 * its context and then calls SetupViewModel. SetupViewModel wires the refresh commands, subscribes
 * to CacheChanged, and either reads the plan at once or starts a cache update when no plans are
 * loaded. Each cache change re-reads the plan, the title and the busy state. The context fields
 * are only stored here, for other code to read.
 */
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Field.ViewModels
{
    class ControlPlanViewModel : ViewModelBase
    {
        private string _ZoneName;
        public string ZoneName { get { return _ZoneName; } set { this._ZoneName = value; OnPropertyChanged(); } }

        private string _RoomExternalID;
        public string RoomExternalID { get { return _RoomExternalID; } set { this._RoomExternalID = value; OnPropertyChanged(); } }

        private APP_ControlPlan _ControlControlPlan;
        public APP_ControlPlan ControlPlan { get { return _ControlControlPlan; } set { this._ControlControlPlan = value; OnPropertyChanged(); } }

        private int ControlPlanID { get; set; }

        /// <summary>
        /// Plain public fields that raise no change notification, unlike the properties above.
        /// </summary>
        public int? LockedBuildingBaseID;
        public string LockedZoneName;
        public string ElementUniqueID;
        public bool ShowPlannedRegistrations;

        private List<int> _FilteredItemIDs;
        public List<int> FilteredItemIDs { get { return _FilteredItemIDs; } set { this._FilteredItemIDs = value; OnPropertyChanged(); } }

        /// <summary>
        /// False both when the plan list is null and when it is empty.
        /// </summary>
        private bool HasControlPlans => Cache.ControlPlans?.Any() == true;

        private ControlPlanConfigurationCache Cache => ProjectCache.Instance.ControlPlanConfiguration;

        public ControlPlanViewModel(int controlPlanID)
        {
            ControlPlanID = controlPlanID;
            SetupViewModel();
        }

        public ControlPlanViewModel(int controlPlanID, string zone, int? lockedBuildingBaseID, List<int> filteredItemIDs)
        {
            ControlPlanID = controlPlanID;
            LockedZoneName = zone;
            LockedBuildingBaseID = lockedBuildingBaseID;
            FilteredItemIDs = filteredItemIDs;
            // Every constructor that takes context turns on planned registrations; the ID-only
            // constructor leaves it false.
            ShowPlannedRegistrations = true;
            SetupViewModel();
        }

        public ControlPlanViewModel(int controlPlanID, int? lockedBuildingBaseID, string roomExternalID, List<int> filteredItemIDs)
        {
            ControlPlanID = controlPlanID;
            FilteredItemIDs = filteredItemIDs;
            RoomExternalID = roomExternalID;
            LockedBuildingBaseID = lockedBuildingBaseID;
            ShowPlannedRegistrations = true;
            SetupViewModel();
        }

        public ControlPlanViewModel(int controlPlanID, string elementUniqueID, List<int> filteredItemIDs)
        {
            ControlPlanID = controlPlanID;
            FilteredItemIDs = filteredItemIDs;
            ElementUniqueID = elementUniqueID;
            ShowPlannedRegistrations = true;
            SetupViewModel();
        }

        void SetupViewModel()
        {
            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() => Update(false));

            // Subscribed before an update may be started below, so that update's CacheChanged is
            // not missed.
            Cache.CacheChanged += Configuration_CacheChanged;

            if (HasControlPlans)
            {
                ControlPlan = Cache.GetControlPlan(ControlPlanID);
            }
            else if (!Cache.Updating)
            {
                Cache.Update(false, true, true);
            }

            UpdatePageTitle();
            UpdateStatus();
        }

        private void Configuration_CacheChanged(object sender, EventArgs e)
        {
            ControlPlan = Cache.GetControlPlan(ControlPlanID);
            UpdatePageTitle();
            UpdateStatus();
        }

        void UpdateStatus()
        {
            // Busy covers both a remote update and a local load. The pull flag is cleared only
            // once both have finished.
            IsBusy = Cache.Updating || Cache.LoadingLocalData;

            if (!IsBusy)
                IsPullingToRefresh = false;
        }

        void UpdatePageTitle()
        {
            PageTitle = ControlPlan?.Name;
            // The suffix uses ZoneName, e.g. "Plan A (Zone 1)". The constructors set
            // LockedZoneName, not ZoneName.
            if (!string.IsNullOrWhiteSpace(ZoneName))
                PageTitle += $" ({ZoneName})";
        }

        public void Update(bool loadFromCache = false)
        {
            Cache.Update(loadFromCache, true, true);
            UpdateStatus();
        }

        void PullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        public override void DisposeViewModel()
        {
            // Base cleanup runs first, then the handler is detached from the cache, which outlives
            // this view model.
            base.DisposeViewModel();
            Cache.CacheChanged -= Configuration_CacheChanged;
        }
    }
}
