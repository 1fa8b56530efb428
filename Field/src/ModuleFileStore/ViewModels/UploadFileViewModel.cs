/*
 * Prepares and sends one file upload to the file store. The constructor starts Setup without
 * waiting for it. Setup checks for a connection, reads the file's bytes and write time, fetches
 * the folders available for upload and preselects one by ID, and on failure it sets NoData with
 * error text. Folder choice is exposed both as a flat FolderID and as a tree from GetFolderNodes.
 * Upload sends the bytes to the chosen folder and returns an error message, or null on success. It
 * needs Folder to be set, which UploadEnabled checks together with the name.
 */
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Field.ModuleFileStore.ViewModels
{
    class UploadFileViewModel : ViewModelBase
    {
        private string _FileName;
        private APP_FileStoreFolder _Folder;

        public List<APP_FileStoreFolder> Folders { get; private set; }

        public string FileName
        {
            get => _FileName;
            set
            {
                _FileName = value;
                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged(nameof(UploadEnabled));
            }
        }

        /// <summary>
        /// When no folder is chosen, the label falls back to the translated root name "Files".
        /// </summary>
        public string FolderName => Folder?.Name ?? L.T("Files");

        public APP_FileStoreFolder Folder
        {
            get => _Folder;
            private set
            {
                _Folder = value;
                OnPropertyChanged(nameof(Folder));
                OnPropertyChanged(nameof(FolderName));
                OnPropertyChanged(nameof(UploadEnabled));
            }
        }

        public string FilePath { get; private set; }

        public byte[] FileBytes { get; private set; }

        public DateTime Modified { get; private set; }

        public int? FolderID
        {
            get => Folder?.ID;
            // A null value picks the first folder without a parent; an ID picks that folder. An ID
            // not in Folders leaves Folder null and disables upload. Folders must be loaded before
            // this setter runs.
            set => Folder = Folders.FirstOrDefault(f => value == null ? f.ParentID == null : f.ID == value);
        }

        /// <summary>
        /// The name must be longer than four characters: "a.pdf" has 5 and passes, "a.pd" has 4 and
        /// fails.
        /// </summary>
        public bool UploadEnabled => FileName != null && FileName.Length > 4 && Folder != null;

        public UploadFileViewModel(string filePath, int? folderID)
        {
            Setup(filePath, folderID);
        }

        /// <summary>
        /// Because this is async void, the constructor returns before loading finishes; progress is
        /// reported through IsBusy, NoData and SetStatusChanged.
        /// </summary>
        private async void Setup(string filePath, int? folderID)
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                NoDataText = L.T("No connection");
                NoDataDetail = L.T("Make sure you have an internet connection and try again.");
                NoData = true;
                SetStatusChanged();
                return;
            }

            IsBusy = true;
            // NoData stays true until the folder list arrives, so the form is hidden while
            // loading.
            NoData = true;

            SetStatusChanged();

            try
            {
                // The file is read before the network call, so an unreadable file fails without
                // contacting the service.
                FileBytes = DependencyServiceFactory.FileSystem.ReadAllBytes(filePath);
                Modified = DependencyServiceFactory.FileSystem.FileWriteTime(filePath);

                var result = await Services.WS.Field.FileStoreGetUploadInfo2Async();

                NoData = false;
                // Folders must be assigned before FolderID, because the FolderID setter searches
                // this list.
                Folders = result.Value.Folders2;
                FileName = Path.GetFileName(filePath);
                FolderID = folderID;
                FilePath = filePath;

                IsBusy = false;
            }
            catch (Exception ex)
            {
                NoData = true;
                UpdateNoData(false, false, L.T("An error occurred"), ex.Message);
            }

            SetStatusChanged();
        }

        public async Task<string> Upload()
        {
            try
            {
                var data = new APP_FileUploadData
                {
                    FileData = FileBytes,
                    FileName = !FileName.IsNormalized() ? FileName.Normalize() : FileName,
                    FolderID = Folder.ID,
                    Modified = Modified,
                    Properties = new List<APP_FileUploadProperty>()
                };

                await Services.WS.Field.FileStoreUploadAsync(data);
            }
            catch (Exception ex)
            {
                // Failures are returned as text rather than thrown; a null result means success.
                return ex.Message;
            }

            return null;
        }

        public List<FieldTreeNode> GetFolderNodes(List<APP_FileStoreFolder> folders = null)
        {
            // The top-level call starts from the root folders, those without a ParentID. Recursive
            // calls pass the children of one folder. When no folders are loaded, the result is
            // empty.
            folders = folders ?? Folders?.Where(f => !f.ParentID.HasValue)?.ToList() ?? new List<APP_FileStoreFolder>();

            var nodes = new List<FieldTreeNode>();

            foreach (var folder in folders)
            {
                var node = new FieldTreeNode
                {
                    Title = folder.Name,
                    IconFileName = "FolderSelected.png",
                    IsSelectable = true,
                    IsSelected = FolderID == folder.ID,
                    DataObject = folder
                };

                var subFolders = Folders?.Where(f => f.ParentID == folder.ID)?.ToList();

                // Recurses depth first. A folder with no children gets an empty list and so no
                // child nodes.
                GetFolderNodes(subFolders)?.ForEach(c => node.AddChild(c));
                nodes.Add(node);
            }

            return nodes;
        }
    }
}
