/*
 * Lists every file and folder the project keeps for offline use, with one group per enabled file
 * store area. SetListData reads the kept folder IDs, asset master IDs and list entries from
 * project settings and resolves each one against the folder and file caches. IDs that are no
 * longer found are skipped, and each hit becomes a FileStoreListItem row. The whole list is
 * rebuilt whenever the offline manager raises Changed. The constructor subscribes to that event
 * and DisposeViewModel releases it, so DisposeViewModel must run when the page goes. Update
 * rebuilds the list at once and then fires the offline manager on a worker thread.
 */
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using static Field.Services.WS;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Field.ModuleFileStore.ViewModels;

namespace Field.ModuleFileStore.ViewModels
{
    class OfflineFolderViewModel : FolderViewModelBase
    {
        /// <summary>
        /// Rows come from several folder types, so the page itself has none; each row carries its
        /// own type.
        /// </summary>
        public override APP_FileStoreFolderTypeEnum FolderType => APP_FileStoreFolderTypeEnum.Undefined;
        public override bool ShowRefreshButton => false;
        public override string Description => "OfflineFolder";

        /// <summary>
        /// Built from the file rows currently in GroupedItems, so it reflects the last SetListData.
        /// </summary>
        public override List<GalleryItem> GalleryItems => FileStoreUtilities.GetGalleryItems(GetFiles());

        public OfflineFolderViewModel()
        {
            PageTitle = L.T("Offline files");

            // Rows are shown under group headers, one per area or list.
            GroupItems = true;

            FileOfflineManager.Instance.Changed += Offline_Changed;
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            // The list is built at once from settings and the cache; the offline manager is fired
            // off the calling thread so the screen does not wait for it. The kept folders are
            // looked up in the folder caches, which a new start has not read from the store yet.
            if (loadFromCache)
                foreach (var type in new[] { APP_FileStoreFolderTypeEnum.Files, APP_FileStoreFolderTypeEnum.PublishedFiles, APP_FileStoreFolderTypeEnum.SharedFiles })
                    ProjectCache.Instance.GetFileStoreFolderCache(type).Poke(false);
            SetListData();

            Task.Run(() =>
            {
                // Fired with false, so the offline state is not reset here.
                FileOfflineManager.Instance.Fire(false);
            });
        }

        /// <summary>
        /// Groups are added in a fixed order: Files, PublishedFiles and SharedFiles, then one group
        /// per version set and one per distribution list. When there is no project, the list stays
        /// empty and the no-data text is shown.
        /// </summary>
        private void SetListData()
        {
            var groups = new System.Collections.ObjectModel.ObservableCollection<ItemGroup>();

            var project = ProjectCache.Instance.ProjectConfiguration.Project;

            if (project != null)
            {
                if (project.FilesEnabled) groups.Add(GetFolderGroup(APP_FileStoreFolderTypeEnum.Files));
                if (project.PublishedFilesEnabled) groups.Add(GetFolderGroup(APP_FileStoreFolderTypeEnum.PublishedFiles));
                if (project.SharedFilesEnabled) groups.Add(GetFolderGroup(APP_FileStoreFolderTypeEnum.SharedFiles));
                // Version sets and distribution lists can each yield several groups, so every
                // returned group is added.
                if (project.VersionSetsEnabled) GetListGroup(APP_FileStoreFolderTypeEnum.VersionSet).ForEach(groups.Add);
                if (project.DistributionListsEnabled) GetListGroup(APP_FileStoreFolderTypeEnum.DistributionList).ForEach(groups.Add);
            }

            // Replaced as a whole new collection rather than edited in place.
            GroupedItems = groups;

            UpdateBusy();
        }

        private ItemGroup GetFolderGroup(APP_FileStoreFolderTypeEnum type)
        {
            var folderItems = new List<FileStoreListItem>();

            // A kept folder ID whose folder is no longer in the cache is skipped without notice.
            foreach (var folderID in ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(type))
            {
                var folder = ProjectCache.Instance.GetFileStoreFolderCache(type).GetFolder(folderID);
                if (folder == null) continue;
                var item = FileStoreListItem.From(folder, type);
                folderItems.Add(item);
            }

            // Files kept on their own in this area, by asset master ID, follow the folders in the
            // same group.
            var tagItems = GetListItems(ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(type), type);

            var all = folderItems.Concat(tagItems);

            return new ItemGroup(all) { Name = type.GetRootFolderName() };
        }

        private List<ItemGroup> GetListGroup(APP_FileStoreFolderTypeEnum type)
        {
            // Settings entries pair a list ID with an asset master ID, and grouping on the first
            // gives one group per list. For example, (7,10), (7,11) and (9,12) give list 7 with
            // files 10 and 11 and list 9 with file 12.
            var lists = ProjectCache.Instance.Settings.GetOfflineFileStoreListFiles(type).GroupBy(g => g.Item1);

            var result = new List<ItemGroup>();

            foreach (var list in lists)
            {
                var listID = list.Key;
                var ids = list.Select(item => item.Item2).ToList();

                // The name is null when the list is no longer in its cache.
                var group = new ItemGroup(GetListItems(ids, type)) { Name = GetGroupName(type, listID) };

                result.Add(group);
            }

            return result;
        }

        private List<FileStoreListItem> GetListItems(List<int> assetMasterIDs, APP_FileStoreFolderTypeEnum type)
        {
            var result = new List<FileStoreListItem>();

            foreach (var id in assetMasterIDs)
            {
                var file = ProjectCache.Instance.GetFileStoreFileCache().Get(id, type);

                if (file == null) continue;

                // Refreshes the file's detail text before the factory copies it into the row.
                file.UpdateDetail();

                var item = FileStoreListItem.From(file, type);

                result.Add(item);
            }

            return result;
        }

        private string GetGroupName(APP_FileStoreFolderTypeEnum type, int listID)
        {
            switch (type)
            {
                case APP_FileStoreFolderTypeEnum.DistributionList:
                    return ProjectCache.Instance.FileStoreDistributionLists.Get(listID)?.Name;

                case APP_FileStoreFolderTypeEnum.VersionSet:
                    return ProjectCache.Instance.FileStoreVersionSets.Get(listID)?.Name;
            }

            // Folder types other than version sets and distribution lists have no list name.
            return null;
        }

        private List<APP_FileStoreFile> GetFiles()
        {
            var groups = GroupedItems;
            // Null before any list has been built.
            if (groups == null) return null;
            return groups.SelectMany(g => g).Where(item => item.Data is APP_FileStoreFile).Select(item => item.Data as APP_FileStoreFile).ToList();
        }

        private void UpdateBusy()
        {
            // NoData follows the built item count. Setting RefreshCommand to null means this page
            // offers no pull-to-refresh.
            NoData = GetItemCount() == 0;

            NoDataText = L.T("No files or folders");
            NoDataDetail = L.T("Files and folders can be made available offline so you always have access to them.");

            RefreshCommand = null;

            IsBusy = false;
            IsPullingToRefresh = false;
        }

        private void Offline_Changed(object sender, int? e)
        {
            // Rebuilds the rows so that newly kept or removed items appear, then lets the base
            // refresh its status.
            SetListData();
            UpdateStatus();
        }

        public override void DisposeViewModel()
        {
            FileOfflineManager.Instance.Changed -= Offline_Changed;
        }
    }
}
