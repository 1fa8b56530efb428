/*
 * Shows the files of one version set from a FileCache that ProjectCache supplies for that set. The
 * constructor subscribes to the cache's CacheChanged and the offline manager's Changed, starts an
 * update, and fills the list at once if the cache already holds data. DisposeViewModel removes
 * both handlers. Update refreshes the cache and fires the offline manager on a worker thread, then
 * returns to the main thread for the busy state; CacheChanged then rebuilds the rows. Offline
 * selection covers the whole set: it counts as selected only when it has files and every file is
 * selected, and ToggleOffline adds or removes them all.
 */
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Field.ModuleFileStore.Caching;
using Field.Caching;
using Field.ModuleFileStore.Utilities;

namespace Field.ModuleFileStore.ViewModels
{
    internal class VersionSetFolderViewModel : FolderViewModelBase
    {
        public APP_VersionSet VersionSet { get; set; }

        public override bool ShowOfflineButton => true;
        /// <summary>
        /// An empty or unloaded set never counts as selected, so toggling it takes the add branch,
        /// which finds no files to add.
        /// </summary>
        public override bool IsSelectedForOffline => cache?.Files?.Any() == true && cache.Files.All(FileOfflineManager.Instance.IsSelected);
        public override bool ChangeOfflineStatusEnabled => true;
        public override APP_FileStoreFolderTypeEnum FolderType => APP_FileStoreFolderTypeEnum.VersionSet;

        public override int? ContainerID => VersionSet?.ID;
        public override string ContainerName => VersionSet?.Name;

        private FileCache cache;
        /// <summary>
        /// Row count from the last SetListData; it is set only when the cache has files.
        /// </summary>
        private int fileCount;

        public override string Description => $@"DistributionList={VersionSet?.Name} ({VersionSet?.ID})";

        public override List<GalleryItem> GalleryItems => FileStoreUtilities.GetGalleryItems(cache);

        public VersionSetFolderViewModel(APP_VersionSet versionSet)
        {
            VersionSet = versionSet;
            PageTitle = versionSet.Name;

            cache = ProjectCache.Instance.GetFileStoreFileCache(versionSet);

            cache.CacheChanged += CacheChanged;

            Update(true);

            // Update runs in the background, so rows that are already cached are shown now instead
            // of waiting for CacheChanged.
            if (cache.DataLoaded)
            {
                SetListData();
            }

            UpdateBusy();

            FileOfflineManager.Instance.Changed += Offline_Changed;
        }

        private void Offline_Changed(object sender, int? e)
        {
            UpdateStatus();
        }

        private void UpdateBusy()
        {
            NoData = cache?.Files?.Any() != true;

            UpdateNoData(cache, true, L.T("No files"), null);

            FooterDetailText = null;
            FooterText = null;

            // While the cache is updating, the footer shows "Updating..." instead of the file
            // count.
            if (cache?.Updating == true)
            {
                FooterText = L.T("Updating") + "...";
            }
            else
            {
                FooterText = Language.TranslateNumber(fileCount, "1 file", "{0} files");
            }
        }

        public override void UpdateStatus()
        {
            base.UpdateStatus();

            // With no search results, the footer set by UpdateBusy is left as it is; otherwise it
            // shows how many files match.
            if (SearchedItems == null) return;

            FooterDetailText = null;
            FooterText = null;
            FooterText = Language.TranslateNumber(SearchedUngroupedItems.Count, "1 file", "{0} files");
        }

        private void CacheChanged(object sender, EventArgs e)
        {
            UpdateBusy();
            // UpdateBusy runs both before and after the rebuild, since SetListData calls it again
            // once fileCount is updated.
            SetListData();
        }

        private void SetListData()
        {
            var list = new List<FileStoreListItem>();

            if (cache?.Files?.Any() == true)
            {
                // Detail text is refreshed before the rows copy it.
                cache.UpdateDetails();
                list = cache.Files.Select(file => FileStoreListItem.From(file, APP_FileStoreFolderTypeEnum.VersionSet)).ToList();
                fileCount = list?.Count ?? 0;
            }

            SetCollectionFromList(list);
            UpdateBusy();
        }

        public override void ToggleOffline()
        {
            if (!IsSelectedForOffline)
            {
                cache.Files?.ForEach(FileOfflineManager.Instance.Add);
                Analytics.TrackEvent("VersionSetFolder", "Download", "FolderPage");
            }
            else
            {
                cache.Files?.ForEach(f => FileOfflineManager.Instance.Remove(f));
                Analytics.TrackEvent("VersionSetFolder", "RemoveFromDevice", "FolderPage");
            }
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            // Skipped while busy, so a new refresh does not start over one that is running.
            if (IsBusy) return;

            Task.Run(() =>
            {
                cache?.Update(loadFromCache, true);

                FileOfflineManager.Instance.Fire(resetOffline);

                // UpdateBusy sets bound properties, so it is sent back to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(UpdateBusy);
            });
        }

        public override void DisposeViewModel()
        {
            cache.CacheChanged -= CacheChanged;
            FileOfflineManager.Instance.Changed -= Offline_Changed;
        }
    }
}
