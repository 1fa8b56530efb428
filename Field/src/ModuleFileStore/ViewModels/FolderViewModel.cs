/*
 * Lists one file-store folder, by default the root of the folder type's cache, as grouped Folders
 * and Files sections with a footer that counts them. The constructor loads the folder cache on a
 * background task. Its CacheChanged event runs SetFolderData, which creates the folder's file
 * cache once, subscribes to it and starts its update. The file cache's own CacheChanged then
 * rebuilds the list. UpdateBusy sets the no-data state and shows an updating footer while either
 * cache is updating, or the counts otherwise. DisposeViewModel detaches every cache and offline
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    class FolderViewModel : FolderViewModelBase
    {
        /// <summary>
        /// Footer counts. They are set when the list is built and recomputed from the searched
        /// groups in SetStatusText.
        /// </summary>
        int fileCount;
        int folderCount;

        /// <summary>
        /// FileCache stays null until SetFolderData runs with a folder, so every use of it is
        /// null-conditional.
        /// </summary>
        FolderCache FolderCache;
        FileCache FileCache;

        public APP_FileStoreFolder Folder { get; set; }

        public APP_FileStoreFolderTypeEnum Type { get; }

        public override bool IsSelectedForOffline
            => Folder != null && FileOfflineManager.Instance.IsSelected(Folder, true);

        public override bool ShowOfflineButton
            => !IsRoot && Folder?.ID > 0;

        public override bool ChangeOfflineStatusEnabled
            => Folder != null && !FileOfflineManager.IsTransitivelySelectedForOffline(Folder);

        public override APP_FileStoreFolderTypeEnum FolderType => Type;

        /// <summary>
        /// A null Folder gives 0 here, not null.
        /// </summary>
        public override int? ContainerID => Folder?.ID ?? 0;

        public override string ContainerName => Folder?.GetName(FolderType);

        public override string Description
            => $"Folder={Folder?.Name} ID={Folder?.ID} Type={Type}";

        public override List<GalleryItem> GalleryItems
            => FileStoreUtilities.GetGalleryItems(FileCache);

        /// <summary>
        /// Only an explicit CanReadFiles of false produces the message; a null Folder gives none.
        /// </summary>
        string NoAccessText
            => Folder?.CanReadFiles == false ? L.T("You do not have access to the files in this folder.") : null;

        public FolderViewModel(APP_FileStoreFolderTypeEnum type, APP_FileStoreFolder folder = null)
        {
            Type = type;
            FolderCache = ProjectCache.Instance.GetFileStoreFolderCache(type);
            Folder = folder ?? FolderCache.RootFolder;
            // A folder passed in with the root's ID also counts as root.
            IsRoot = folder == null || folder?.ID == FolderCache.RootFolder?.ID;
            GroupItems = true;
            OrderBy = SortType.Ascending;
            SetPageTitle();
            // Handlers are attached before Update starts the background load, so a CacheChanged it
            // raises is not missed.
            FolderCache.CacheChanged += FolderCache_CacheChanged;
            FolderCache.Failed += FolderCache_Failed;
            Update(true);
            // If data is already loaded, the list is built now instead of waiting for
            // CacheChanged.
            if (FolderCache.DataLoaded)
                SetFolderData();
            UpdateBusy();
            FileOfflineManager.Instance.Changed += Offline_Changed;
        }

        void SetPageTitle()
        {
            // The root page uses the type's display name and other pages use the folder's Name.
            // For file folder types the root also gets the endpoint appended, so a title "X" with
            // endpoint "E" becomes "X (E)".
            string title = Folder.GetName(Type);
            if (Folder != null && !IsRoot)
                title = Folder.Name;
            if (IsRoot && !string.IsNullOrEmpty(Common.Models.UserData.EndPoint) && Type.IsFileFolder())
                // Show the endpoint to differentiate between Demo and Field, because users are used to Field fiels
                title = title + " (" + Common.Models.UserData.EndPoint + ")";

            PageTitle = title;
        }

        void Offline_Changed(object sender, int? e)
        {
            UpdateStatus();
        }

        public override void UpdateStatus()
        {
            base.UpdateStatus();
            // SearchedItems stays null until the list has been filtered, and the footer counts
            // wait until then.
            if (SearchedItems == null)
                return;
            SetStatusText();
        }

        /// <summary>
        /// Removes the folder from offline storage if it is selected, otherwise adds it, and tracks
        /// either choice.
        /// </summary>
        public override void ToggleOffline()
        {
            if (Folder != null)
            {
                if (IsSelectedForOffline)
                {
                    FileOfflineManager.Instance.Remove(Folder, false);
                    Analytics.TrackEvent("FileFolder", "RemoveFromDevice", "FolderPage");
                }
                else
                {
                    FileOfflineManager.Instance.Add(Folder);
                    Analytics.TrackEvent("FileFolder", "Download", "FolderPage");
                }
            }
        }

        public override bool CanAddFile()
        {
            if (Folder == null)
                return false;
            if (!Folder.CanWriteFiles)
            {
                Navigation.DisplayAlert(L.T("No permissions"), L.T("You do not have permissions to add files to this folder. Ask your project administrator to gain access."), L.T("OK"));
                return false;
            }
            return true;
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            // Calls are dropped while IsBusy. The cache updates run on a thread-pool task, and
            // UpdateBusy is marshalled back to the main thread afterwards.
            if (IsBusy)
                return;
            Task.Run(() =>
            {
                FolderCache.Update(loadFromCache, true);
                // Before SetFolderData has created FileCache, only the folder cache is refreshed.
                FileCache?.Update(loadFromCache, true);
                // Pull-to-refresh passes resetOffline true; the refresh command and the
                // constructor pass false.
                FileOfflineManager.Instance.Fire(resetOffline);
                Device.BeginInvokeOnMainThread(UpdateBusy);
            });
        }

        void FileCache_CacheChanged(object sender, EventArgs e)
        {
            UpdateBusy();
            SetListData();
        }

        void SetFolderData()
        {
            if (Folder == null)
                Folder = FolderCache.RootFolder;
            if (!IsRoot)
                PageTitle = Folder?.Name;

            // The file cache is created once per view model, and later folder-cache changes reuse
            // it.
            if (FileCache == null && Folder != null)
            {
                FileCache = ProjectCache.Instance.GetFileStoreFileCache(Folder);
                FileCache.CacheChanged += FileCache_CacheChanged;
                FileCache.Update(true, true);
            }

            UpdateBusy();
            SetListData();
        }

        void SetListData()
        {
            ObservableCollection<ItemGroup> list = new ObservableCollection<ItemGroup>();
            // Without subfolders, Android still gets an empty Folders group and other platforms
            // get none. The Files section follows the same rule.
            if ((IsRoot || Folder != null) && FolderCache.HasSubFolders(Folder))
            {
                List<FileStoreListItem> folderList = FolderCache.GetSubFolders(Folder, false, false).Select(file => FileStoreListItem.From(file, Type)).ToList();
                var folderGroup = new ItemGroup(folderList) { Name = L.T("Folders") };
                list.Add(folderGroup);
                folderCount = folderList?.Count ?? 0;
            }
            else
                if (Device.RuntimePlatform == Device.Android)
                list.Add(new ItemGroup() { Name = L.T("Folders") });

            // Files are listed only when the folder allows reading. Otherwise, or when no files
            // are cached, only Android gets an empty Files group.
            if (Folder?.CanReadFiles ?? false)
            {
                if (FileCache?.Files?.Any() == true)
                {
                    FileCache.UpdateDetails();
                    List<FileStoreListItem> searchedFiles = FileCache.Files?.Select(file => FileStoreListItem.From(file, Type))?.ToList();
                    var fileGroup = new ItemGroup(searchedFiles) { Name = L.T("Files") };
                    fileCount = searchedFiles?.Count ?? 0;
                    list.Add(fileGroup);
                }
                else
                    if (Device.RuntimePlatform == Device.Android)
                    list.Add(new ItemGroup() { Name = L.T("Files") });
            }
            else
                if (Device.RuntimePlatform == Device.Android)
                list.Add(new ItemGroup() { Name = L.T("Files") });

            GroupedItems = list;
            UpdateBusy();
        }

        void UpdateBusy()
        {
            // NoData holds when there is no folder, or when the folder has neither cached files
            // nor subfolders.
            NoData = 
                Folder == null || 
                (!(FileCache?.Files?.Any() == true) &&
                !FolderCache.HasSubFolders(Folder));
            base.UpdateNoData(FolderCache, true, L.T("No files"), NoAccessText, true);

            // Updating is read through ICache. While either cache is updating, the footer shows
            // "Updating..." instead of counts.
            if ((((ICache)FileCache)?.Updating == true || ((ICache)FolderCache)?.Updating == true))
            {
                FooterText = L.T("Updating") + "...";
                FooterDetailText = null;
            }
            else
            {
                SetStatusText();
            }
        }

        /// <summary>
        /// Counts come from the searched groups, so they follow the current filter. With one group,
        /// its Name decides whether it holds folders or files. With two, the first is folders and
        /// the second files, in the order SetListData adds them. Any other count keeps the previous
        /// values. A Folders group of 3 and a Files group of 4 give "3 folders, 4 files".
        /// </summary>
        void SetStatusText()
        {
            if (SearchedGroupedItems?.Count == 1)
            {
                if (SearchedGroupedItems[0].Name == L.T("Folders"))
                {
                    folderCount = SearchedGroupedItems[0].Count;
                    fileCount = 0;
                }
                else
                {
                    folderCount = 0;
                    fileCount = SearchedGroupedItems[0].Count;
                }
            }
            else if (SearchedGroupedItems?.Count == 2)
            {
                folderCount = SearchedGroupedItems[0].Count;
                fileCount = SearchedGroupedItems[1].Count;
            }
            FooterText = CalbedexUtil.Join(", ", folderCount > 0 ? Language.TranslateNumber(folderCount, "1 folder", "{0} folders") : null, fileCount > 0 ? Language.TranslateNumber(fileCount, "1 file", "{0} files") : null);
            FooterDetailText = NoAccessText;
        }

        void FolderCache_CacheChanged(object sender, EventArgs e)
        {
            SetFolderData();
        }

        /// <summary>
        /// A failed folder load only refreshes the no-data state and the footer.
        /// </summary>
        void FolderCache_Failed(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        public override void DisposeViewModel()
        {
            FolderCache.CacheChanged -= FolderCache_CacheChanged;
            FolderCache.Failed -= FolderCache_Failed;
            // The file cache handler exists only if SetFolderData created that cache.
            if (FileCache != null)
                FileCache.CacheChanged -= FileCache_CacheChanged;
            FileOfflineManager.Instance.Changed -= Offline_Changed;
        }
    }
}
