/*
 * Loads and exposes the details of one file store file for the file information page. It can start
 * from a known file or from only an upload ID; either way Update asks the web service for fresh
 * information, replaces File and FilePropertyValues, and raises InfoChanged, or InfoFailed on
 * error. While File is null, loading and errors go through the page-wide NoData and IsBusy state;
 * once a file is known they go only to FilePropertyUpdateLabel, so the details already shown stay
 * visible. It also re-raises InfoChanged when FileOfflineManager reports a change for this file,
 * toggles offline selection, and builds the property rows; DisposeViewModel removes the offline
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    class FileInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once at construction and used for every service request, even after File is replaced
        /// by the service's answer.
        /// </summary>
        private readonly int UploadID;
        private APP_FileStoreFile _File;

        private string _ThumbnailImageSource;
        private string _FilePropertyUpdateLabel;
        private string _FileTypeName;
        private bool _ShowFileTypeName;

        public APP_FileStoreFolderTypeEnum FolderType
            => File?.FolderType ?? APP_FileStoreFolderTypeEnum.Undefined;

        public APP_FileStoreFile File
        {
            get { return _File; }
            // The setter dereferences the new value, so it must not be null; it derives the title,
            // the extension label and the thumbnail, e.g. "Report.PDF" gives the label "pdf".
            set
            {
                _File = value;
                PageTitle = _File.Filename;
                FileTypeName = Path.GetExtension(File.Filename).Replace(".", "").ToLower();
                ThumbnailImageSource = _File.ThumbnailURL;
            }
        }

        public string ThumbnailImageSource
        {
            get { return _ThumbnailImageSource; }
            set
            {
                // A blank URL or no internet falls back to the bundled document image and shows
                // the file type label over it; otherwise the URL is used and the label is hidden.
                if (string.IsNullOrWhiteSpace(value) || !DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    _ThumbnailImageSource = "DocumentThumbnail.png";
                    ShowFileTypeName = true;
                }
                else
                {
                    _ThumbnailImageSource = value;
                    ShowFileTypeName = false;
                }

                OnPropertyChanged();
            }
        }

        public string FilePropertyUpdateLabel
        {
            get { return _FilePropertyUpdateLabel; }
            set
            {
                _FilePropertyUpdateLabel = value;
                OnPropertyChanged();
            }
        }

        public string FileTypeName
        {
            get { return _FileTypeName; }
            set
            {
                _FileTypeName = value;
                OnPropertyChanged();
            }
        }

        public bool ShowFileTypeName
        {
            get { return _ShowFileTypeName; }
            set
            {
                _ShowFileTypeName = value;
                OnPropertyChanged();
            }
        }


        public List<PropertyValue> FilePropertyValues;


        public event EventHandler InfoChanged;
        public event EventHandler InfoFailed;

        public string OpenUrlButtonText
            => L.T("open in browser");

        public string ShareButtonText
            => L.T("share");

        public string OfflineButtonText
            => HasSelectedAvailableForOffline
                ? L.T("remove from device")
                : L.T("make available offline");

        public ImageSource OfflineButtonImage
            => HasSelectedAvailableForOffline ? "RemoveFromDevice.png" : "CloudDownload.png";

        public bool HasSelectedAvailableForOffline => FileOfflineManager.Instance.IsSelected(File);

        public ImageSource ShareButtonImage => "Share.png";

        public ImageSource OpenUrlButtonImage => "OpenInBrowser.png";

        /// <summary>
        /// Enabled only with a known file of a defined folder type that FileOfflineManager does not
        /// report as transitively selected for offline.
        /// </summary>
        public bool OfflineButtonEnabled => File != null && FolderType != APP_FileStoreFolderTypeEnum.Undefined &&
                                            !FileOfflineManager.IsTransitivelySelectedForOffline(File);


        /// <summary>
        /// Starting from a known file lets the page show details immediately while Update fetches
        /// fresh ones.
        /// </summary>
        public FileInfoViewModel(APP_FileStoreFile file)
            : this()
        {
            File = file;
            UploadID = file.UploadID;
            Update();
        }


        /// <summary>
        /// With only an upload ID, File stays null until the service answers, so the first request
        /// is sent with an Undefined folder type and a null list ID.
        /// </summary>
        public FileInfoViewModel(int uploadID)
            : this()
        {
            UploadID = uploadID;
            Update();
        }

        /// <summary>
        /// Both public constructors chain here, so the refresh command and the offline subscription
        /// exist before their Update call runs.
        /// </summary>
        private FileInfoViewModel()
        {
            RefreshCommand = new ClickCommand(Update);
            FileOfflineManager.Instance.Changed += FileStoreOffline_Changed;
            FileOfflineManager.Instance.Fire();
        }

        /// <summary>
        /// Only changes for this file's AssetMasterID are passed on; while File is null, only a
        /// null ID matches.
        /// </summary>
        private void FileStoreOffline_Changed(object sender, int? assetMasterID)
        {
            if (File?.AssetMasterID != assetMasterID)
                return;
            InfoChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Offline with a known file, the existing details stay and no error is shown; only when
        /// there is nothing to show does it report no connection and raise InfoFailed.
        /// </summary>
        private async void Update()
        {
            OnPropertyChanged("OfflineButtonEnabled");

            if (DependencyServiceFactory.AppUtils.IsInternetAvailable() == false)
            {
                ShowLoading(false);
                if (File == null)
                {
                    ShowError(L.T("No connection"));
                    InfoFailed?.Invoke(this, EventArgs.Empty);
                }

                return;
            }

            ShowLoading(true);
            try
            {
                var info = (await Services.WS.Field.FileStoreGetFileInformation3Async(UploadID, FolderType, File?.ListID)).Value;

                ShowLoading(false);
                // Assigning through the setter re-derives the title, extension label and thumbnail
                // from the service's copy of the file.
                File = info.File;
                FilePropertyValues = info.Properties;
                InfoChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Connectivity is checked again at failure time, so a dropped connection reads as
                // "No connection" rather than a generic error.
                var errorMessage = DependencyServiceFactory.AppUtils.IsInternetAvailable()
                    ? L.T("An error occurred")
                    : L.T("No connection");
                ShowError(errorMessage);
                InfoFailed?.Invoke(this, EventArgs.Empty);
            }

            // Raised again because File, and with it the folder type, may have changed during the
            // request.
            OnPropertyChanged("OfflineButtonEnabled");
        }

        /// <summary>
        /// Does nothing for an Undefined folder type; the current selection state picks removal or
        /// addition, and the button text and image are refreshed afterwards to match the new state.
        /// </summary>
        public void ChangeAvailableForOffline()
        {
            if (FolderType == APP_FileStoreFolderTypeEnum.Undefined)
                return;
            var category = FieldAnalytics.Category.GetCategoryForFileStoreFolderTypeFile(FolderType);
            if (HasSelectedAvailableForOffline)
            {
                Analytics.TrackEvent(category, "RemoveFromDevice", "FileInfoPage");
                FileOfflineManager.Instance.Remove(File);
            }
            else
            {
                Analytics.TrackEvent(category, "Download", "FileInfoPage");
                FileOfflineManager.Instance.Add(File);
            }

            FileOfflineManager.Instance.Fire();

            OnPropertyChanged("OfflineButtonText");
            OnPropertyChanged("OfflineButtonImage");
        }

        /// <summary>
        /// Returns null without a file; otherwise rows come in a fixed order: status, size, upload
        /// time and version, then service properties that have a display value, then a folder path
        /// for file folders.
        /// </summary>
        public List<FileInfoPropertyValue> GetProperties()
        {
            if (File == null)
                return null;

            var properties = new List<FileInfoPropertyValue>
            {
                GetOfflineProperty(),
                new FileInfoPropertyValue { Name = L.T("Size"), Value = File.SizeString },
                new FileInfoPropertyValue
                    { Name = L.T("Uploaded(time)"), Value = CalbedexUtil.FormatDate(File.Uploaded, true) },
                new FileInfoPropertyValue { Name = L.T("Version"), Value = File.Version.ToString() },
            };

            if (FilePropertyValues?.Any() == true)
            {
                properties.AddRange(FilePropertyValues.Where(x => !string.IsNullOrEmpty(x.DisplayValue))
                    .Select(x => new FileInfoPropertyValue(x)));
            }

            //Folder structure
            if (FolderType.IsFileFolder())
            {
                var folders = ProjectCache.Instance.GetFileStoreFolderCache(FolderType)
		    .GetParentFolders(File.FolderID);
                if (folders != null && folders.Any())
                {
                    folders.Reverse();
                    // Folder names are joined with " ‣ " into a single Path row, e.g. folders A
                    // and B give "A ‣ B".
                    var folderText = string.Join(" ‣ ", folders.Select(f => f.GetName()));

                    properties.Add(new FileInfoPropertyValue { Name = L.T("Path"), Value = folderText });
                }
            }

            return properties;
        }

        /// <summary>
        /// Shows "-" when there is no file or its folder type is Undefined; otherwise the status
        /// text and busy flag come from FileOfflineManager, and an icon is set only when its image
        /// name is non-empty.
        /// </summary>
        public FileInfoPropertyValue GetOfflineProperty()
        {
            var property = new FileInfoPropertyValue { Name = L.T("Status") };

            if (File == null || FolderType == APP_FileStoreFolderTypeEnum.Undefined)
            {
                property.Value = "-";
                return property;
            }

            var statusDetails = FileOfflineManager.Instance.GetStatusDetails(File);
            var icon = statusDetails.Icon.Image;
            if (!string.IsNullOrEmpty(icon))
                property.ValueIcon = icon;

            property.Value = statusDetails.Text;
            property.IsBusy = statusDetails.Icon.IsBusy;

            return property;
        }

        /// <summary>
        /// Before a file is known, loading drives the whole page's busy and no-data state;
        /// afterwards it only sets or clears the small updating label.
        /// </summary>
        private void ShowLoading(bool isLoading)
        {
            if (File == null)
            {
                NoData = IsBusy = isLoading;
                SetStatusChanged();
            }
            else
            {
                FilePropertyUpdateLabel = isLoading ? L.T("Updating") + "..." : "";
            }
        }

        /// <summary>
        /// Before a file is known the message replaces the page content as no-data text; afterwards
        /// it appears in the updating label alongside the existing details.
        /// </summary>
        private void ShowError(string msg)
        {
            if (File == null)
            {
                NoData = true;
                IsBusy = false;
                NoDataText = msg;
                SetStatusChanged();
            }
            else
            {
                FilePropertyUpdateLabel = msg;
            }
        }

        public override void DisposeViewModel()
        {
            base.DisposeViewModel();
            FileOfflineManager.Instance.Changed -= FileStoreOffline_Changed;
        }
    }
}
