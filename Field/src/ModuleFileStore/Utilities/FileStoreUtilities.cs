/*
 * Derives display data for file-store files and folders (type, class, icon, authenticated URL,
 * gallery items) and turns taps into action sheets, viewer pages and offline-list changes. Offline
 * choices go through FileOfflineManager, and Fire is called after each addition and after each
 * migration. GetFilePage picks the viewer in a fixed order: drawing page, image gallery, PDF
 * viewer, then info page. MigrateOfflineFiles rewrites the per-type offline ID lists in
 * ProjectCache settings when a project's file-mode flags change. GetFileStoreFilePickerPage wraps
 * a Files folder browser whose picked files come back as DocumentFile attachments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;

using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.ViewModels;
using Field.ModuleFileStore.Views;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.Views;

using Xamarin.Forms;

namespace Field.ModuleFileStore.Utilities
{
    static class FileStoreUtilities
    {
        #region File properties

        public static FileType GetFileType(APP_FileStoreFile file)
        {
            return FileUtilities.GetFileType(file.Filename);
        }

        public static FileClass GetFileClass(APP_FileStoreFile file)
        {
            // Videos are reported as Document. As a result, GetGalleryItems skips them and
            // GetFilePage opens them on the info page rather than in the gallery.
            var fileClass = FileUtilities.GetFileClass(file.GetFileType());
            return fileClass == FileClass.Video ? FileClass.Document : fileClass;
        }

        public static string GetURL(APP_FileStoreFile file)
        {
            return GetURL(file.DownloadURL2);
        }

        public static string GetURL(string downloadURL)
        {
            // The current auth token is URL-encoded and appended as an auth query parameter. The
            // resulting string is then passed through ReplaceLocalhostInUrlWithIPOnlyOnDebug and
            // HTTPSify.
            return Common.Utilities.Utilities.HTTPSify(FieldUtilities.ReplaceLocalhostInUrlWithIPOnlyOnDebug(downloadURL + "?auth=" + WebUtility.UrlEncode(UserData.Auth)));
        }

        public static URLRequest GetURLRequest(APP_FileStoreFile file)
        {
            return new URLRequest { OriginalFileName = file.Filename, URL = file.GetURL() };
        }

        public static GalleryItem GetGalleryItem(APP_FileStoreFile imageFile)
        {
            // The file itself is kept in Data, so gallery handlers such as InfoClicked can get
            // from the shown item back to its file.
            return new GalleryItem(imageFile.GetGalleryItemFilePath(), imageFile.Caption) { Data = imageFile };
        }

        public static List<GalleryItem> GetGalleryItems(FileCache cache)
        {
            return GetGalleryItems(cache?.Files);
        }

        public static List<GalleryItem> GetGalleryItems(List<APP_FileStoreFile> files)
        {
            // Only images without a DrawingID become gallery items. A null list yields an empty
            // list, never null.
            return files?.Where(x => x.GetFileClass() == FileClass.Image && !x.DrawingID.HasValue)?.Select(GetGalleryItem)?.ToList() ?? new List<GalleryItem>();
        }

        // Get icon file name
        public static string GetIcon(APP_FileStoreFile file)
        {
            var fileType = file.GetFileType();
            return FileUtilities.GetFileIcon(fileType);
        }

        public static string GetIcon(this APP_FileStoreFolder folder)
        {
            // Every folder gets this same icon, whatever its type or offline state.
            return "FolderSelected.png";
        }

        public static async Task HandleDropDownTap(this APP_FileStoreFile item, INavigation navigation, bool isSelectionMode = false)
        {
            // A file with any offline status other than None is offered removal instead of
            // download.
            var hasOffline = FileOfflineManager.Instance.GetStatus(item) != OfflineStatus.None;
            var icon = GetIcon(item);
            // The transitive selection flag is passed to both offline items as their third
            // ActionSheetItem argument.
            var needsDownloadAlert = FileOfflineManager.IsTransitivelySelectedForOffline(item);
            var isDrawing = item.DrawingID.HasValue;
            var fileInfo = new ActionSheetItem(isDrawing ? L.T("Drawing information") : L.T("File information"), "Info.png", false);
            var makeAvailableOffline = new ActionSheetItem(L.T("Make available offline"), "CloudDownload.png", needsDownloadAlert);
            var removeFromDevice = new ActionSheetItem(L.T("Remove from device"), "RemoveFromDevice.png", needsDownloadAlert);
            // Selection mode shows only the file info
            var actionSheetItems = new List<ActionSheetItem> { fileInfo };
            if (isSelectionMode == false)
                actionSheetItems.Add(hasOffline ? removeFromDevice : makeAvailableOffline);
            // The result is matched by reference against the items built above. Any other result,
            // such as a dismissed sheet, changes nothing.
            var result = await ActionSheet.Show(actionSheetItems, item.Filename, icon);
            var cat = FieldAnalytics.Category.GetCategoryForFileStoreFolderTypeFile(item.FolderType);
            if (result == makeAvailableOffline) {
                // Add is followed by Fire here; the remove branch below calls Remove alone.
                FileOfflineManager.Instance.Add(item);
                FileOfflineManager.Instance.Fire();
                Analytics.TrackEvent(cat, "Download", "FolderPage");
            } else if (result == removeFromDevice) {
                FileOfflineManager.Instance.Remove(item);
                Analytics.TrackEvent(cat, "RemoveFromDevice", "FolderPage");
            } else if (result == fileInfo) {
                var page = new FileInfoPage(item, false);
                await navigation.PushAsyncFixed(page);
            }
        }

        public static async Task HandleDropDownTap(this APP_FileStoreFolder item, bool isSelectionMode = false)
        {
            var hasOffline = FileOfflineManager.Instance.GetStatus(item) != OfflineStatus.None;
            var icon = GetIcon(item);
            var needsDownloadAlert = FileOfflineManager.IsTransitivelySelectedForOffline(item);
            var makeAvailableOffline = new ActionSheetItem(L.T("Make available offline"), "CloudDownload.png", needsDownloadAlert);
            var removeFromDevice = new ActionSheetItem(L.T("Remove from device"), "RemoveFromDevice.png", needsDownloadAlert);
            // Selection mode shows no options
            var actionSheetItems = isSelectionMode == false ? new List<ActionSheetItem> { hasOffline ? removeFromDevice : makeAvailableOffline } : new List<ActionSheetItem>();
            // The size text is the sum of Size over the folder and all its subfolders, found
            // recursively in the folder-type cache. It is passed as the subtitle only when the
            // folder's own Size is at least 1; otherwise null is passed.
            var formattedSize = Common.Utilities.Utilities.FormatFileSize(ProjectCache.Instance
                .GetFileStoreFolderCache(item.FolderType)
                .GetSubFolders(item.ID, includeSelf: true, recursive: true)
                .Sum(f => f.Size));
            var result = await ActionSheet.Show(actionSheetItems, item.Name, icon, item.Size < 1 ? null : formattedSize);
            var cat = FieldAnalytics.Category.GetCategoryForFileStoreFolderTypeFolder(item.FolderType);
            if (result == makeAvailableOffline) {
                FileOfflineManager.Instance.Add(item);
                FileOfflineManager.Instance.Fire();
                Analytics.TrackEvent(cat, "Download", "FolderPage");
            } else if (result == removeFromDevice) {
                FileOfflineManager.Instance.Remove(item);
                Analytics.TrackEvent(cat, "RemoveFromDevice", "FolderPage");
            }
        }

        /// <summary>
        /// Checks run in order: a drawing with a cached file-store entry opens a DrawingPage, then
        /// images open the gallery, PDFs open the PDF viewer, and anything else opens the info
        /// page. Without related items, the gallery holds just this file.
        /// </summary>
        public static async Task<Page> GetFilePage(this APP_FileStoreFile file, bool modal = true, List<GalleryItem> relatedGalleryItems = null)
        {
            var fileClass = file.GetFileClass();
            var fileType = file.GetFileType();
            if (file.DrawingID.HasValue) {
                // Display drawing instead of file info
                var bimFile = ProjectCache.Instance.GetFileStoreFileCache().Get(file.AssetMasterID, file.FolderType); // Get downloaded file for the drawing
                // If no cached entry exists for the asset, a drawing file falls through to the
                // type-based pages below.
                if (bimFile != null) {
                    // The cached entry's DrawingID is used, falling back to 0 when it is null.
                    var viewDrawing = await ProjectCache.Instance.Bim.GetDrawing(bimFile.DrawingID.GetValueOrDefault(), false);
                    // When the drawing can't be loaded, the page is built from the file's own
                    // DrawingID and the file itself rather than from a selection.
                    if (viewDrawing == null)
                        return new DrawingPage(new TaskFilter(), file.DrawingID.Value, false, false, true, file: file);
                    var selection = BimSelection.From(viewDrawing);
                    selection.FileStoreFile = file;
                    return new DrawingPage(new TaskFilter(), selection, false, false, modal);
                }
            }
            if (fileClass == FileClass.Image)
                return GetImageImage(file, modal, relatedGalleryItems ?? new List<GalleryItem> { GetGalleryItem(file) });
            else if (fileType == FileType.PDF)
                return GetPDFPage(file, modal);
            else
                return new FileInfoPage(file, modal);
        }

        static Page GetImageImage(APP_FileStoreFile file, bool modal, List<GalleryItem> galleryItems)
        {
            // Modal pages get the Back close style, the white info icon and a light status bar.
            // Non-modal pages get Close, the black icon and a dark status bar.
            var pageStyle = modal ? PageStyle.Modal : PageStyle.Default;
            var closeStyle = modal ? CloseStyle.Back : CloseStyle.Close;
            // Make info button
            var infoToolbarItem = new ToolbarItem {
                Icon = modal ? "InfoWhite.png" : "InfoBlack.png",
                Command = new ClickCommand(InfoClicked),
            };
            // The gallery opens at this file's path but can page through all galleryItems. For
            // that reason the info button resolves its file from the current item, not from file.
            var galleryPage = new GalleryPage(file.GetGalleryItemFilePath(), galleryItems, new List<ToolbarItem> { infoToolbarItem }, pageStyle, closeStyle);
            galleryPage.SetStatusBarStyleiOS(pageStyle == PageStyle.Modal ? ContentPageExtensions.StatusBarStyleiOSEnum.LightContent : ContentPageExtensions.StatusBarStyleiOSEnum.DarkContent);
            return galleryPage;
        }
        static void InfoClicked(APP_FileStoreFile file)
        {
            var page = new FileInfoPage(file, true);
            // The info page is wrapped in its own ExtendedNavigationPage and pushed modally on the
            // current page; the push is not awaited.
            CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }
        static void InfoClicked(object sender)
        {
            // The argument must be a GalleryPage whose BindingContext is a GalleryViewModel;
            // anything else throws InvalidCastException at these casts.
            var page = (GalleryPage)sender;
            var view = (GalleryViewModel)page.BindingContext;
            InfoClicked(view.CurrentItem.Data as APP_FileStoreFile);
        }

        static Page GetPDFPage(APP_FileStoreFile file, bool modal)
        {
            var vm = new FileStorePDFViewerViewModel(file);
            // Unlike the gallery, this info button is bound directly to the given file, because
            // the viewer shows only that one file.
            return new PDFViewerPage(vm, modal, new ExtendedToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                Icon = "Info.png",
                Command = new ClickCommand(() => InfoClicked(file)),
            });
        }

        #endregion

        /// <summary>
        /// Acts only when both projects are given and their (Files, Published, Shared) flag triples
        /// differ. Leaving files-only mode moves the Files offline IDs into the published lists,
        /// replacing what was there, and clears the Files lists; shared lists are left untouched.
        /// Entering files-only mode merges all three types into the Files lists and clears the
        /// other two.
        /// </summary>
        public static void MigrateOfflineFiles(ProjectItem oldProject, ProjectItem newProject)
        {
            if (oldProject == null || newProject == null)
                return;
            var pref = ProjectCache.Instance.Settings;
            var oldMode = (oldProject.FilesEnabled, oldProject.PublishedFilesEnabled, oldProject.SharedFilesEnabled);
            var newMode = (newProject.FilesEnabled, newProject.PublishedFilesEnabled, newProject.SharedFilesEnabled);
            // Files-only mode means FilesEnabled is set and both other flags are clear, i.e.
            // (true, false, false).
            bool InProjectFilesMode((bool, bool, bool) mode) => mode.Item1 && !mode.Item2 && !mode.Item3;
            if (oldMode != newMode) {
                if (InProjectFilesMode(oldMode)) {
                    // Migrate offline project files into published files
                    var assetIDs = pref.GetOfflineFileStoreAssetMasterIDs(APP_FileStoreFolderTypeEnum.Files);
                    pref.OfflineFileStorePublishedAssetMasterIDs = assetIDs;
                    pref.OfflineFileStoreAssetMasterIDs = new List<int>();
                    var folderIDs = pref.GetOfflineFileStoreFolderIDs(APP_FileStoreFolderTypeEnum.Files);
                    pref.OfflineFileStorePublishedFolderIDs = folderIDs;
                    pref.OfflineFileStoreFolderIDs = new List<int>();
                } else if (InProjectFilesMode(newMode)) {
                    // Copy offline published files and shared files into project files
                    var assetIDStub = new List<int>();
                    assetIDStub.AddRange(pref.GetOfflineFileStoreAssetMasterIDs(APP_FileStoreFolderTypeEnum.Files));
                    assetIDStub.AddRange(pref.GetOfflineFileStoreAssetMasterIDs(APP_FileStoreFolderTypeEnum.PublishedFiles));
                    assetIDStub.AddRange(pref.GetOfflineFileStoreAssetMasterIDs(APP_FileStoreFolderTypeEnum.SharedFiles));
                    // Example: Files [1,2], Published [2,3] and Shared [4] merge to [1,2,3,4].
                    // Distinct keeps first occurrences, so the order follows Files, then
                    // Published, then Shared.
                    assetIDStub = assetIDStub.Distinct().ToList();
                    pref.OfflineFileStoreAssetMasterIDs = assetIDStub;
                    pref.OfflineFileStorePublishedAssetMasterIDs = new List<int>();
                    pref.OfflineFileStoreSharedAssetMasterIDs = new List<int>();
                    var folderIDs = new List<int>();
                    folderIDs.AddRange(pref.GetOfflineFileStoreFolderIDs(APP_FileStoreFolderTypeEnum.Files));
                    folderIDs.AddRange(pref.GetOfflineFileStoreFolderIDs(APP_FileStoreFolderTypeEnum.PublishedFiles));
                    folderIDs.AddRange(pref.GetOfflineFileStoreFolderIDs(APP_FileStoreFolderTypeEnum.SharedFiles));
                    folderIDs = folderIDs.Distinct().ToList();
                    pref.OfflineFileStoreFolderIDs = folderIDs;
                    pref.OfflineFileStorePublishedFolderIDs = new List<int>();
                    pref.OfflineFileStoreSharedFolderIDs = new List<int>();
                }
                // Saving and firing happen on any mode change, even when neither branch applied,
                // such as a switch between two modes that are not files-only.
                pref.Save();
                FileOfflineManager.Instance.Fire();
            }
        }

        public static FolderPage GetFileStoreFilePickerPage(IEnumerable<DocumentFile> attachments, System.Action<List<DocumentFile>> finish)
        {
            // Only attachments whose Data is an int count as already-attached upload IDs. This
            // list is captured once, when the page is built.
            var boxAttachmentUploadIDs = attachments
                .Where(f => f.Data is int)
                .Select(f => (int)f.Data)
                .ToList();
            return new FolderPage(APP_FileStoreFolderTypeEnum.Files, folder: null, filePicked: (file) =>
            {
                // Returning false after the alert rejects the pick without calling finish.
                if (boxAttachmentUploadIDs.Any(uploadID => uploadID == file.UploadID)) {
                    AppUtils.DisplayAlert("", L.T("The file has already been attached to this registration."));
                    return false;
                }
                // The picked file becomes a deletable, non-editable attachment with the
                // auth-bearing URL as its path. Its Data holds the UploadID, which is the value
                // the duplicate check above matches on in later pickers.
                var doc = new DocumentFile()
                {
                    Caption = file.Filename,
                    OriginalPath = file.GetURL(),
                    ThumbnailPath = file.ThumbnailURL,
                    IsDeletable = true,
                    IsEditable = false,
                    Data = file.UploadID,
                    OverlayImage = "FileStoreGray.png"
                };
                // finish receives the single document through LYield as a List<DocumentFile>, and
                // true reports the pick as accepted.
                finish(doc.LYield());
                return true;
            });
        }
    }
}
