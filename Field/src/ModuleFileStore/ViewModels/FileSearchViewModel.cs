/*
 * Runs a file-store search screen for one folder type and container. While the query is blank or
 * shorter than three characters, it shows the saved search history filtered by the typed text.
 * Otherwise UpdateSearch queries the web service when online, or the local file cache with a
 * limited-results notice when offline. For file folder types it then appends matching folders from
 * the folder cache. Results and the footer texts raise change notifications for the bound view.
 * The constructor subscribes to FileOfflineManager so result items refresh their status, and
 * DisposeViewModel must be called to detach that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using static Field.Services.WS;

namespace Field.ModuleFileStore.ViewModels
{
    class FileSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// ValidSearchQuery needs at least this many characters; shorter queries show history
        /// instead of searching.
        /// </summary>
        public const int MinimumNumberOfCharacters = 3;

        List<FileStoreListItem> _Results;
        string _FooterText;
        string _FooterDetailText;
        /// <summary>
        /// Files and Folders hold the raw hits of the last search. The footer counts and
        /// GetGalleryItems read them, so StartSearch resets both to empty lists before any search
        /// runs.
        /// </summary>
        List<APP_FileStoreFile> Files;
        List<APP_FileStoreFolder> Folders;
        /// <summary>
        /// Each UpdateSearch call increments this value. After its await, a call compares its
        /// captured value with this one and drops its result if a newer call has started meanwhile.
        /// </summary>
        int _SearchVersion;

        public string Query { get; set; }

        public APP_FileStoreFolderTypeEnum FolderType { get; private set; }

        public int ContainerID { get; private set; }

        public string ContainerName { get; set; }

        public List<FileStoreListItem> Results
        {
            get
            {
                return _Results;
            }
            set
            {
                _Results = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        public string FooterText
        {
            get
            {
                return _FooterText;
            }
            set
            {
                _FooterText = value;
                OnPropertyChanged(nameof(FooterText));
            }
        }

        public string FooterDetailText
        {
            get
            {
                return _FooterDetailText;
            }
            set
            {
                _FooterDetailText = value;
                OnPropertyChanged(nameof(FooterDetailText));
            }
        }

        /// <summary>
        /// Whitespace counts toward the length, so "ab " (three characters) is valid, while null or
        /// blank text never is.
        /// </summary>
        public bool ValidSearchQuery => !string.IsNullOrWhiteSpace(Query) && Query.Length >= MinimumNumberOfCharacters;

        /// <summary>
        /// ThisFolder limits searches to ContainerID; AllFolders searches everywhere in the folder
        /// type.
        /// </summary>
        public FolderMode Mode { get; set; }

        public FileSearchViewModel(APP_FileStoreFolderTypeEnum folderType, int containerID, string containerName)
        {
            FolderType = folderType;
            ContainerID = containerID;
            ContainerName = containerName;
            // StartSearch runs with the properties just set. Query is still unset here, so the
            // screen opens on the full history.
            StartSearch();
            FileOfflineManager.Instance.Changed += FileOfflineManager_Changed;
        }

        /// <summary>
        /// Resets the screen to a busy, empty state. If the query is not valid yet,
        /// ShowSearchHistory immediately replaces the empty results and clears IsBusy and the
        /// footer.
        /// </summary>
        public void StartSearch()
        {
            IsBusy = true;
            Results = new List<FileStoreListItem>();
            Files = new List<APP_FileStoreFile>();
            Folders = new List<APP_FileStoreFolder>();
            FooterText = L.T("Searching...");
            FooterDetailText = null;
            if (!ValidSearchQuery)
                ShowSearchHistory();
        }

        /// <summary>
        /// async void: exceptions outside the try are not observed by callers. Overlapping calls
        /// can finish out of order, and only the most recently started one sets Results.
        /// </summary>
        public async void UpdateSearch()
        {
            // Captured before any await so later checks can tell whether this call is still the
            // latest one.
            int version = ++_SearchVersion;
            if (!ValidSearchQuery)
            {
                ShowSearchHistory();
                return;
            }

            // Offline, the shared file cache is pointed at this view's folder type and container
            // before searching, so only locally cached files can match.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                FooterDetailText = L.T("The results are limited. Connect to the internet to get all results.");
                var cache = ProjectCache.Instance.GetFileStoreFileCache();
                cache.FolderType = FolderType;
                cache.ContainerID = ContainerID;
                Files = cache.GetSearchResults(Query, Mode == FolderMode.ThisFolder);
            }
            else
            {
                IsBusy = true;
                FooterText = L.T("Searching...");
                FooterDetailText = null;
                try
                {
                    // The last argument is true only in ThisFolder mode, which limits the server
                    // search to ContainerID.
                    var response = await global::Field.Services.WS.Field.FileStoreSearch2Async(Query, FolderType, ContainerID, Mode == FolderMode.ThisFolder);
                    // A newer search started during the await; leave its state untouched.
                    if (version != _SearchVersion)
                        return;
                    Files = response.Value.Files;
                }
                catch (Exception)
                {
                    // The same staleness check applies to failures, so an old error cannot
                    // overwrite a newer search's footer.
                    if (version != _SearchVersion)
                        return;
                    IsBusy = false;
                    FooterText = L.T("An error occurred");
                    return;
                }
            }

            // Each file becomes a list item; any folder matches are appended after all files.
            List<FileStoreListItem> results = Files.Select(file => CreateFileItem(file, FolderType)).ToList();

            if (FolderType.IsFileFolder())
            {
                // A null id asks the folder cache for matches in all folders. Folder matches come
                // from the local folder cache whether the device is online or not.
                int? id = Mode == FolderMode.ThisFolder ? ContainerID : default(int?);
                var cache = ProjectCache.Instance.GetFileStoreFolderCache(FolderType);
                Folders = cache.GetSearchResults(Query, id);
                results.AddRange(Folders.Select(folder => FileStoreListItem.From(folder, FolderType)));
            }

            Results = results;
            IsBusy = false;
            // For non-file folder types Folders keeps the empty list from StartSearch, so
            // folderCount is zero there.
            int fileCount = Files.Count;
            int folderCount = Folders.Count;
            // With 2 folders and 5 files the footer joins "2 folders" and "5 files" with ", ". A
            // zero count passes null for that part.
            if (Results.Any())
                FooterText = CalbedexUtil.Join(", ", folderCount > 0 ? Language.TranslateNumber(folderCount, "1 folder", "{0} folders") : null, fileCount > 0 ? Language.TranslateNumber(fileCount, "1 file", "{0} files") : null);
            else
                FooterText = L.T("No results");
        }

        /// <summary>
        /// Keeps the history entries that contain the query case-insensitively, skipping null
        /// entries. It shows them as history items with no footer and not busy.
        /// </summary>
        void ShowSearchHistory()
        {
            var strings = ProjectCache.Instance.Settings.FileStoreSearchHistory ?? new List<string>();
            // A null or empty query shows the whole stored history.
            if (Query?.Length > 0)
                strings = strings.Where(h => h?.ToLower().Contains(Query.ToLower()) ?? false).ToList();

            Results = strings.Select(CreateHistoryItem).ToList();
            IsBusy = false;
            FooterText = null;
        }
        
        /// <summary>
        /// Moves the trimmed query to the front and drops any case-insensitive duplicate, then
        /// keeps the 20 newest entries and saves the settings. For example, saving "Plans" over
        /// ["plans", "specs"] gives ["Plans", "specs"].
        /// </summary>
        public void SaveToSearchHistory()
        {
            if (!ValidSearchQuery)
                return;
            var history = ProjectCache.Instance.Settings.FileStoreSearchHistory ?? new List<string>();
            string query = Query.Trim();
            history.RemoveAll(q => q.ToLower() == query.ToLower());

            history.Insert(0, query);
            ProjectCache.Instance.Settings.FileStoreSearchHistory = history.Take(20).ToList();
            ProjectCache.Instance.Settings.Save();
        }

        public List<GalleryItem> GetGalleryItems()
        {
            return FileStoreUtilities.GetGalleryItems(Files);
        }

        /// <summary>
        /// Raised when the offline selection changes; each shown item then re-evaluates its own
        /// status.
        /// </summary>
        void FileOfflineManager_Changed(object sender, int? e)
        {
            UpdateStatus();
        }

        void UpdateStatus()
        {
            if (Results != null)
                foreach (var item in Results)
                    item.UpdateStatus();
        }

        public override void DisposeViewModel()
        {
            base.DisposeViewModel();
            // The singleton's event holds a reference to this handler, so without this line the
            // singleton keeps the view model reachable.
            FileOfflineManager.Instance.Changed -= FileOfflineManager_Changed;
        }

        /// <summary>
        /// For files whose folder type is a file folder, Detail is replaced by the containing
        /// folder's name from the folder cache. It becomes null if that folder is not cached.
        /// </summary>
        public static FileStoreListItem CreateFileItem(APP_FileStoreFile file, APP_FileStoreFolderTypeEnum type)
        {
            var result = new FileStoreListItem()
            {
                Text = file.Filename,
                Description = file.Description,
                Detail = file.Detail,
                Icon = file.GetIcon(),
                Data = file,
                FolderType = type
            };
            if (file.FolderType.IsFileFolder())
            {
                var f = ProjectCache.Instance.GetFileStoreFolderCache(type).GetFolder(file.FolderID);
                result.Detail = f?.GetName();
            }
            result.UpdateStatus();
            return result;
        }

        /// <summary>
        /// A history item carries the query string itself as Data, while a file item carries the
        /// file.
        /// </summary>
        public static FileStoreListItem CreateHistoryItem(string s)
        {
            var result = new FileStoreListItem()
            {
                Text = s,
                Data = s,
                Icon = "History.png"
            };
            return result;
        }

        public enum FolderMode
        {
            ThisFolder,
            AllFolders
        }
    }
}
