/*
 * Caches file-store listings for one container (a folder, version set or distribution list) as
 * FileEntry rows in a local SQLite table, and decides which downloaded copies to keep.
 * LoadRemoteData asks the web service for the listing that matches FolderType. SetFiles stores the
 * result and reports completion. SaveToCache replaces the container's rows and LoadFromCache reads
 * them back. A row's LastTouched marks a file whose data was downloaded: Insert sets it when
 * GetOrDownload or DownloadAndAddAsync runs, Remove and Clean clear it, and GetExistingFiles and
 * Clean read it. Offline selections from the project settings decide whether Remove and Clean may
 * delete the data from DataCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using Common.Caching;
using Common.Extensions;
using Common.Utilities;
using Field.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Services;
using SQLite;
using Xamarin.Essentials;

namespace Field.ModuleFileStore.Caching
{
    /// <summary>
    /// Before use, FolderType and ContainerID must describe the container, because every
    /// per-container query and save filters on this pair.
    /// </summary>
    class FileCache : ProgramCacheBase
    {
        public APP_FileStoreFolderTypeEnum FolderType { get; set; }
        public int ContainerID { get; set; }
        /// <summary>
        /// Holds the last listing from the server or the cache, and is null after Reset;
        /// UpdateDetails treats null as an empty list.
        /// </summary>
        public List<APP_FileStoreFile> Files { get; set; }

        public FileCache(ExtendedSQLiteConnection database) : base(database)
        {
            // Each constructor chains here, so the FileEntry table is created before any query
            // runs.
            CreateTableLocked<FileEntry>();
        }

        public FileCache(ExtendedSQLiteConnection database, APP_FileStoreFolder folder) : this(database)
        {
            ContainerID = folder.ID;
            FolderType = folder.FolderType;
        }

        public FileCache(ExtendedSQLiteConnection database, APP_VersionSet versionSet) : this(database)
        {
            ContainerID = versionSet.ID;
            FolderType = APP_FileStoreFolderTypeEnum.VersionSet;
        }

        public FileCache(ExtendedSQLiteConnection database, APP_DistributionList distributionList) : this(database)
        {
            ContainerID = distributionList.ID;
            FolderType = APP_FileStoreFolderTypeEnum.DistributionList;
        }

        protected override void LoadRemoteData()
        {
            // Undefined, Drawings and any other type match no case, so no request is sent and
            // SetFiles is never called from here.
            switch (FolderType)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    WS.FileStore.BeginFileStoreGetFiles2(FolderType, ContainerID, LoadRemoteFailed, r => {
                        SetFiles(r.Value);
                    });
                    break;
                case APP_FileStoreFolderTypeEnum.DistributionList:
                    WS.FileStore.BeginFileStoreGetDistributionListFiles2(ContainerID, LoadRemoteFailed, r => {
                        SetFiles(r.Value);
                    });
                    break;
                case APP_FileStoreFolderTypeEnum.VersionSet:
                    WS.FileStore.BeginFileStoreGetVersionSetFiles(ContainerID, LoadRemoteFailed, r => {
                        SetFiles(r.Value);
                    });
                    break;
            }
        }

        /// <summary>
        /// The service callbacks land here; the list must be stored before FinishedUpdating, so
        /// whatever runs on completion sees the new Files.
        /// </summary>
        private void SetFiles(List<APP_FileStoreFile> files)
        {
            Files = files;
            FinishedUpdating(true);
        }

        protected override void SaveToCache()
        {
            // Replaces this container's rows in one Execute call. A LastTouched value survives
            // only for files whose AssetMasterID appears both in the old rows and in the new
            // Files. For example, if an old row for ID 7 had a LastTouched value and Files still
            // has ID 7, the new row keeps it; a file new to the listing gets none. ToDictionary
            // throws if two existing rows for the container share an AssetMasterID.
            Database.Execute(db => {
                // Get a list of the current entries
                List<FileEntry> currentEntries = db.Table<FileEntry>()
                    .Where(entry => entry.FolderType == (int) FolderType && entry.ContainerID == ContainerID)
                    .ToList();

                // Put that list into a dictionary, so they can be looked up quickly by the AssetMasterID
                Dictionary<int, FileEntry> existingEntryDictionary = currentEntries.ToDictionary(entry => entry.AssetMasterID);

                // Go thought the list of new files
                List<FileEntry> entries = Files
                    .Select(@file => {
                        // Turn each file in to a temporary entry
                        FileEntry newEntry = new FileEntry(@file);

                        // Copy the date LastTouched from the old entry if one exist
                        if (existingEntryDictionary.TryGetValue(@file.AssetMasterID, out FileEntry existingEntry))
                            newEntry.LastTouched = existingEntry.LastTouched;

                        // Entries are built before the delete below, because the delete removes
                        // the old LastTouched values they copy.
                        return newEntry;
                    })
                    .ToList();

                // Remove the current entries
                db.Table<FileEntry>().Delete(entry => entry.FolderType == (int) FolderType && entry.ContainerID == ContainerID);

                // Insert the new entries
                db.InsertAll(entries);
            });
        }

        public override void Reset()
        {
            base.Reset();
            Files = null;
        }

        public override void Clear()
        {
            // The predicate matches every row, so rows from all containers and folder types are
            // dropped, not just this container's.
            Database.Execute(db => db.Table<FileEntry>().Delete(x => true));
            Reset();
        }

        protected override bool LoadFromCache()
        {
            // Rows are stored in an ordered table, so an empty container gives false and the
            // caller must then rely on remote data.
            return Database.Execute(db => {
                Files = db.Table<FileEntry>()
                    .Where(x => x.FolderType == (int) FolderType && x.ContainerID == ContainerID)
                    .Select(x => x.Data)
                    .ToList();
                return Files.Any();
            });
        }

        public void UpdateDetails()
        {
            foreach (APP_FileStoreFile file in Files ?? new List<APP_FileStoreFile>())
                file.UpdateDetail();
        }

        /// <summary>
        /// lastTouched is the initial value. If copyLastTouched is true and a row with the same
        /// AssetMasterID, UploadID and folder type exists, the old value replaces it, even when the
        /// old value is null.
        /// </summary>
        public void Insert(APP_FileStoreFile file, bool copyLastTouched, DateTime? lastTouched = null)
        {
            // Turn the file into a database entry
            FileEntry newEntry = new FileEntry(file) {LastTouched = lastTouched};

            // If copyLastTouched is set to true, copy this fields value from the old entry
            if (copyLastTouched)
            {
                // GetEntry also matches UploadID, so a new upload of the same asset does not
                // inherit the old LastTouched.
                FileEntry oldEntry = GetEntry(file);
                // The lookup must run before the delete below, because that delete removes the row
                // it reads.
                if (oldEntry != null)
                    newEntry.LastTouched = oldEntry.LastTouched;
            }

            // Delete any other entries with the same AssetMasterID
            Database.Execute(db => db.Table<FileEntry>().Delete(f => f.AssetMasterID == file.AssetMasterID && f.FolderType == (int) file.FolderType));

            // Then insert it into the database
            Database.Execute(db => db.Insert(newEntry));
        }

        /// <summary>
        /// When onlyThisFolder is false, the search covers every container of this FolderType, not
        /// only ContainerID.
        /// </summary>
        public List<APP_FileStoreFile> GetSearchResults(string query, bool onlyThisFolder)
        {
            // If the query is empty, end here
            if (string.IsNullOrWhiteSpace(query))
                return new List<APP_FileStoreFile>();
            // The query is lower-cased before the Contains filter on SearchString.
            query = query.ToLower();

            return Database.Execute(db => db.Table<FileEntry>()
                .Where(f => f.FolderType == (int) FolderType)
                .Where(f => !onlyThisFolder || f.ContainerID == ContainerID)
                .Where(f => f.SearchString.Contains(query))
                .Select(f => f.Data)
                .ToList());
        }

        /// <summary>
        /// Only the first file the service returns is used, and a null Value gives null without
        /// touching the cache.
        /// </summary>
        public async Task<APP_FileStoreFile> GetRemote(int assetMasterID, APP_FileStoreFolderTypeEnum type)
        {
            // Get the specific file
            APP_FileStoreFile file = (await WS.FileStore.FileStoreGetFilesByMasterID2Async(type, new List<int> {assetMasterID})).Value?.FirstOrDefault();
            if (file == null)
                return null;

            // Removeand add it back into the cache
            Database.Execute(db => {
                // The delete matches every container of this type, so any row for this asset in
                // another folder of the same type is replaced by the single new row.
                db.Table<FileEntry>().Delete(f => f.AssetMasterID == assetMasterID && f.FolderType == (int) type);
                // The row is rebuilt from the fetched file, and LastTouched is not copied from the
                // deleted row.
                db.Insert(new FileEntry(file));
            });

            return file;
        }

        /// <summary>
        /// listID names the distribution list or version set. Only these two types have a by-ID
        /// lookup here, so every other type throws before any request is made.
        /// </summary>
        public async Task<APP_FileStoreFile> GetRemote(int assetMasterID, int listID, APP_FileStoreFolderTypeEnum type)
        {
            // Get the specific file
            APP_FileStoreFile file;
            switch (type)
            {
                case APP_FileStoreFolderTypeEnum.DistributionList:
                    file = (await WS.FileStore.FileStoreGetDistributionListFilesByMasterIDAsync(listID, new List<int> {assetMasterID})).Value?.FirstOrDefault();
                    break;
                case APP_FileStoreFolderTypeEnum.VersionSet:
                    file = (await WS.FileStore.FileStoreGetVersionSetFilesByMasterIDAsync(listID, new List<int> {assetMasterID})).Value?.FirstOrDefault();
                    break;
                case APP_FileStoreFolderTypeEnum.Files:
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                case APP_FileStoreFolderTypeEnum.Undefined:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }

            if (file == null)
                return null;

            // Removeand add it back into the cache
            Database.Execute(db => {
                db.Table<FileEntry>().Delete(f => f.AssetMasterID == assetMasterID && f.FolderType == (int) type);
                db.Insert(new FileEntry(file));
            });

            return file;
        }

        /// <summary>
        /// Returns the server copy only if its Version is strictly greater, for example local 3 and
        /// remote 4 returns the remote file, while remote 3 returns null. Either way the GetRemote
        /// call has already replaced the cached row.
        /// </summary>
        public async Task<APP_FileStoreFile> GetNewestFile(APP_FileStoreFile file)
        {
            APP_FileStoreFile remoteFile;
            switch (file.FolderType)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    remoteFile = await GetRemote(file.AssetMasterID, file.FolderType);
                    break;
                case APP_FileStoreFolderTypeEnum.DistributionList:
                case APP_FileStoreFolderTypeEnum.VersionSet:
                    // A missing ListID becomes 0 through GetValueOrDefault, and that is the ID
                    // sent to the service.
                    remoteFile = await GetRemote(file.AssetMasterID, file.ListID.GetValueOrDefault(), file.FolderType);
                    break;
                case APP_FileStoreFolderTypeEnum.Undefined:
                    remoteFile = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(file.FolderType));
            }

            // If remoteFile is null, the lifted comparison is false, so the result is null.
            if (remoteFile?.Version > file.Version)
                return remoteFile;
            return null;
        }

        public APP_FileStoreFile Get(int assetMasterID, APP_FileStoreFolderTypeEnum type)
        {
            return Database.Execute(db => db.Table<FileEntry>()
                .FirstOrDefault(f => f.AssetMasterID == assetMasterID && f.FolderType == (int) type)?
                .Data);
        }

        /// <summary>
        /// Drawing-linked files are looked up by DrawingID within the Drawings folder type.
        /// </summary>
        public APP_FileStoreFile Get(ViewDrawing drawing)
        {
            if (drawing is null)
                return null;

            return Database.Execute(db => db.Table<FileEntry>()
                .FirstOrDefault(f => f.DrawingID == drawing.ID && f.FolderType == (int) APP_FileStoreFolderTypeEnum.Drawings)?
                .Data);
        }

        public List<APP_FileStoreFile> GetFilesFromFolders(List<int> folderIDs, APP_FileStoreFolderTypeEnum type)
        {
            // folderIDs goes through BatchMap with a size of 50, and each query filters only on
            // the ids that BatchMap passes to it.
            return Database.Execute(db => folderIDs.BatchMap(50, ids => db.Table<FileEntry>()
                .Where(f => ids.Contains(f.ContainerID) && f.FolderType == (int) type)
                .Select(f => f.Data)
                .ToList()));
        }

        public List<APP_FileStoreFileReference> GetExistingFiles()
        {
            // The LastTouched filter and the projection run in SQLite. ToList then brings the rows
            // into memory, so the DataCache.Contains check can run in C#, which the query
            // translator could not handle.
            return Database.Execute(db => db.Table<FileEntry>()
                .Where(file => file.LastTouched != null)
                .Select(d => new
                    {d.AssetMasterID, d.UploadID, d.DownloadURL})
                .ToList()
                .Where(file => file.DownloadURL != null && DataCache.Instance.Contains(file.DownloadURL))
                .Select(file => new APP_FileStoreFileReference {AssetMasterID = file.AssetMasterID, UploadID = file.UploadID})
                .ToList());

        }

        /// <summary>
        /// Matching on UploadID as well as AssetMasterID and folder type means only the exact
        /// upload of this file is found.
        /// </summary>
        private FileEntry GetEntry(APP_FileStoreFile file)
        {
            return Database.Execute(db => db.Table<FileEntry>()
                .FirstOrDefault(f => f.AssetMasterID == file.AssetMasterID && f.UploadID == file.UploadID && f.FolderType == (int) file.FolderType));
        }

        /// <summary>
        /// The row is written with LastTouched set to now only after the download awaits, so a
        /// failed download leaves the cache row unchanged.
        /// </summary>
        public async Task<string> GetOrDownload(APP_FileStoreFile file)
        {
            await DataCache.Instance.GetOrDownload(file.GetURL());
            Insert(file, false, DateTime.Now);
            return DataCache.Instance.GetLocalFilePath(file.DownloadURL2);
        }

        public async Task DownloadAndAddAsync(APP_FileStoreFile file)
        {
            await DataCache.Instance.DownloadAndAddAsync(file.GetURL());
            Insert(file, false, DateTime.Now);
        }

        /// <summary>
        /// Clearing LastTouched first keeps the entry out of Clean and GetExistingFiles, even when
        /// the data itself is kept because it is selected for offline use.
        /// </summary>
        public void Remove(APP_FileStoreFile file)
        {
            // Remove the last touched date from the database so it doesn't get found when cleaning
            UpdateLastTouched(file, null);

            // Remove the actual file
            if (!IsSelectedForOffline(file))
                DataCache.Instance.Remove(file.DownloadURL2);
        }

        /// <summary>
        /// Builds the set of manually selected offline files of one type as (AssetMasterID,
        /// UploadID) references from cached rows. Files that have no cached row are not returned.
        /// </summary>
        private IEnumerable<APP_FileStoreFileReference> GetSelectedOfflineFiles(APP_FileStoreFolderTypeEnum type)
        {
            // Get all the files we should store
            List<int> masterIDs;
            switch (type)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    masterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreAssetMasterIDs(type);
                    break;
                case APP_FileStoreFolderTypeEnum.DistributionList:
                case APP_FileStoreFolderTypeEnum.VersionSet:
                    // For list types, the settings give tuples and only Item2 is used as the
                    // AssetMasterID.
                    masterIDs = ProjectCache.Instance.Settings.GetOfflineFileStoreListFiles(type).Select(f => f.Item2).ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }

            // Find the cached entries of those files
            return Database.Execute(db => db.Table<FileEntry>()
                .Where(f => f.FolderType == (int) type && masterIDs.Contains(f.AssetMasterID))
                ?.Select(f => new APP_FileStoreFileReference{AssetMasterID = f.AssetMasterID, UploadID = f.UploadID}));
        }

        /// <summary>
        /// Returns true at the first enabled folder type in which this exact upload is selected,
        /// either directly or transitively. Distribution list and version set flags fall back to
        /// false when there is no project.
        /// </summary>
        private bool IsSelectedForOffline(APP_FileStoreFile file)
        {
            ProjectItem project = ProjectCache.Instance.ProjectConfiguration.Project;
            bool distributionListsEnabled = ProjectCache.Instance.ProjectConfiguration.Project?.DistributionListsEnabled ?? false;
            bool versionSetsEnabled = ProjectCache.Instance.ProjectConfiguration.Project?.VersionSetsEnabled ?? false;
            return new List<(bool enabled, APP_FileStoreFolderTypeEnum type)>
            {
                (project.FilesEnabled, APP_FileStoreFolderTypeEnum.Files),
                (project.PublishedFilesEnabled, APP_FileStoreFolderTypeEnum.PublishedFiles),
                (project.SharedFilesEnabled, APP_FileStoreFolderTypeEnum.SharedFiles),
                (distributionListsEnabled, APP_FileStoreFolderTypeEnum.DistributionList),
                (versionSetsEnabled, APP_FileStoreFolderTypeEnum.VersionSet),
            }.Any(item => {
                // Don't even bother if it's not enabled
                if (!item.enabled)
                    return false;

                // Check if this specific reference have been manually selected for offline
                if (GetSelectedOfflineFiles(item.type).Any(f => f.UploadID == file.UploadID))
                    return true;

                // If the transitive parameter is true, then see if this file is of the same version as Files, PublishedFiles or SharedFiles
                if (FileOfflineManager.IsTransitivelySelectedForOffline(file, item.type))
                {
                    // For a transitive selection, the file counts only if the cache of that type
                    // holds the same AssetMasterID with the same UploadID and its data is already
                    // downloaded.
                    APP_FileStoreFile sameMasterIDFile = ProjectCache.Instance.GetFileStoreFileCache().Get(file.AssetMasterID, item.type);
                    if (sameMasterIDFile != null && sameMasterIDFile.UploadID == file.UploadID && DataCache.Instance.Contains(sameMasterIDFile.DownloadURL2))
                        return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Removes the data of every file in the folder and the subfolders that GetSubFolderIDs
        /// returns for it. Each file goes through Remove(file), so offline-selected files keep
        /// their data.
        /// </summary>
        public void Remove(APP_FileStoreFolder folder)
        {
            // Get all the files in this folder
            APP_FileStoreFolderTypeEnum folderType = folder.FolderType;
            List<int> subFolderIDs = ProjectCache.Instance.GetFileStoreFolderCache(folderType).GetSubFolderIDs(folder.ID, true, false);

            // Remove each of the files (check that they aren't selected for offline first)
            foreach (APP_FileStoreFile file in GetFilesFromFolders(subFolderIDs, folderType))
            {
                Remove(file);
            }
        }

        /// <summary>
        /// Does nothing when no row matches the file's AssetMasterID, UploadID and folder type.
        /// </summary>
        private void UpdateLastTouched(APP_FileStoreFile file, DateTime? date)
        {
            FileEntry entry = GetEntry(file);
            if (entry != null)
            {
                Database.Execute(db => {
                    entry.LastTouched = date;
                    db.Update(entry);
                });
            }
        }

        /// <summary>
        /// Matches on AssetMasterID and folder type but not on UploadID, so any downloaded copy of
        /// the asset counts, whichever upload it came from.
        /// </summary>
        public bool HasOldVersion(APP_FileStoreFile file)
        {
            var oldFile = Database.Execute(db => db.Table<FileEntry>().FirstOrDefault(f => f.AssetMasterID == file.AssetMasterID && f.FolderType == (int) file.FolderType));
            return oldFile != null && DataCache.Instance.Contains(oldFile.Data.DownloadURL2);
        }

        /// <summary>
        /// Walks the downloaded files from newest to oldest LastTouched and skips files selected
        /// for offline use. Only the newest files that are not selected keep their data.
        /// </summary>
        public void Clean()
        {
            // Find all entries that hasn't been selected for offline, and none of the files in any of the folders it appear in
            int downloadedFilesCount = 0;
            // The counter is incremented before the >= check, so nine files are kept. For example,
            // files 1 to 9 give counts 1 to 9 and stay, while the 10th gives 10 and is removed,
            // like every file after it.
            int maxDownloadedFilesCount = 10; // arbitrary number

            // Go through all the files, newest first
            foreach (FileEntry fileEntry in Database.Execute(db => db.Table<FileEntry>().Where(file => file.LastTouched != null).OrderByDescending(@file => @file.LastTouched)))
            {
                // If the file isn't stored offline, only save the newest X of them
                if (!IsSelectedForOffline(fileEntry.Data))
                {
                    // Increment the file counter
                    downloadedFilesCount++;

                    // If this file pushes us over the count, remove it
                    if (downloadedFilesCount >= maxDownloadedFilesCount)
                    {
                        // The data is deleted and LastTouched is cleared together, so later runs
                        // of Clean and GetExistingFiles no longer see the file.
                        DataCache.Instance.Remove(fileEntry.Data.DownloadURL2);
                        UpdateLastTouched(fileEntry.Data, null);
                    }
                }
            }
        }
    }
}
