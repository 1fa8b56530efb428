/*
 * Drives a capture location point's editor for either a photo album or a set of 360 photos, built
 * from a compact server item, a fresh selection with optional photos, or a queued outbox post.
 * Initialize either loads the point through the cache and web service (Update) or goes straight to
 * Setup, which refreshes the album or selects the newest 360 item. Every change to Items, Location
 * or the name goes through property setters that rebuild the bound gallery and write recovery data
 * once something has changed. Save validates, queues the local photos as an outbox action, raises
 * Saved and clears the recovery data.
 */
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common.Models;
using System.IO;
using Common.Caching;

namespace Field.ViewModels
{
    public class CaptureGalleryViewModel : ViewModelBase
    {
        #region PROPERTIES
        public ICommand SaveCommand { get; private set; }
        public ICommand ShowNextCommand { get; private set; }
        public ICommand ShowPreviousCommand { get; private set; }
        #endregion

        #region EVENTS
        public event EventHandler Saved;
        public event EventHandler PhotoAlbumChanged;
        public event EventHandler<byte[]> Item360Changed;
        #endregion

        APP_PostCaptureLocationPoint PostLocationPoint;
        APP_CaptureLocationPoint LocationPoint;
        List<CapturePhotoFile> _Items = new List<CapturePhotoFile>();
        public CapturePhotoFile Current360Item;
        public CaptureTypeEnum CaptureType;
        public bool IsChanged;

        /// <summary>
        /// Shared by the public constructors: wires the commands and derives HasWriteAccess from
        /// the capture type's access level.
        /// </summary>
        private CaptureGalleryViewModel(CaptureTypeEnum captureType)
        {
            SaveCommand = new ClickCommand(Save);
            ShowNextCommand = new ClickCommand(ShowNextItem);
            ShowPreviousCommand = new ClickCommand(ShowPreviousItem);
            HasWriteAccess = CaptureUtilities.GetAccessLevel(captureType) == APP_CaptureAccessLevelEnum.WriteAccess;
            CaptureType = captureType;
        }

        /// <summary>
        /// Location is assigned after PostLocationPoint exists, because the Location setter only
        /// writes into a non-null PostLocationPoint.
        /// </summary>
        public CaptureGalleryViewModel(APP_CaptureCompactItem captureCompactItem, CaptureTypeEnum captureType) : this(captureType)
        {
            LocationPointID = captureCompactItem.ID;
            PostLocationPoint = CaptureUtilities.From(captureCompactItem);
            Location = BimSelection.From(PostLocationPoint.Location);
            LocationPointName = PostLocationPoint.Name;
        }

        public CaptureGalleryViewModel(BimSelection selection, CaptureTypeEnum captureType, List<CapturePhotoFile> photoFiles) : this(captureType)
        {
            // An ID of 0 makes IsNew true, so Initialize skips the server load.
            LocationPointID = 0;
            PostLocationPoint = CaptureUtilities.CreateEmptyPost(selection, captureType);
            Location = selection;
            if (photoFiles != null && photoFiles.Any())
            {
                // IsChanged must be set before Items, since the Items setter only writes recovery
                // data when something has changed.
                IsChanged = true;
                Items = photoFiles;
            }
        }

        public CaptureGalleryViewModel(APP_PostCaptureLocationPoint postLocationPoint, CaptureTypeEnum captureType, List<CapturePhotoFile> capturePhotoFiles = null) : this(captureType)
        {
            IsOutboxItem = true;
            LocationPointID = postLocationPoint.ID;
            PostLocationPoint = postLocationPoint;
            // Photos passed in take precedence; otherwise the post's own items are converted.
            Items = capturePhotoFiles ?? postLocationPoint.Items.Select(CaptureUtilities.ToCapturePhotoFile).ToList();
            Location = BimSelection.From(postLocationPoint.Location);
        }

        public void Initialize()
        {
            // Only existing, non-outbox points are fetched; new and outbox points already hold
            // their data.
            if (!IsOutboxItem && !IsNew)
            {
                Update(true);
            }
            else
            {
                Setup();
            }
        }
        /// <summary>
        /// Async void, so callers cannot await it and exceptions inside the try are swallowed. The
        /// cache is tried first when asked, then the web service if online. For example, with
        /// getFromCache false and no internet nothing is fetched, NoData stays true and the "No
        /// connection" message is shown.
        /// </summary>
        public async void Update(bool getFromCache)
        {
            CaptureLocationPointCache cache = ProjectCache.Instance.GetCaptureLocationPointCache();
            APP_CaptureLocationPoint locationPoint = null;
            string errorTitle = L.T("An error occurred");
            string errorMessage = null;
            bool isConnectivityError = false;

            NoData = true;
            UpdateNoData(false, true);

            try
            {
                if (getFromCache)
                {
                    // Delete the item from the cache if it's outdated.
                    await CaptureUtilities.DeleteIfOutdated(LocationPointID);

                    // Try to fetch the object from the cache.
                    locationPoint = await cache.GetCaptureLocationPoint(LocationPointID);
                }
                // If the object couldn't be fetched from the cache, try to download it.
                if (locationPoint == null && DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    // Reached both when the cache was skipped and when it had no entry.
                    locationPoint = await cache.LoadCaptureLocationPointAsync(LocationPointID);
                }
            }
            catch (Exception ex)
            {
                // Manage errors from the WS or from the cache.
                isConnectivityError = CalbedexUtil.IsInternetConnectivityError(ex.Message);
            }

            // Display the corresponding error message if the item couldn't be retrieved from the cache.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable() || isConnectivityError)
            {
                // Other failures keep the generic title with no message.
                errorTitle = L.T("No connection");
                errorMessage = L.T("You can still add new photos and save.");
                if (CaptureType == CaptureTypeEnum.Image360)
                    errorMessage = L.T("You can still add new 360 photos and save.");
            }

            NoData = locationPoint == null;
            UpdateNoData(false, false, errorTitle, errorMessage, false);

            // On success the loaded point replaces the post, location and items, and Setup then
            // refreshes the view.
            if (locationPoint != null)
            {
                LocationPoint = locationPoint;
                PostLocationPoint = CaptureUtilities.ToPostLocationPoint(locationPoint);
                Location = BimSelection.From(locationPoint.Location);
                Items = locationPoint.Items.Select(CaptureUtilities.ToCapturePhotoFile).ToList();
                Setup();
            }
        }

        /// <summary>
        /// Types other than Photo and Image360 only get their name refreshed.
        /// </summary>
        void Setup()
        {
            LocationPointName = PostLocationPoint.Name;

            if (CaptureType == CaptureTypeEnum.Photo)
                OnPhotoAlbumChanged();
            else if (CaptureType == CaptureTypeEnum.Image360)
                SetCurrent360Item(Items.LastOrDefault());
        }

        /// <summary>
        /// Recomputes the empty-state text and notifies every property that depends on whether
        /// there are items.
        /// </summary>
        private void UpdateStatus()
        {
            NoDataText = null;
            NoData = !HasItems;

            if (!HasItems)
            {
                NoDataText = L.T("No photos");
                if (CaptureType == CaptureTypeEnum.Image360)
                    NoDataText = L.T("No 360 photos");
            }

            OnPropertyChanged(nameof(StatusIndicatorButtonTitle));
            OnPropertyChanged(nameof(HasItems));
            OnPropertyChanged(nameof(ShowBottomNavigationBar));
            OnPropertyChanged(nameof(SaveEnabled));
            SetStatusChanged();
        }

        #region 360 PHOTOS
        /// <summary>
        /// Does nothing when no 360 item is selected, for example after the last one is deleted.
        /// PageIndicator is one-based: index 0 of 3 items shows "1 of 3".
        /// </summary>
        public void SetupItem()
        {
            if (Current360Item == null)
            {
                return;
            }

            Caption = CalbedexUtil.FormatDate(Current360Item.CreationDate.ToLocalTime(), true);
            PageIndicator = string.Format(L.T("{0} of {1}"), IndexOfCurrentItem + 1, Items.Count);
            UpdatePreviousNextButtons();

            // Remote items are fetched asynchronously; local files are read synchronously on the
            // calling thread.
            if (Current360Item.IsRemoteFile)
            {
                DownloadImage();
            }
            else
            {
                byte[] bytes = File.ReadAllBytes(Current360Item.ImageURL);
                InvokeItem360Changed(bytes);
            }
        }

        /// <summary>
        /// Async void, so failures are reported only through UpdateNoData.
        /// </summary>
        private async void DownloadImage()
        {
            byte[] imageBytes = null;
            bool fail = false;
            string errorMessage = null;

            NoData = true;
            UpdateNoData(false, true);

            try
            {
                // The URL is captured before awaiting so the result can be matched against
                // whatever item is current when the download finishes.
                string imageName = Current360Item.ImageURL;
                imageBytes = await Task.Run(async () =>
                 {
                     // The data cache is checked first, and only a miss triggers GetOrDownload;
                     // both run off the UI thread.
                     byte[] bytes = DataCache.Instance.Get(imageName);
                     if (bytes == null)
                         bytes = (await DataCache.Instance.GetOrDownload(imageName)).GetBytes();

                     return bytes;
                 });

                // Make sure that the bytes correspond to the current item. This isn't certain since the image can be cancelled before downloading.
                if (string.Equals(imageName, Current360Item.ImageURL))
                    InvokeItem360Changed(imageBytes);
            }
            catch (Exception ex)
            {
                fail = true;
                errorMessage = ex.Message;
            }

            NoData = imageBytes == null;
            UpdateNoData(fail, false, L.T("An error occurred"), "", true, errorMessage);
        }

        /// <summary>
        /// Only 360 items flagged as new may be deleted.
        /// </summary>
        public bool CanDeleteCurrentItem => Current360Item != null && Current360Item.IsNew;
        #endregion

        #region SAVE
        /// <summary>
        /// Stops after CanSave's alert when validation fails.
        /// </summary>
        public void Save()
        {
            if (!CanSave())
                return;

            // Items to be added to the pictures upload queue
            List<ActionBinaryItem<APP_PostCaptureItem>> binaryItems = Items
                .Where(x => !x.IsRemoteFile)
                .Select(x =>
                {
                    // Only local files, not remote ones, are queued as binary uploads together
                    // with their converted post item.
                    return new ActionBinaryItem<APP_PostCaptureItem>(CaptureUtilities.ToPostCaptureLocationPointItem(x), x.ImageURL);
                })
                .ToList();

            // The items travel as the action's binaries rather than on the posted point.
            PostLocationPoint.Items = null;

            // Create the action that will be added to the pictures upload queue,
            // with the corresponding binaries and type of action
            CaptureAction action = new CaptureAction(ProjectCache.Instance.ProjectID, PostLocationPoint, CaptureType);
            action.AddPhotos(binaryItems, true);
            // The action is committed before Saved fires, so listeners see it already queued.
            Common.Caching.Synchronization.Outbox<CaptureAction>.Instance.CommitAction(action);

            InvokeSaved();
            // Done after the action is queued.
            CaptureUtilities.DeleteOutdatedItem(PostLocationPoint.ID);       // Finally delete the previously cached location point, if any.

            // Save the new registration mode
            ProjectCache.Instance.Settings.RegistrationMode = CaptureUtilities.ToRegistrationMode(CaptureType);
            // The capture type becomes the remembered registration mode.
            ProjectCache.Instance.Settings.Save();

            // Clear the recovery photos directory
            CaptureDataRecovery.Clear();
        }
        #endregion

        /// <summary>
        /// True when either the location or the item list was changed.
        /// </summary>
        public bool HasChanges()
        {
            if (LocationChanged)
                return true;

            if (IsChanged)
                return true;

            return false;
        }

        /// <summary>
        /// Rules are checked in order and only the first failure is shown: items, then location,
        /// then a non-blank name, then a name of at most 50 characters, so a 51-character name is
        /// rejected.
        /// </summary>
        private bool CanSave()
        {
            (string title, string message)? displayAlert = null;

            if (HasItems == false)
            {
                if (CaptureType == CaptureTypeEnum.Image360)
                    displayAlert = (L.T("No 360 photos"), L.T("Please add at least one 360 photo in order to proceed."));
                else
                    displayAlert = (L.T("No photos"), L.T("Please add at least one photo in order to proceed."));
            }
            else if (PostLocationPoint.Location == null)
            {
                displayAlert = (L.T("Location is required"), L.T("Please select a location on a drawing or in 3D."));
            }
            else if (string.IsNullOrWhiteSpace(PostLocationPoint.Name))
            {
                displayAlert = (L.T("Name is required"), L.T("Please specify a name in order to proceed."));
            }
            else if (PostLocationPoint.Name?.Length > 50)
            {
                displayAlert = (L.T("Name is too long"), string.Format(L.T("The name cannot be more than {0} characters."), 50));
            }

            if (displayAlert != null)
            {
                AppUtils.DisplayAlert(displayAlert.Value.title, displayAlert.Value.message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The guard relies on NextEnabled having been computed by UpdatePreviousNextButtons for
        /// the current index. The status is not refreshed because the list is unchanged.
        /// </summary>
        private void ShowNextItem()
        {
            if (NextEnabled == false)
                return;

            SetCurrent360Item(Items[IndexOfCurrentItem + 1], false);
        }

        private void ShowPreviousItem()
        {
            if (PreviousEnabled == false)
                return;

            SetCurrent360Item(Items[IndexOfCurrentItem - 1], false);
        }

        /// <summary>
        /// When the current item is not in the list the index is -1, which disables Previous. With
        /// 3 items and index 2, Previous is enabled and Next disabled.
        /// </summary>
        public void UpdatePreviousNextButtons()
        {
            var localItems = Items;
            int currentIndex = IndexOfCurrentItem;

            PreviousEnabled = currentIndex > 0;
            NextEnabled = currentIndex < localItems.Count - 1;
        }

        #region PUBLIC MANAGE ITEM METHODS
        /// <summary>
        /// The new file is appended and immediately becomes the displayed 360 item.
        /// </summary>
        public void AddCapture360Item(string filePath, DateTime createdUTC)
        {
            CapturePhotoFile item = new CapturePhotoFile { CreationDate = createdUTC, ImageURL = filePath, Type = CaptureType };
            AddItem(item);
            SetCurrent360Item(item);
        }

        public void Add360PhotosFromGallery(List<Photo360> photoBytes)
        {
            // The last photo of the added batch becomes current; an empty batch leaves nothing
            // selected.
            var items = photoBytes.Select(photo => new CapturePhotoFile { CreationDate = photo.CreatedUTC, ImageURL = photo.ImageFilePath, Type = CaptureType }).ToList();
            AddItems(items);
            SetCurrent360Item(items.LastOrDefault());
        }

        public void AddCapturePhotoItems(List<PhotoFile> photos)
        {
            var items = photos.Select(CaptureUtilities.ToCapturePhotoFile).ToList();
            AddItems(items);

            // AddItems has already refreshed the status; this also raises PhotoAlbumChanged, which
            // refreshes it again.
            OnPhotoAlbumChanged();
        }

        /// <summary>
        /// After removal the newest remaining item is shown, or none if the list is now empty.
        /// </summary>
        public void DeleteCurrentCapture360Item()
        {
            RemoveItem(Current360Item);
            SetCurrent360Item(Items.LastOrDefault());
        }
        #endregion
        #region PRIVATE MANAGE ITEM METHODS
        /// <summary>
        /// Navigation passes false for updateStatus because the item set is unchanged.
        /// </summary>
        void SetCurrent360Item(CapturePhotoFile item, bool updateStatus = true)
        {
            Current360Item = item;
            SetupItem();

            if (updateStatus)
            {
                UpdateStatus();
            }
        }

        public void AddItem(CapturePhotoFile item)
        {
            AddItems(new List<CapturePhotoFile> { item });
        }

        /// <summary>
        /// Builds a new list instead of mutating the current one, so the Items setter always
        /// receives a fresh instance. IsChanged is set first so that setter saves recovery data
        /// including photos.
        /// </summary>
        public void AddItems(List<CapturePhotoFile> items)
        {
            var mutableItems = Items.ToList();
            var allItems = mutableItems.Concat(items).ToList();

            IsChanged = true;
            Items = allItems;
            UpdateStatus();
        }

        /// <summary>
        /// List.Remove drops only the first match; an item not in the list leaves the contents as
        /// they were.
        /// </summary>
        public void RemoveItem(CapturePhotoFile item)
        {
            var mutableItems = Items.ToList();
            mutableItems.Remove(item);

            Items = mutableItems;
            IsChanged = true;
            UpdateStatus();
        }

        private void OnPhotoAlbumChanged()
        {
            PhotoAlbumChanged?.Invoke(this, EventArgs.Empty);
            UpdateStatus();
        }
        #endregion

        #region INVOKERS
        private void InvokeItem360Changed(byte[] imageBytes)
        {
            Item360Changed?.Invoke(this, imageBytes);
        }

        private void InvokeSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region GETTERS AND SETTERS
        /// <summary>
        /// Assigning rebuilds the bound gallery newest first, showing the thumbnail when there is
        /// one, then writes recovery data with the photos.
        /// </summary>
        public List<CapturePhotoFile> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                ImageCollectionItems = new ObservableCollection<ImageCollectionItem>(Items.OrderByDescending(x => x.CreationDate).Select(x => new ImageCollectionItem(x.HasThumbnail ? x.ThumbnailURL : x.ImageURL) { Data = x }));
                OnPropertyChanged(nameof(Items));
                OnPropertyChanged(nameof(ImageCollectionItems));
                OnPropertyChanged(nameof(PhotosFooterText));

                SaveRecoveryData(savePhotos: true);
            }
        }
        /// <summary>
        /// Returns -1 when no item is selected or the selected item is not in the list.
        /// </summary>
        private int IndexOfCurrentItem => Items.IndexOf(Current360Item);

        public int LocationPointID { get; }
        public bool IsOutboxItem { get; }

        public ObservableCollection<ImageCollectionItem> ImageCollectionItems { get; set; }

        /// <summary>
        /// Points that have not yet been saved have an ID of 0.
        /// </summary>
        public bool IsNew => LocationPointID == 0;
        public bool HasItems => Items?.Any() ?? false;
        public bool SaveEnabled => HasItems;
        public bool ShowBottomNavigationBar => (CaptureType == CaptureTypeEnum.Image360 && HasItems);
        public string PhotosFooterText => GetFooterText();

        /// <summary>
        /// Counts the gallery entries: null when empty, "1 photo" for one, "4 photos" for four.
        /// </summary>
        private string GetFooterText()
        {
            if (ImageCollectionItems == null || !ImageCollectionItems.Any())
                return null;

            int count = ImageCollectionItems.Count;
            if (count == 1)
                return L.T("1 photo");

            return string.Format(L.T("{0} photos"), count);
        }

        public BimSelection _Location;
        /// <summary>
        /// Changes are ignored for a null value or before the post exists. A default name is only
        /// filled in when the current name is blank.
        /// </summary>
        public BimSelection Location
        {
            get => _Location;
            set
            {
                _Location = value;
                if (value != null && PostLocationPoint != null)
                {
                    if (string.IsNullOrWhiteSpace(LocationPointName))
                        LocationPointName = CaptureUtilities.GetLocationPointDefaultName(value, CaptureType);

                    PostLocationPoint.Location = LocationUtilities.ToPostLocation(value);
                    SaveRecoveryData(savePhotos: false);
                }
            }
        }

        /// <summary>
        /// The name lives on PostLocationPoint, so the setter requires it to exist. A blank name
        /// falls back to a type-specific page title.
        /// </summary>
        public string LocationPointName
        {
            get => PostLocationPoint?.Name;
            set
            {
                PostLocationPoint.Name = value;

                string defaultName = (CaptureType == CaptureTypeEnum.Image360) ? L.T("360 photo") : L.T("Photo album");
                PageTitle = string.IsNullOrWhiteSpace(value) ? defaultName : value;
                SaveRecoveryData(savePhotos: false);
            }
        }

        public bool IsNew360Item => Current360Item?.IsNew ?? false;

        bool _LocationChanged = false;
        /// <summary>
        /// Keeps the post's own LocationChanged flag equal to this one; setting it requires a
        /// non-null PostLocationPoint.
        /// </summary>
        public bool LocationChanged
        {
            get => _LocationChanged;
            set => _LocationChanged = PostLocationPoint.LocationChanged = value;
        }

        string _PageIndicator;
        public string PageIndicator
        {
            get => _PageIndicator;
            set
            {
                _PageIndicator = value;
                OnPropertyChanged(nameof(PageIndicator));
            }
        }

        string _Caption;
        public string Caption
        {
            get => _Caption;
            set
            {
                _Caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        bool _PreviousEnabled;
        public bool PreviousEnabled
        {
            get => _PreviousEnabled;
            set
            {
                _PreviousEnabled = value;
                OnPropertyChanged(nameof(PreviousEnabled));
            }
        }

        bool _NextEnabled;
        public bool NextEnabled
        {
            get => _NextEnabled;
            set
            {
                _NextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
            }
        }

        bool _HasWriteAccess;
        public bool HasWriteAccess
        {
            get => _HasWriteAccess;
            set
            {
                _HasWriteAccess = value;
                OnPropertyChanged(nameof(HasWriteAccess));
            }
        }

        public string StatusIndicatorButtonTitle => IsNew ? L.T("Add") : L.T("Update");
        /// <summary>
        /// The capture type may only be switched on a brand-new point that did not come from the
        /// outbox.
        /// </summary>
        public bool CanChangeType => IsNew && !IsOutboxItem;
        #endregion

        #region DRAFTS
        /// <summary>
        /// Nothing is written until the items or the location have changed; savePhotos also stores
        /// the image files.
        /// </summary>
        public void SaveRecoveryData(bool savePhotos = false)
        {
            if (IsChanged || LocationChanged)
            {
                CaptureDataRecovery.Save(PostLocationPoint, Items, savePhotos, CaptureType);
            }
        }
        #endregion
    }
}
