/*
 * Shows the files of one distribution list, fed by a per-list FileCache taken from ProjectCache.
 * The constructor subscribes to the cache's CacheChanged and to the shared FileOfflineManager's
 * Changed event, starts a background refresh, and fills the list at once if the cache already
 * holds data. Cache changes rebuild the item collection through SetListData, while offline changes
 * only refresh status and footer. The offline toggle adds or removes every cached file together,
 * so the folder counts as offline only when all its files are selected. DisposeViewModel must be
 * called to detach both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    internal class DistributionListFolderViewModel : FolderViewModelBase
    {
        public APP_DistributionList DistributionList { get; set; }

        private FileCache cache;

        /// <summary>
        /// Number of items built by the last SetListData that found files; UpdateBusy shows it in
        /// the footer whenever the cache is not updating.
        /// </summary>
        private int fileCount;

        public override bool ShowOfflineButton
            => true;

        /// <summary>
        /// True only when the cache has at least one file and every file is selected in
        /// FileOfflineManager; a missing or empty file list gives false, so ToggleOffline then
        /// takes the add branch.
        /// </summary>
        public override bool IsSelectedForOffline
            => cache?.Files?.Any() == true && (cache?.Files?.All(FileOfflineManager.Instance.IsSelected) ?? false);

        public override bool ChangeOfflineStatusEnabled
            => true;

        public override APP_FileStoreFolderTypeEnum FolderType
            => APP_FileStoreFolderTypeEnum.DistributionList;

        public override int? ContainerID
            => DistributionList?.ID;

        public override string ContainerName
            => DistributionList?.Name;

        public override string Description
            => $"DistributionList={DistributionList?.Name} ({DistributionList?.ID})";

        public override List<GalleryItem> GalleryItems
            => FileStoreUtilities.GetGalleryItems(cache);

        public DistributionListFolderViewModel(APP_DistributionList distributionList)
        {
            DistributionList = distributionList;
            PageTitle = distributionList.Name;

            cache = ProjectCache.Instance.GetFileStoreFileCache(distributionList);
            cache.CacheChanged += CacheChanged;

            // Update runs the cache refresh on a background thread, so data may not be there yet;
            // the DataLoaded check fills the list now when it is, and otherwise CacheChanged fills
            // it once loading finishes.
            Update(true);
            if (cache.DataLoaded)
                SetListData();

            UpdateBusy();

            FileOfflineManager.Instance.Changed += Offline_Changed;
        }

        private void Offline_Changed(object sender, int? e)
        {
            UpdateStatus();
        }

        private void UpdateBusy()
        {
            NoData = !(cache?.Files?.Any() == true);

            UpdateNoData(cache, true, L.T("No files"), updatingText: true);
            FooterDetailText = null;
            FooterText = null;

            // While the cache is updating the footer shows the updating text; otherwise it shows
            // the count through TranslateNumber, e.g. fileCount 3 picks the "{0} files" form and
            // gives "3 files".
            if (cache?.Updating ?? false)
            {
                FooterText = L.T("Updating") + "...";
            }
            else
            {
                FooterText = Language.TranslateNumber(fileCount, "1 file", "{0} files");
            }
        }

        /// <summary>
        /// Only while a search result exists does the footer switch to the number of ungrouped
        /// search hits; otherwise the footer set by UpdateBusy is left alone.
        /// </summary>
        public override void UpdateStatus()
        {
            base.UpdateStatus();

            if (SearchedItems == null)
                return;

            FooterDetailText = null;
            FooterText = null;

            FooterText = Language.TranslateNumber(SearchedUngroupedItems.Count, "1 file", "{0} files");
        }

        private void CacheChanged(object sender, EventArgs e)
        {
            UpdateBusy();
            SetListData();
        }

        private void SetListData()
        {
            var items = new List<FileStoreListItem>();

            if (cache?.Files?.Any() == true)
            {
                cache.UpdateDetails();
                // Each cached file becomes a list item tagged with the DistributionList folder
                // type; when there are no files the empty list is passed on, which clears the
                // shown collection.
                items = cache.Files?
                    .Select(file => FileStoreListItem.From(file, APP_FileStoreFolderTypeEnum.DistributionList))
                    .ToList();
                fileCount = items?.Count ?? 0;
            }

            SetCollectionFromList(items);
            UpdateBusy();
        }

        public override void ToggleOffline()
        {
            // If any file is not yet selected, all files are added, including ones already
            // selected; only when every file is selected are all of them removed.
            if (!IsSelectedForOffline)
            {
                cache.Files?.ForEach(FileOfflineManager.Instance.Add);
                Analytics.TrackEvent("DistributionListFolder", "Download", "FolderPage");
            }
            else
            {
                cache.Files?.ForEach(f => FileOfflineManager.Instance.Remove(f));
                Analytics.TrackEvent("DistributionListFolder", "RemoveFromDevice", "FolderPage");
            }
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            // A refresh is skipped while the view model is busy.
            if (IsBusy)
                return;

            // The cache update and the offline Fire run off the UI thread; UpdateBusy is sent back
            // to the main thread because it sets bound properties.
            Task.Run(() =>
            {
                cache?.Update(loadFromCache);
                FileOfflineManager.Instance.Fire(resetOffline);

                Device.BeginInvokeOnMainThread(UpdateBusy);
            });
        }

        /// <summary>
        /// FileOfflineManager is a shared instance, so without this unsubscription it would keep
        /// calling into this view model after the page is gone.
        /// </summary>
        public override void DisposeViewModel()
        {
            cache.CacheChanged -= CacheChanged;
            FileOfflineManager.Instance.Changed -= Offline_Changed;
        }
    }
}
