/*
 * Shows the project's version sets as a list of file-store items, fed by the shared
 * VersionSetCache. The constructor subscribes to the cache's change and status events and starts a
 * background refresh, so DisposeViewModel must be called to unsubscribe. Cache changes rebuild the
 * list through SetListData, while status changes only refresh the empty state and footer through
 * UpdateBusy.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Common.Caching;
using Common.Utilities;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    class VersionSetsFolderViewModel : FolderViewModelBase
    {
        public override APP_FileStoreFolderTypeEnum FolderType
        {
            get { return APP_FileStoreFolderTypeEnum.VersionSet; }
        }

        public override string Description
        {
            get { return "VersionSets"; }
        }

        /// <summary>
        /// Read from the project cache on every access rather than stored.
        /// </summary>
        private VersionSetCache Cache { get { return ProjectCache.Instance.FileStoreVersionSets; } }
        /// <summary>
        /// Row count from the last SetListData call, used only by the footer.
        /// </summary>
        private int versionSetsCount;

        #region Lifecycle

        public VersionSetsFolderViewModel()
        {
            this.Cache.CacheChanged += this.Cache_CacheChanged;
            this.Cache.StatusChanged += this.Cache_StatusChanged;
            this.PageTitle = L.T("Version sets");
            this.Update(true);
            // Data already in the cache is shown at once instead of waiting for a change event.
            if (this.Cache.DataLoaded)
            {
                this.SetListData();
            }

            this.UpdateBusy();
        }

        private void SetListData()
        {
            var versionSets = this.Cache.VersionSets;
            var lists = versionSets?.Select(ToListItem)?.ToList();
            this.versionSetsCount = lists?.Count ?? 0;

            this.SetCollectionFromList(lists);
            this.UpdateBusy();
        }

        private void UpdateBusy()
        {
            // NoData is true when the cache or its list is null, as well as when the list is
            // empty.
            this.NoData = this.Cache?.VersionSets?.Any() != true;
            this.UpdateNoData(this.Cache, true, L.T("No version sets"));

            this.FooterDetailText = null;
            this.FooterText = null;
            if (this.Cache?.Updating ?? false)
            {
                this.FooterText = L.T("Updating") + "...";
            }
            else
            {
                // While the cache is updating, the footer reads Updating...; otherwise it shows
                // the count. For example, 1 uses the singular template, 3 the plural template with
                // 3 filled in, and 0 leaves the footer empty.
                this.FooterText = this.versionSetsCount > 0 ? Language.TranslateNumber(this.versionSetsCount, "1 version set", "{0} version sets") : null;
            }
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            // No refresh starts while the view model is busy. The cache update runs on a worker
            // thread, and UpdateBusy is then marshalled back to the main thread.
            if (this.IsBusy) return;

            Task.Run(() =>
            {
                this.Cache.Update(loadFromCache);
                Device.BeginInvokeOnMainThread(this.UpdateBusy);
            });
        }

        public override void DisposeViewModel()
        {
            this.Cache.CacheChanged -= this.Cache_CacheChanged;
            this.Cache.StatusChanged -= this.Cache_StatusChanged;
        }

        #endregion

        #region Event handlers

        private void Cache_CacheChanged(object sender, EventArgs eventArgs)
        {
            this.SetListData();
        }

        /// <summary>
        /// The bool status argument is ignored; UpdateBusy reads the Updating state from the cache
        /// itself.
        /// </summary>
        private void Cache_StatusChanged(object sender, bool e)
        {
            this.UpdateBusy();
        }

        #endregion

        #region Utilities

        private FileStoreListItem ToListItem(APP_VersionSet list)
        {
            return new FileStoreListItem
            {
                Text = list.Name,
                Description = list.Description,
                Icon = "FileStoreVersionSet.png",
                Data = list,
                FolderType = APP_FileStoreFolderTypeEnum.VersionSet,
                IconTintColor = Color.Gray
            };
        }

        #endregion
    }
}
