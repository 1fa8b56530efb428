/*
 * Shows the active control plans of one type as a selectable list, grouped by work package and
 * kept in step with the shared configuration cache. The constructor subscribes to the cache's
 * CacheChanged and StatusChanged events and builds the list once. Later cache changes rebuild the
 * groups, refresh the empty-state and footer text, and raise ItemsChanged. Refresh and
 * pull-to-refresh fire the registration outboxes first and then ask the cache to update.
 * DisposeViewModel must be called to detach the handlers from the long-lived cache.
 */
using Common.Caching;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using static Field.ModelExtensions;

namespace Field.ViewModels
{
    class ControlPlanFoldersViewModel : SelectItemViewModel
    {
        public event EventHandler ItemsChanged;

        public ControlPlanTypeEnum Type { get; private set; }
        /// <summary>
        /// Reads from the cache on every access, so two uses within one method can see different
        /// lists if the cache changes in between.
        /// </summary>
        private List<APP_ControlPlan> ControlPlans => ProjectCache.Instance.ControlPlanConfiguration.GetActiveControlPlans(Type);
        /// <summary>
        /// All returns true for an empty list, so the Count check is what makes an empty plan list
        /// give false.
        /// </summary>
        public bool CanCreateRegistrations => ControlPlans.All(plan => plan.CanCreateRegistrations) && ControlPlans.Count > 0;

        public ControlPlanFoldersViewModel(ControlPlanTypeEnum type)
        {
            IsPullToRefreshEnabled = true;
            ShowRefreshButton = true;
            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() => Update(false));

            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged += CacheChanged;
            ProjectCache.Instance.ControlPlanConfiguration.StatusChanged += StatusChanged;

            Type = type;
            switch (Type)
            {
                // Only these two types get a title here, and UpdateBusy throws
                // ArgumentOutOfRangeException for any other type.
                case ControlPlanTypeEnum.InspectionPlan: PageTitle = L.T("Inspection plans"); break;
                case ControlPlanTypeEnum.TestPlan: PageTitle = L.T("Test plans"); break;
            }

            SetupListItems();
        }

        private void SetupListItems()
        {
            // Groups by work package ID and names each group after its first plan's work package
            // name, so two packages with the same name stay separate groups. Items within a group
            // and the groups themselves are sorted by name after Pad10.
            var groups = ControlPlans
                .GroupBy(plan => plan.WorkPackageID)
                .Select(group =>
                {
                    var name = group.FirstOrDefault()?.WorkPackageName;
                    return new ItemGroup(group.Select(ToListItem).OrderBy(g => g.Name.Pad10())) { Name = name };
                })
                .OrderBy(g => g.Name.Pad10());

            SetCollectionFromList(groups);
        }

        private static ListItem ToListItem(APP_ControlPlan controlPlan)
        {
            return new ListItem
            {
                ID = controlPlan.ID,
                Data = controlPlan,
                Name = controlPlan.Name,
                Navigate = true
            };
        }

        private void UpdateBusy()
        {
            var any = ControlPlans.Any();

            NoData = !any;

            string modelPlan;
            switch (Type)
            {
                case ControlPlanTypeEnum.InspectionPlan: modelPlan = L.T("No inspection plans"); break;
                case ControlPlanTypeEnum.TestPlan: modelPlan = L.T("No test plans"); break;
                default: throw new ArgumentOutOfRangeException("Type");
            }

            var cache = ProjectCache.Instance.ControlPlanConfiguration;
            UpdateNoData(cache, false, modelPlan);
            TableFooterText = CalbedexUtil.GetUpdatedText(cache.Updating, cache.LastUpdated);
        }

        public void Update(bool loadFromCache = false, bool sparse = false)
        {
            // Outboxes are fired with true on a pull-to-refresh or a non-sparse update, and with
            // false only for a sparse update that is not a pull.
            Field.Utilities.RegistrationUtilities.FireAllOutboxes(IsPullingToRefresh || !sparse);

            ProjectCache.Instance.ControlPlanConfiguration.Update(loadFromCache, true, true);
            UpdateBusy();
        }

        void PullToRefresh()
        {
            // Set before Update so that the outbox call inside it sees that a pull is in progress.
            IsPullingToRefresh = true;
            Update();
        }

        private void CacheChanged(object sender, object e)
        {
            SetupListItems();
            UpdateBusy();

            // Raised with null event args, after the list and the status have both been refreshed.
            ItemsChanged?.Invoke(this, null);
        }

        private void StatusChanged(object sender, bool failed)
        {
            UpdateBusy();
        }

        public override void DisposeViewModel()
        {
            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged -= CacheChanged;
            ProjectCache.Instance.ControlPlanConfiguration.StatusChanged -= StatusChanged;
        }
    }
}
