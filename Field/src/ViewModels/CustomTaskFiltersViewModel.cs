/*
 * Lists saved custom task filters, grouped by folder, from the shared task folder cache. The
 * constructor subscribes to the cache's CacheChanged and StatusChanged events and builds the
 * groups once. Cache changes rebuild the groups, and both events refresh the empty-state and
 * footer text. Refresh fires the registration outboxes before updating the cache, and
 * DisposeViewModel detaches both handlers.
 */
using Common.Caching;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using System.Collections.Generic;
using System.Linq;
using static Field.ModelExtensions;

namespace Field.ViewModels
{
    public class CustomTaskFiltersViewModel : SelectItemViewModel
    {
        TaskFolderCache Cache => ProjectCache.Instance.TaskFolder;

        public CustomTaskFiltersViewModel()
        {
            IsPullToRefreshEnabled = true;
            ShowRefreshButton = true;
            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() => Update(false));

            Cache.CacheChanged += CacheChanged;
            Cache.StatusChanged += StatusChanged;

            SetupListItems();
        }

        private void SetupListItems()
        {
            var groups = Cache.CustomFilterFolders.Select(folder =>
            {
                // A folder whose Filters is null still becomes a group, with no items. Folders
                // keep cache order, and filters are not sorted.
                IEnumerable<ListItem> list = folder.Filters?.Select(filter => new ListItem
                {
                    Name = filter.Name,
                    Data = filter,
                    Navigate = true
                });

                if (list == null)
                    list = new List<ListItem>();

                return new ItemGroup(list)
                {
                    Name = folder.Name,
                };
            });

            SetCollectionFromList(groups);
        }

        public void Update(bool loadFromCache = false, bool sparse = false)
        {
            // Outboxes are fired with true unless this is a sparse update that is not a
            // pull-to-refresh.
            Field.Utilities.RegistrationUtilities.FireAllOutboxes(IsPullingToRefresh || !sparse);

            Cache.Update(loadFromCache, true, true);
            UpdateBusy();
        }

        void PullToRefresh()
        {
            // Set before Update so the outbox call inside it sees that a pull is in progress.
            IsPullingToRefresh = true;
            Update();
        }

        private void CacheChanged(object sender, object e)
        {
            SetupListItems();
            UpdateBusy();
        }

        private void StatusChanged(object sender, bool failed)
        {
            UpdateBusy();
        }

        private void UpdateBusy()
        {
            // Counts folders, not filters, so folders that hold no filters still clear NoData.
            var any = Cache.CustomFilterFolders.Any();

            NoData = !any;

            UpdateNoData(Cache, false, L.T("No saved filters"));
            TableFooterText = CalbedexUtil.GetUpdatedText(Cache.Updating, Cache.LastUpdated);
        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= CacheChanged;
            Cache.StatusChanged -= StatusChanged;
        }
    }
}
