/*
 * Keeps file-store files downloaded to the device for offline use and reports each file's and
 * folder's offline status. Fire starts a background loop in which UpdateQueue asks the web service
 * for the latest log ID and for the updated files matching the selections held in project
 * settings, and DownloadQueue then fetches each queued file while on WiFi. The loop repeats until
 * a pass yields an empty queue. Add and Remove change the saved selections. The status methods
 * combine QueuedFiles, FailedItems, CurrentFile and the data cache, and Changed tells listeners
 * which ID changed.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.ModuleFileStore.Utilities;
using static Field.Services.WS;
using Field.Utilities;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Field.ModuleFileStore.Caching
{
    /// <summary>
    /// Reached through Instance; one instance holds the queue, failure list and log position for
    /// every caller.
    /// </summary>
    internal class FileOfflineManager
    {
        // Observers
        public event EventHandler<int?> Changed;
        /// <summary>
        /// Replaced wholesale by UpdateQueue on each pass rather than edited in place;
        /// DownloadQueue walks a copy of it.
        /// </summary>
        private List<Service.APP_FileStoreFile> QueuedFiles = new List<Service.APP_FileStoreFile>();
        /// <summary>
        /// Files whose download threw, matched by UploadID; UpdateQueue drops them from later
        /// queues until Fire(true) clears the list or Remove drops that file.
        /// </summary>
        private List<Service.APP_FileStoreFile> FailedItems = new List<Service.APP_FileStoreFile>();
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Last server log ID seen; -1 makes the next UpdateQueue fetch updated files for any log
        /// ID above -1, and Add and failures set it back to -1.
        /// </summary>
        private int currentLogID = -1;
        /// <summary>
        /// Set only while a single file is being downloaded, so IsDownloading can report it.
        /// </summary>
        private Service.APP_FileStoreFile CurrentFile = null;
        /// <summary>
        /// Reused for every drawing download in DownloadQueue.
        /// </summary>
        private HttpClient Client = new HttpClient();

        /// <summary>
        /// Does nothing when a run is already in progress, no project is loaded or no user is
        /// logged in; without internet it only calls Stop, which still raises Changed. With reset
        /// set, earlier failures are retried and the log check is forced to pass.
        /// </summary>
        public void Fire(bool reset = false)
        {
            if (IsBusy || ProjectCache.Instance?.ProjectConfiguration?.Project == null || !UserData.IsLoggedIn) return;
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                Stop();
                return;
            }
            // Set before the task starts, so a second Fire made before the task runs returns at
            // the first check.
            IsBusy = true;
            if (reset)
            {
                FailedItems = new List<Service.APP_FileStoreFile>();
                currentLogID = -1;
            }
            // Not awaited, so Fire returns at once; the finally clears IsBusy whether the loop
            // ends normally or throws, while Clean runs only after a loop without an exception.
            Task.Run(async () =>
            {
                try
                {
                    await RecursiveUpdateAndDownload();
                    ProjectCache.Instance.GetFileStoreFileCache().Clean();
                }
                finally
                {
                    Stop();
                }
            });
        }
        /// <summary>
        /// Fills QueuedFiles for one pass; an empty result ends the loop in
        /// RecursiveUpdateAndDownload.
        /// </summary>
        private async Task UpdateQueue()
        {
            // Without settings or a login there is nothing to sync, so the log position is reset
            // and the queue emptied.
            if (ProjectCache.Instance?.Settings == null || !UserData.IsLoggedIn)
            {
                currentLogID = -1;
                QueuedFiles.Clear();
                return;
            }
            try
            {
                // Kolla loggID först
                int logID = (await global::Field.Services.WS.Field.FileStoreGetLatestLogIDAsync()).Value;
                // Example: with currentLogID 42, a server ID of 43 stores 43 and goes on to the
                // file request, while 42 empties the queue and returns without asking for files.
                if (logID > currentLogID)
                    currentLogID = logID;
                else
                {
                    QueuedFiles = new List<Service.APP_FileStoreFile>();
                    return;
                }
            }
            catch (Exception) { }
            try
            {
                Service.APP_FileStoreUpdatedFilesData info = GetOfflineFilesAndFoldersData();

                // Sends the cached files and all offline selections; the server answers with files
                // to fetch and files to drop.
                Service.APP_FileStoreUpdatedFiles updatedFiles = (await global::Field.Services.WS.Field.FileStoreGetUpdatedFiles3Async(info)).Value;
                // The project configuration is refreshed instead and the queue left empty, which
                // ends the current run.
                if (updatedFiles.MustUpdateProjectCache)
                {
                    QueuedFiles = new List<Service.APP_FileStoreFile>();
                    ProjectCache.Instance.ProjectConfiguration.Update(false, true, true);
                    return;
                }
                QueuedFiles = new List<Service.APP_FileStoreFile>(updatedFiles.UpdatedFiles ?? new List<Service.APP_FileStoreFile>());
                // Files the server reports as removed are dropped from the saved offline
                // selection.
                updatedFiles.RemovedFiles?.ForEach(ProjectCache.Instance.Settings.RemoveOfflineFile);
            }
            catch (Exception)
            {
                // Any failure here resets the log position so the next run asks for updated files
                // again instead of stopping at the log check.
                currentLogID = -1;
                QueuedFiles = new List<Service.APP_FileStoreFile>();
            }
            // Runs on every path that gets this far, so a file that failed earlier is not retried
            // until it leaves FailedItems.
            QueuedFiles.RemoveAll(q => FailedItems.Any(f => f.UploadID == q.UploadID));
        }
        /// <summary>
        /// Builds the request body: the cached files, the three enable flags, and, per enabled
        /// feature, the selected folder IDs with their subfolders and the individually chosen asset
        /// master IDs.
        /// </summary>
        private Service.APP_FileStoreUpdatedFilesData GetOfflineFilesAndFoldersData()
        {
            Service.APP_FileStoreUpdatedFilesData info = new Service.APP_FileStoreUpdatedFilesData
            {
                ExistingFiles = ProjectCache.Instance.GetFileStoreFileCache().GetExistingFiles(),
                FilesEnabled = ProjectCache.Instance.ProjectConfiguration.Project.FilesEnabled,
                SharedFilesEnabled = ProjectCache.Instance.ProjectConfiguration.Project.SharedFilesEnabled,
                PublishedFilesEnabled = ProjectCache.Instance.ProjectConfiguration.Project.PublishedFilesEnabled
            };

            // Kolla alla mappade mappar för att se om det har hänt något med deras filer.
            if (ProjectCache.Instance.ProjectConfiguration.Project.FilesEnabled)
            {
                info.FolderIDs = ProjectCache.Instance.GetFileStoreFolderCache(Service.APP_FileStoreFolderTypeEnum.Files).SelectedFolderAndSubFolderIDs
                    ?? new List<int>();
                info.AssetMasterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(Service.APP_FileStoreFolderTypeEnum.Files)?.ToList()
                    ?? new List<int>();
            }
            if (ProjectCache.Instance.ProjectConfiguration.Project.PublishedFilesEnabled)
            {
                info.PublishedFolderIDs = ProjectCache.Instance.GetFileStoreFolderCache(Service.APP_FileStoreFolderTypeEnum.PublishedFiles).SelectedFolderAndSubFolderIDs
                    ?? new List<int>();
                info.PublishedAssetMasterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(Service.APP_FileStoreFolderTypeEnum.PublishedFiles).ToList();
            }
            if (ProjectCache.Instance.ProjectConfiguration.Project.SharedFilesEnabled)
            {
                info.SharedFolderIDs = ProjectCache.Instance.GetFileStoreFolderCache(Service.APP_FileStoreFolderTypeEnum.SharedFiles).SelectedFolderAndSubFolderIDs
                    ?? new List<int>();
                info.SharedAssetMasterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(Service.APP_FileStoreFolderTypeEnum.SharedFiles).ToList();
            }
            if (ProjectCache.Instance.ProjectConfiguration.Project.DistributionListsEnabled)
            {
                info.DistributionListFiles = GetFileLists(Service.APP_FileStoreFolderTypeEnum.DistributionList);
            }
            if (ProjectCache.Instance.ProjectConfiguration.Project.VersionSetsEnabled)
            {
                info.VersionSetFiles = GetFileLists(Service.APP_FileStoreFolderTypeEnum.VersionSet);
            }
            return info;
        }

        /// <summary>
        /// Groups the saved list entries by ListID. Example: entries (list 3, asset 10), (list 3,
        /// asset 11) and (list 5, asset 10) give two lists, 3 with [10, 11] and 5 with [10].
        /// </summary>
        private List<Service.APP_FileStoreUpdatedFilesFileList> GetFileLists(Service.APP_FileStoreFolderTypeEnum type)
        {
            var fileLists = new List<Service.APP_FileStoreUpdatedFilesFileList>();

            var distributionLists = ProjectCache.Instance.Settings.GetOfflineFileStoreListFiles(type).GroupBy(f => f.ListID);
            foreach (var distributionList in distributionLists)
            {
                List<int> distributionListAssetMasterIDs = distributionList.Select(f => f.AssetMasterID).ToList();
                fileLists.Add(new Service.APP_FileStoreUpdatedFilesFileList()
                {
                    ListID = distributionList.Key,
                    AssetMasterIDs = distributionListAssetMasterIDs
                });
            }
            return fileLists;
        }

        /// <summary>
        /// After a full pass currentLogID matches the server, so the next UpdateQueue normally
        /// empties the queue and ends the recursion; it goes on only if the server log has moved on
        /// or currentLogID was reset.
        /// </summary>
        private async Task RecursiveUpdateAndDownload()
        {
            await UpdateQueue();
            if (QueuedFiles.Any())
            {
                await DownloadQueue();
                await RecursiveUpdateAndDownload();
            }
        }
        private async Task DownloadQueue()
        {
            // Iterates a copy, because QueuedFiles may be replaced while downloads are awaited.
            List<Service.APP_FileStoreFile> queue = QueuedFiles.ToList();
            foreach (Service.APP_FileStoreFile file in queue)
            {
                // Break if WiFi not available during download
                if (DependencyServiceFactory.AppUtils.GetConnection() != ConnectionType.Wifi || !UserData.IsLoggedIn)
                    break;
                // Changed is raised with the file's ID before and after each download attempt, so
                // listeners can show the Downloading state and then the result.
                CurrentFile = file;
                DispatchChanged(CurrentFile?.AssetMasterID);
                // Files already in the data cache or no longer selected are skipped without
                // touching CurrentFile again.
                if (!IgnoreFile(file))
                {
                    try
                    {
                        // A linked drawing is fetched before the file itself; an exception from
                        // either puts the file in FailedItems and the loop moves on to the next
                        // file.
                        if (file.DrawingID != null)
                            await OfflineUtilities.DownloadDrawingAsync(new BimDrawing(await ProjectCache.Instance.Bim.GetDrawing(file.DrawingID.Value, true)), Client);

                        await ProjectCache.Instance.GetFileStoreFileCache().DownloadAndAddAsync(file);
                    }
                    catch (Exception)
                    {
                        FailedItems.Add(file);
                    }
                    CurrentFile = null;
                    DispatchChanged(file.AssetMasterID);
                }
            }
        }
        /// <summary>
        /// A file is skipped when its DownloadURL2 is already cached. Distribution-list and
        /// version-set files count only when chosen one by one; others also count when their folder
        /// is in the selected folder tree.
        /// </summary>
        private bool IgnoreFile(Service.APP_FileStoreFile file)
        {
            if (DataCache.Instance.Contains(file.DownloadURL2))
                return true;

            bool isSelected = ProjectCache.Instance.Settings.ContainsOfflineFile(file);
            if (file.FolderType == Service.APP_FileStoreFolderTypeEnum.DistributionList || file.FolderType == Service.APP_FileStoreFolderTypeEnum.VersionSet)
                return !isSelected;

            bool isInSelectedFolder = ProjectCache.Instance.GetFileStoreFolderCache(file.FolderType).SelectedFolderAndSubFolderIDs.Contains(file.FolderID);
            if (!isSelected && !isInSelectedFolder)
                return true;

            return false;
        }
        /// <summary>
        /// Clears the busy and current-file state and raises Changed with no ID, telling listeners
        /// to refresh everything.
        /// </summary>
        private void Stop()
        {
            IsBusy = false;
            CurrentFile = null;
            DispatchChanged();
        }
        /// <summary>
        /// Removing first with willAdd set avoids a duplicate settings entry and clears any earlier
        /// failure while leaving the cached file in place; the log reset makes the next Fire query
        /// the server for this file.
        /// </summary>
        public void Add(Service.APP_FileStoreFile file)
        {
            Remove(file, true);
            ProjectCache.Instance.Settings.AddOfflineFile(file);
            ProjectCache.Instance.Settings.Save();

            currentLogID = -1;

            DispatchChanged(file.AssetMasterID);
        }
        /// <summary>
        /// After recording the folder, files and folders already covered by a selected parent
        /// folder are dropped from the explicit lists before saving.
        /// </summary>
        public void Add(Service.APP_FileStoreFolder folder)
        {
            var folderType = folder.FolderType;

            Remove(folder, true);
            ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(folderType).Add(folder.ID);
            RemoveTransitivelySelectedForOffline(folderType);
            ProjectCache.Instance.Settings.Save();
            ProjectCache.Instance.GetFileStoreFolderCache(folderType).SetSelectedFoldersChanged();

            currentLogID = -1;

            DispatchChanged(folder.ID);
        }
        /// <summary>
        /// With willAdd the file only leaves the saved selection and FailedItems; otherwise its
        /// cached copy is deleted, settings are saved and Changed is raised.
        /// </summary>
        public void Remove(Service.APP_FileStoreFile file, bool willAdd = false)
        {
            ProjectCache.Instance.Settings.RemoveOfflineFile(file);
            if (!willAdd)
            {
                ProjectCache.Instance.GetFileStoreFileCache().Remove(file);
                ProjectCache.Instance.Settings.Save();
                DispatchChanged(file.AssetMasterID);
            }
            FailedItems.RemoveAll(f => f.UploadID == file.UploadID);
        }
        /// <summary>
        /// With willAdd only the folder ID is removed and nothing is saved, leaving the caller to
        /// save; otherwise the folder's cached files are removed and the cache cleaned.
        /// </summary>
        public void Remove(Service.APP_FileStoreFolder folder, bool willAdd = false)
        {
            Service.APP_FileStoreFolderTypeEnum folderType = folder.FolderType;

            ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(folderType).RemoveAll(x => x == folder.ID);
            if (!willAdd)
            {
                ProjectCache.Instance.GetFileStoreFileCache().Remove(folder);
                ProjectCache.Instance.GetFileStoreFileCache().Clean();
                ProjectCache.Instance.Settings.Save();
            }
            ProjectCache.Instance.GetFileStoreFolderCache(folderType).SetSelectedFoldersChanged();
            DispatchChanged(folder.ID);
        }
        /// <summary>
        /// Works on snapshots taken with ToList, because the Remove calls change the lists being
        /// read; Remove runs with willAdd, so the caller saves.
        /// </summary>
        private void RemoveTransitivelySelectedForOffline(Service.APP_FileStoreFolderTypeEnum type)
        {
            var assetMasterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(type).ToList();
            var folders = ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(type).ToList();

            foreach (var assetMasterID in assetMasterIDs)
            {
                var file = ProjectCache.Instance.GetFileStoreFileCache().Get(assetMasterID, type);
                if (IsTransitivelySelectedForOffline(file))
                    Remove(file, true);
            }
            foreach (var id in folders)
            {
                var folder = ProjectCache.Instance.GetFileStoreFolderCache(type).GetFolder(id);
                if (IsTransitivelySelectedForOffline(folder))
                    Remove(folder, true);
            }
        }
        //Den används för att veta om filen eller mappen är transitivt mappad för offline
        public static bool IsTransitivelySelectedForOffline(Service.APP_FileStoreFile file, Service.APP_FileStoreFolderTypeEnum? typeOverride = null)
        {

            // Dependent files are copies of offline files, and should always be choosable for offline per default
            // in the moveToFolder and other functions.
            Service.APP_FileStoreFolderTypeEnum folderType = typeOverride ?? file?.FolderType ?? default;
            // List, version-set and dependent files are never counted as covered by a folder, so
            // they stay selectable on their own.
            if (file == null || folderType == Service.APP_FileStoreFolderTypeEnum.DistributionList || folderType == Service.APP_FileStoreFolderTypeEnum.VersionSet || folderType == Service.APP_FileStoreFolderTypeEnum.DependentFile)
                return false;

            Service.APP_FileStoreFolder folder = ProjectCache.Instance.GetFileStoreFolderCache(folderType).GetFolder(file.FolderID);
            // The file counts as transitively selected when any folder returned here is in the
            // saved folder list for its type.
            var parentFolders = ProjectCache.Instance.GetFileStoreFolderCache(folderType).GetParentFolders(folder, true);

            List<int> foldersSelectedForOffline = ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(folderType) ?? new List<int>();
            if (parentFolders.Any(f => foldersSelectedForOffline.Contains(f.ID)))
                return true;

            return false;
        }
        //För att veta om mappen är transitivt mappad för offline
        public static bool IsTransitivelySelectedForOffline(Service.APP_FileStoreFolder folder)
        {
            // A folder counts as transitively selected when any folder that GetParentFolders
            // returns for it with false is itself saved for offline.
            if (folder == null)
                return false;
            Service.APP_FileStoreFolderTypeEnum folderType = folder.FolderType;
            var parentFolders = ProjectCache.Instance.GetFileStoreFolderCache(folderType).GetParentFolders(folder, false);

            List<int> foldersSelectedForOffline = ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(folderType) ?? new List<int>();
            if (parentFolders.Any(f => foldersSelectedForOffline.Contains(f.ID)))
                return true;

            return false;
        }
        /// <summary>
        /// True when the file was chosen on its own or, for types that pass IsFileFolder, when its
        /// folder is in the selected folder tree.
        /// </summary>
        public bool IsSelected(Service.APP_FileStoreFile file)
        {
            if (file == null || ProjectCache.Instance?.Settings == null)
                return false;
            var type = file.FolderType;

            bool isSelected = ProjectCache.Instance.Settings.ContainsOfflineFile(file);

            if (type.IsFileFolder())
                return isSelected || ProjectCache.Instance.GetFileStoreFolderCache(type).SelectedFolderAndSubFolderIDs.Contains(file.FolderID);

            return isSelected;
        }
        /// <summary>
        /// With includeSubFolders, a folder under a selected folder also counts; without it only
        /// folders saved directly count.
        /// </summary>
        public bool IsSelected(Service.APP_FileStoreFolder folder, bool includeSubFolders)
        {
            if (folder == null)
                return false;

            int id = folder.ID;
            var type = folder.FolderType;

            if (includeSubFolders)
                return ProjectCache.Instance.GetFileStoreFolderCache(type).SelectedFolderAndSubFolderIDs?.Contains(id) ?? false;

            return ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(type)?.Contains(folder?.ID ?? 0) ?? false;
        }
        public bool Queued(int uploadID) => QueuedFiles.Any(f => f.UploadID == uploadID);
        public bool IsDownloading(int uploadID) => CurrentFile?.UploadID == uploadID;
        /// <summary>
        /// True when any queued file, or the file being downloaded, lies in this folder or its
        /// subfolders; with no current file the ID 0 is added to the list.
        /// </summary>
        public bool IsDownloading(Service.APP_FileStoreFolder folder)
        {
            List<int> fileFolderIDs = QueuedFiles.Select(f => f.FolderID).ToList();
            fileFolderIDs.Add(CurrentFile?.FolderID ?? 0);
            List<int> folderFolderIDs = ProjectCache.Instance.GetFileStoreFolderCache(folder.FolderType).GetSubFolderIDs(folder.ID, true, true);
            return fileFolderIDs.Intersect(folderFolderIDs).Any();
        }
        /// <summary>
        /// True when any failed file lies in this folder or one of its subfolders.
        /// </summary>
        public bool IsFailed(Service.APP_FileStoreFolder item)
        {
            List<int> subfolders = ProjectCache.Instance.GetFileStoreFolderCache(item.FolderType).GetSubFolderIDs(item.ID, true, true);
            return FailedItems.Any(f => subfolders.Contains(f.FolderID));
        }
        /// <summary>
        /// The checks run in priority order: Downloading before Done before Failed. Because the
        /// first check already required selection, any folder that passes them all returns
        /// SelectedForOffline.
        /// </summary>
        public OfflineStatus GetStatus(Service.APP_FileStoreFolder item)
        {
            if (!IsSelected(item, true))
                return OfflineStatus.None;
            if (IsDownloading(item))
                return OfflineStatus.Downloading;
            if (HasFolder(item))
                return OfflineStatus.Done;
            if (IsFailed(item))
                return OfflineStatus.Failed;
            if (IsSelected(item, true))
                return OfflineStatus.SelectedForOffline;
            return OfflineStatus.None;
        }
        /// <summary>
        /// Same order as for folders, with Queued between Failed and SelectedForOffline; a file
        /// that is cached but also in FailedItems shows Done.
        /// </summary>
        public OfflineStatus GetStatus(Service.APP_FileStoreFile item)
        {
            int uploadID = item.UploadID;
            if (!IsSelected(item))
                return OfflineStatus.None;
            if (IsDownloading(uploadID))
                return OfflineStatus.Downloading;
            if (HasFile(item))
                return OfflineStatus.Done;
            if (IsFailed(uploadID))
                return OfflineStatus.Failed;
            if (Queued(uploadID))
                return OfflineStatus.Queued;
            if (IsSelected(item))
                return OfflineStatus.SelectedForOffline;
            return OfflineStatus.None;
        }
        /// <summary>
        /// Returns null for a null file; otherwise the label depends on the status, the connection
        /// type and whether an older cached version exists.
        /// </summary>
        public OfflineStatusResult GetStatusDetails(Service.APP_FileStoreFile file)
        {
            if (file == null)
                return null;

            var s = GetStatus(file);
            var c = DependencyServiceFactory.AppUtils.GetConnection();
            var hasOldVersion = ProjectCache.Instance.GetFileStoreFileCache().HasOldVersion(file);
            OfflineStatusResult result = new OfflineStatusResult()
            {
                Icon = GetIcon(s),
                Status = s
            };
            switch (s)
            {
                case OfflineStatus.None:
                    result.Text = L.T("Not available offline");
                    break;
                case OfflineStatus.SelectedForOffline:
                    // SelectedForOffline and Queued get the same text, which depends only on
                    // whether the connection is WiFi.
                    result.Text = c == ConnectionType.Wifi ? L.T("Queued") : L.T("Waiting for WiFi...");
                    break;
                case OfflineStatus.Queued:
                    result.Text = c == ConnectionType.Wifi ? L.T("Queued") : L.T("Waiting for WiFi...");
                    break;
                case OfflineStatus.Failed:
                    result.Text = hasOldVersion ? L.T("Update failed") : L.T("Download failed");
                    break;
                case OfflineStatus.Done:
                    result.Text = L.T("Available offline");
                    break;
                case OfflineStatus.Downloading:
                    result.Text = hasOldVersion ? L.T("Updating file...") : L.T("Downloading file...");
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// For Queued the icon is gray only with no connection at all, while the text in
        /// GetStatusDetails already says it is waiting once the connection is not WiFi.
        /// </summary>
        public OfflineIcon GetIcon(OfflineStatus status)
        {
            ConnectionType connection = DependencyServiceFactory.AppUtils.GetConnection();
            switch (status)
            {
                case OfflineStatus.None:
                    return new OfflineIcon("");
                case OfflineStatus.SelectedForOffline:
                    return new OfflineIcon("RegistrationPendingGray.png");
                case OfflineStatus.Queued:
                    return new OfflineIcon(connection != ConnectionType.None ? "RegistrationPending.png" : "RegistrationPendingGray.png");
                case OfflineStatus.Failed:
                    return new OfflineIcon("RegistrationFailed.png");
                case OfflineStatus.Downloading:
                    return new OfflineIcon("RegistrationSending.png", true);
                case OfflineStatus.Done:
                    return new OfflineIcon("RegistrationOnDevice.png");
                default:
                    return new OfflineIcon("");
            }
        }
        /// <summary>
        /// Presence in the data cache under DownloadURL2 is what counts as downloaded, the same
        /// test IgnoreFile uses.
        /// </summary>
        public bool HasFile(Service.APP_FileStoreFile file) => DataCache.Instance.Contains(file.DownloadURL2);
        /// <summary>
        /// A folder flagged as containing files but with no cached file entries is not done; an
        /// empty folder with the flag unset counts as done, since All on an empty list is true.
        /// </summary>
        public bool HasFolder(Service.APP_FileStoreFolder folder)
        {
            Service.APP_FileStoreFolderTypeEnum folderType = folder.FolderType;
            List<int> subfolders = ProjectCache.Instance.GetFileStoreFolderCache(folderType).GetSubFolderIDs(folder.ID, true, true);
            var files = ProjectCache.Instance.GetFileStoreFileCache().GetFilesFromFolders(subfolders, folderType);
            if (folder.ContainsFiles && !files.Any())
                return false;
            return files.All(HasFile);
        }
        /// <summary>
        /// Failures are matched by UploadID, as in UpdateQueue and Remove.
        /// </summary>
        public bool IsFailed(int uploadID) => FailedItems.Any(f => f.UploadID == uploadID);
        /// <summary>
        /// A null ID means a general change rather than one item.
        /// </summary>
        private void DispatchChanged(int? id = null) => Changed?.Invoke(this, id);

        #region Singleton
        public FileOfflineManager() { }
        private static FileOfflineManager _instance;
        private static readonly object Locker = new object();
        /// <summary>
        /// Created lazily under a lock, so concurrent first calls get the same instance; the public
        /// constructor still allows separate instances with their own state.
        /// </summary>
        public static FileOfflineManager Instance
        {
            get
            {
                lock (Locker)
                    return _instance ?? (_instance = new FileOfflineManager());
            }
        }
        #endregion
        #region Debug
        /// <summary>
        /// Lists, for each folder type, the names of the individually saved files and folders,
        /// looked up in the file and folder caches.
        /// </summary>
        public string GetDebugOfflineFileInfo()
        {
            string msg = "";
            foreach (Service.APP_FileStoreFolderTypeEnum type in Enum.GetValues(typeof(Service.APP_FileStoreFolderTypeEnum)))
            {
                msg += type.ToString().ToUpper() + "\n";
                msg += "Files:\n";
                foreach (int id in ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(type))
                {
                    var file = ProjectCache.Instance.GetFileStoreFileCache().Get(id, type);
                    msg += file.Filename + "\n";
                }

                msg += "\nFolders:\n";
                foreach (int id in ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(type))
                {
                    var folder = ProjectCache.Instance.GetFileStoreFolderCache(type).GetFolder(id);
                    msg += folder.Name + "\n";
                }
                msg += "\n\n";
            }
            return msg;
        }

        #endregion
    }
}
