/*
 * Wraps a file store folder or file as a bindable list row. The two From factories copy display
 * fields from the model, keep the model in Data and then call UpdateStatus once. UpdateStatus asks
 * the offline manager for the row's offline status and icon. For a folder whose ID is in the
 * folder cache's selected set, it also fills Detail with the formatted total size of the folders
 * the cache returns. The setters of Detail, OfflineStatusIcon and OfflineIsBusy raise
 * PropertyChanged so a bound row redraws, and ShowStatusIcon is raised by hand because it is
 * computed.
 */
using Common.Annotations;
using Common.Utilities;
using Field.Controls;
using Field.Service;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.Linq;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Caching;

namespace Field.ModuleFileStore.ViewModels
{
    /// <summary>
    /// Data holds the underlying folder or file, and its runtime type decides whether the drop-down
    /// shows and which offline lookup UpdateStatus makes.
    /// </summary>
    public class FileStoreListItem : INotifyPropertyChanged
    {
        private string _Detail;
        private string _OfflineStatusIcon;
        private bool _OfflineIsBusy;

        public event PropertyChangedEventHandler PropertyChanged;
        public string Icon { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }

        public string Detail
        {
            get { return _Detail; }
            set
            {
                _Detail = value;
                OnPropertyChanged();
                // HasDetail is computed from Detail and has no setter, so its change is announced
                // here so that bindings read it again.
                OnPropertyChanged(nameof(HasDetail));
            }
        }

        public object Data { get; set; }

        public Color IconTintColor { get; set; } = Color.Transparent;
        public Color TextColor { get; set; } = Color.Black;
        public bool ShowDrawing { get; set; }

        public bool ShowDropDown
        {
            // Only file and folder rows get the drop-down; any other Data, including null, hides
            // it.
            get { return Data is APP_FileStoreFile || Data is APP_FileStoreFolder; }
        }

        public string OfflineStatusIcon
        {
            get { return _OfflineStatusIcon; }
            set
            {
                _OfflineStatusIcon = value;
                OnPropertyChanged();
            }
        }

        public bool OfflineIsBusy
        {
            get { return _OfflineIsBusy; }
            set
            {
                _OfflineIsBusy = value;
                OnPropertyChanged();
            }
        }

        public APP_FileStoreFolderTypeEnum FolderType { get; set; }

        /// <summary>
        /// Computed from OfflineStatusIcon, so nothing raises its change automatically;
        /// UpdateStatus raises it after setting the icon.
        /// </summary>
        public bool ShowStatusIcon => !string.IsNullOrEmpty(OfflineStatusIcon);

        private bool HasDetail => !string.IsNullOrEmpty(Detail);

        /// <summary>
        /// Can be called again later, for example when offline state changes. When Data is neither
        /// a file nor a folder, the status stays None and only the icon for None is applied.
        /// </summary>
        public void UpdateStatus()
        {
            var offlineStatus = OfflineStatus.None;

            var file = Data as APP_FileStoreFile;
            var folder = Data as APP_FileStoreFolder;

            if (file != null)
            {
                offlineStatus = FileOfflineManager.Instance.GetStatus(file);
            }
            else
            if (folder != null)
            {
                offlineStatus = FileOfflineManager.Instance.GetStatus(folder);
            }

            // Icon
            var icon = FileOfflineManager.Instance.GetIcon(offlineStatus);
            OfflineStatusIcon = icon.Image;
            OfflineIsBusy = icon.IsBusy;
            OnPropertyChanged(nameof(ShowStatusIcon));

            // Folder Size
            if (folder != null)
            {
                var cache = ProjectCache.Instance.GetFileStoreFolderCache(FolderType);

                // Sizes are summed only for folders whose ID is in the cache's selected set. Other
                // folders get an empty Detail, which replaces the detail the factory copied from
                // the model.
                if (cache.SelectedFolderAndSubFolderIDs.Contains(folder.ID))
                {
                    var subFolders = cache.GetSubFolders(folder.ID, true, true);
                    var sum = subFolders.Sum(f => f.Size);
                    // A total below 1 leaves Detail empty instead of showing a zero size; for
                    // example, two folders of size 0 give an empty string.
                    Detail = sum < 1 ? "" : Common.Utilities.Utilities.FormatFileSize(sum);
                }
                else
                {
                    Detail = "";
                }
            }
        }

        public static FileStoreListItem From(APP_FileStoreFolder folder, APP_FileStoreFolderTypeEnum type)
        {
            var result = new FileStoreListItem
            {
                Text = folder.Name,
                Detail = folder.Detail,
                Icon = folder.GetIcon(),
                Data = folder
            };

            // Folders reported as holding no files are drawn in gray.
            result.TextColor = folder.ContainsFiles ? Color.Black : Color.Gray;
            result.FolderType = type;
            // Runs after FolderType is assigned because UpdateStatus picks the folder cache by
            // FolderType.
            result.UpdateStatus();

            return result;
        }

        public static FileStoreListItem From(APP_FileStoreFile file, APP_FileStoreFolderTypeEnum type)
        {
            var result = new FileStoreListItem
            {
                Text = file.Filename,
                Description = file.Description,
                Detail = file.Detail,
                Icon = file.GetIcon(),
                Data = file,
                ShowDrawing = file.DrawingID.HasValue,
                FolderType = type
            };

            // For a file, only the offline icon and busy flag are updated; Detail keeps the value
            // copied from the file.
            result.UpdateStatus();

            return result;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // When no name is passed, CallerMemberName supplies the calling property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
