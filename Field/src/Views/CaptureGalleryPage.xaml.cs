/*
 * Shows and edits one capture, either a photo album or a single 360 image, through a
 * CaptureGalleryViewModel that every constructor builds and hands to SetupUI. The page listens to
 * the view model's PhotoAlbumChanged, Item360Changed and Saved events. The first event that
 * matches the capture type creates the right viewer inside ViewerContainer. Menu, status-button
 * and grid actions start the camera, library, location, rename and delete flows, and each flow
 * passes its result back to the view model. Leaving goes through CancelHandler, which asks about
 * saving only when the view model reports changes. A completed save closes the modal and reports a
 * RegistrationSentResult through RegistrationSentCallback.
 */
using Common;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using MRG = MR.Gestures;

namespace Field.Views
{
	public partial class CaptureGalleryPage : ExtendedContentPage, IComposePage
    {
		/// <summary>
		/// Invoked by ViewModel_Saved after the modal is closed. It is also passed to
		/// SelectRegistrationTypePage when the title is tapped.
		/// </summary>
		public Action<RegistrationSentResult> RegistrationSentCallback { get; set; }		
		private CaptureGalleryViewModel ViewModel;
		/// <summary>
		/// Stays null until the first Item360Changed event arrives for an Image360 capture.
		/// </summary>
		private SphericalView Image360View;
		/// <summary>
		/// Stays null until the first PhotoAlbumChanged event arrives for a Photo capture, so
		/// DisposePage has nothing to dispose on 360 pages.
		/// </summary>
		private ImageCollectionView ImageCollectionView;

		#region Initialization
		public CaptureGalleryPage (APP_CaptureCompactItem captureCompactItem, CaptureTypeEnum captureType)
        {
			var viewModel = new CaptureGalleryViewModel(captureCompactItem, captureType);
			SetupUI(viewModel);
        }

		public CaptureGalleryPage(BimSelection selection, CaptureTypeEnum captureType, List<CapturePhotoFile> photoFiles = null)
		{
			var viewModel = new CaptureGalleryViewModel(selection, captureType, photoFiles);
			SetupUI(viewModel);
		}

		public CaptureGalleryPage(APP_PostCaptureLocationPoint postCaptureLocationPoint, CaptureTypeEnum captureType, List<CapturePhotoFile> capturePhotoFiles = null)
		{
			var viewModel = new CaptureGalleryViewModel(postCaptureLocationPoint, captureType, capturePhotoFiles);
			SetupUI(viewModel);
		}

		public CaptureGalleryPage(CaptureAction captureAction)
        {
			// Legacy actions pass null, so the view model gets no preloaded photos. Other actions
			// have their post-capture items converted to CapturePhotoFile.
			var photoFiles = captureAction.IsLegacyAction ?
				null :
				captureAction.GetPhotos<APP_PostCaptureItem>().Select(x => x.ToCapturePhotoFile()).ToList(); 
				var viewModel = new CaptureGalleryViewModel(captureAction.Data, captureAction.Type, photoFiles);
			SetupUI(viewModel);
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			SetSphericalViewVisibility(true);
		}

		protected override void OnDisappearing()
        {
			base.OnDisappearing();
			SetSphericalViewVisibility(false);
		}

		/// <summary>
		/// Returning true consumes the hardware back button, so the page only closes through
		/// CancelHandler's unsaved-changes logic.
		/// </summary>
		protected override bool OnBackButtonPressed()
        {
            CancelHandler();

            return true;
        }

        public override void DisposePage()
        {
            this.ImageCollectionView?.Dispose();
		}

		/// <summary>
		/// The binding context is set before InitializeComponent so XAML bindings resolve against
		/// the view model at once. The handlers are attached before Initialize so that any event
		/// raised during initialization still creates the viewer.
		/// </summary>
		private void SetupUI(CaptureGalleryViewModel viewModel)
		{
			ViewModel = viewModel;
			BindingContext = viewModel;
			InitializeComponent();
			this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

			ViewModel.PhotoAlbumChanged += ViewModel_PhotoAlbumChanged;
			ViewModel.Item360Changed += ViewModel_Item360Changed;
			ViewModel.Saved += ViewModel_Saved;
			ViewModel.Initialize();

			if (ViewModel.CanChangeType)
			{
				// The title is tappable only when the capture type may be changed.
				TitleLabelStack.AddClickGesture(ToolbarTitleClicked, null, true, default(Color), default(Color));
			}
		}
		#endregion

		#region Event handlers
		private void ToolbarTitleClicked(Xamarin.Forms.VisualElement sender)
		{
			// Passes whether unsaved changes exist as ConfirmBeforeSelection, and passes this page
			// as ParentPage.
			var page = new SelectRegistrationTypePage(0, ViewModel.CaptureType.ToRegistrationType(), ViewModel.Location, RegistrationSentCallback, false)
			{
				ParentPage = this,
				ConfirmBeforeSelection = ViewModel.HasChanges()
			};
			Navigation.PushPopupAsyncFixed(page);
		}

		private void ViewModel_PhotoAlbumChanged(object sender, EventArgs e)
		{
			// Creates the grid only once. Later album changes reach it through the bindings set in
			// InitializeImageViewer.
			if (ViewModel.CaptureType == CaptureTypeEnum.Photo && ImageCollectionView == null)
			{
				InitializeImageViewer();
			}
		}

		private void ViewModel_Item360Changed(object sender, byte[] image360Bytes)
		{
			// Photo pages ignore 360 updates. On a 360 page, the first update builds the sphere
			// and every update replaces its texture.
			if (ViewModel.CaptureType != CaptureTypeEnum.Image360)
			{
				return;
			}
			if(Image360View == null)
			{
				Initialize360Viewer();
			}
			SetSphericalViewImage(image360Bytes);
		}

		private async void ViewModel_Saved(object sender, EventArgs e)
		{
			// The modal is popped before the callback runs. A Photo capture is reported as
			// CapturePhotoAlbum, and every other type as Capture360.
			await this.Navigation.PopModalAsyncFixed();

			var result = new RegistrationSentResult
			{
				Mode = ViewModel.CaptureType == CaptureTypeEnum.Photo ? RegistrationMode.CapturePhotoAlbum : RegistrationMode.Capture360,
				Selection = ViewModel.Location,
				Type = ViewModel.CaptureType.ToRegistrationType()
			};
			RegistrationSentCallback?.Invoke(result);			
		}

		private void SetSphericalViewImage(byte[] imageBytes)
		{
			// The texture is set on the main thread, so this handler may be raised from another
			// thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Image360View?.SetTexture(new MemoryStream(imageBytes));
			});
		}

		private void SetSphericalViewVisibility(bool visible)
		{
			// Does nothing before a 360 image has arrived. Only Android toggles renderer
			// visibility, while every platform refreshes the renderer when the page reappears.
			if (Image360View == null)
			{
				return;
			}
			if (Device.RuntimePlatform == Device.Android)
			{
				Image360View.SetRendererVisibility(visible);
			}
			if (visible)
			{
				Image360View.Renderer.RequestRefresh();
			}
		}

		public void OnCloseClicked(object sender, EventArgs e)
        {
			CancelHandler();
        }

        public async void OnMoreClicked(object sender, EventArgs e)
        {
            var is360Photo = ViewModel.CaptureType == CaptureTypeEnum.Image360;

            // Without write access, rename, camera and library are disabled, and the location item
            // switches to a view-only label.
            var rename = new ActionSheetItem(L.T("Rename"), imageUrl: CalbedexUtil.OnPlatform("Pencil.png", "Compose.png"), isDisabled: !ViewModel.HasWriteAccess);
			var changeLocation = new ActionSheetItem(L.T(ViewModel.HasWriteAccess ? "Change location" : "View location"), imageUrl: "LocationPin.png");
            var addFromCamera = new ActionSheetItem(is360Photo ? L.T("Take 360 photo") : L.T("Take photo"), imageUrl: "Camera.png", isDisabled: !ViewModel.HasWriteAccess);
            var addFromPhotoGallery = new ActionSheetItem(L.T("Add from photo library"), imageUrl: "Photos.png", isDisabled: !ViewModel.HasWriteAccess);
            var deletePhoto = new ActionSheetItem(is360Photo ? L.T("Delete current 360 photo") : L.T("Delete current photo"), imageUrl: "Trash.png", isDisabled: !ViewModel.CanDeleteCurrentItem);
            var showSupportedDevices = new ActionSheetItem(L.T("Supported cameras"), imageUrl: "Info.png");

            // Delete and Supported cameras are offered only for 360 captures. Album photos are
            // deleted from the grid or the gallery instead.
            var items = new List<ActionSheetItem> { addFromCamera, addFromPhotoGallery, rename, changeLocation };
			if (is360Photo)
			{
				items.Add(deletePhoto);
				items.Add(showSupportedDevices);
			}
            // The result is matched by reference, so a dismissed sheet matches no item and nothing
            // happens.
            var result = await ActionSheet.Show(items);
            if (result == rename)
            {
				ShowTextAlert();
            }
			else if (result == changeLocation)
			{				
				ShowLocationPage();
			} 
            else if (result == addFromCamera)
            {
				AddNewItem();
            }
            else if (result == deletePhoto)
            {
                DeleteCurrentPhoto();
            }
            else if (result == showSupportedDevices)
            {
                ShowSupportedDevices();
            } 
            else if (result == addFromPhotoGallery)
            {
                AddPhotosFromGallery();
            }
		}

        private async void ShowSupportedDevices()
        {
            // The separator is also put in front of the joined list, so the first camera name
            // starts on its own bulleted line like the rest.
            var nl = Device.RuntimePlatform == Device.Android ? "\n\t• " : "\n• ";
            var cameras = SupportedCamera360.GetSupportedCameras().Select(x => x.DisplayName);
            var message = nl + CalbedexUtil.Join(nl, cameras);
            var setup = await DisplayAlert(L.T("Supported cameras"), message, L.T("Setup"), L.T("OK"));
            // The accept button is Setup, so true opens the 360 camera setup popup.
            if (setup == true)
            {
                var popup = new Setup360CameraPopupPage();
				await Navigation.PushPopupAsyncFixed(popup);
			}
        }

        private void DeleteCurrentPhoto()
        {
            // The menu item is only shown as disabled, so the rule is checked again here.
            if (!ViewModel.CanDeleteCurrentItem)
            {
                return;
            }
            Analytics.TrackEvent("Capture", "Delete current photo", ViewModel.CaptureType.ToAnalyticLabel());
            ViewModel.DeleteCurrentCapture360Item();
        }

        private void ShowTextAlert()
        {
            var textAlert = new TextAlert(
            L.T("Location name"),
            ViewModel.LocationPointName,
            50,
            (res) =>
            {
                // Only a non-null result whose text differs from the current name marks the
                // capture changed. Re-entering the same name changes nothing.
                if (res != null && ViewModel.LocationPointName != res.Text)
                {
                    Analytics.TrackEvent("Capture", "Rename", ViewModel.CaptureType.ToAnalyticLabel());
                    ViewModel.IsChanged = true;
                    ViewModel.LocationPointName = res.Text;
                }
            });
            textAlert.Display();
        }

        private async void ShowLocationPage()
        {
            var mode = ViewModel.HasWriteAccess ? Mode.SelectLocation : Mode.ViewLocation;
            Analytics.TrackEvent("Capture", System.Enum.GetName(typeof(Mode), mode), ViewModel.CaptureType.ToAnalyticLabel());

            // Works on a clone, so the view model's location changes only in
            // DrawingPage_OnLocationSelected. With no location, it starts from the project
            // settings.
            var selection = ViewModel.Location?.Clone() ?? BimSelection.From(ProjectCache.Instance.Settings);
            DrawingPage page = new DrawingPage(selection, mode, ViewModel.HasWriteAccess, true);
            page.LocationSelected += DrawingPage_OnLocationSelected;
            page.Popped += DrawingPage_OnPopped;
            await Navigation.PushAsyncFixed(page, true);
        }

        /// <summary>
        /// Detaches both handlers once the drawing page is popped, so that page keeps no reference
        /// to this one.
        /// </summary>
        private void DrawingPage_OnPopped(object sender, EventArgs e)
        {
            var page = (DrawingPage)sender;
            page.LocationSelected -= DrawingPage_OnLocationSelected;
            page.Popped -= DrawingPage_OnPopped;
        }

        private async void DrawingPage_OnLocationSelected(object sender, BimSelection selection)
        {
			// The change flag is set before the location is replaced, and then the drawing page is
			// popped.
			ViewModel.LocationChanged = true;
			ViewModel.Location = selection;
			await Navigation.PopAsyncFixed(true);
        }

		private void AddNewItem()
		{
			// Capture types other than Photo and Image360 add nothing.
			switch (ViewModel.CaptureType)
			{
				case CaptureTypeEnum.Photo:
					AddCameraPhoto();
					break;
				case CaptureTypeEnum.Image360:
					Add360Photo();
					break;
			}
		}

		private async void AddCameraPhoto()
		{            
            // A refusal of storage permission shows the denied alert and never opens the camera
            // page.
            var hasPermission = await PermissionUtil.RequestPermission(Permission.Storage);
            if (!hasPermission)
            {
                PermissionUtil.ShowPermissionDeniedAlert(Permission.Storage);
                return;
            }

            var photoPage = new AddPhotoPage();
            // The handlers are declared before PopModal so it can detach exactly these delegate
            // instances from photoPage.
            EventHandler<List<PhotoFile>> onFinished = null;
            EventHandler OnCancelled = null;

            void PopModal()
			{
                photoPage.Finished -= onFinished;
                photoPage.Cancelled -= OnCancelled;
                Navigation.PopModalAsyncFixed();
            }

            OnCancelled = (sender, args) => { PopModal(); };
            // The modal is closed before the photos are added to the view model.
            onFinished = (s1, photos) => { Analytics.TrackEvent("Capture", "Add photo", ViewModel.CaptureType.ToAnalyticLabel()); PopModal(); ViewModel.AddCapturePhotoItems(photos); };

            photoPage.Finished += onFinished;
            photoPage.Cancelled += OnCancelled;

            await Navigation.PushModalAsyncFixed(photoPage);
        }
		
		private async void AddPhotosFromGallery()
		{
            Analytics.TrackEvent("Capture", "Add from gallery", ViewModel.CaptureType.ToAnalyticLabel());
            // Unlike the camera path, a refusal here returns without an alert.
            var hasPermission = await PermissionUtil.RequestPhotoGalleryPermission();

            if (!hasPermission)
            {
                return;
            }

            // The picker and its callback are chosen by capture type. Both callbacks are view
            // model methods.
            if (ViewModel.CaptureType == CaptureTypeEnum.Image360)
            {
                DependencyServiceFactory.PhotoUtil.Show360PhotoPicker(ViewModel.Add360PhotosFromGallery);
            }
            else
            {
                DependencyServiceFactory.PhotoUtil.ShowPhotoPicker(ViewModel.AddCapturePhotoItems);
            }
		}

        private async void Add360Photo()
		{
            var photo360Mgr = new Photo360Manager(this);
			var photo = await photo360Mgr.TakePicture();
			// A null photo ends the flow without tracking or changing anything.
			if (photo == null)
			{
				return;
			}

            Analytics.TrackEvent("Capture", "Add photo", ViewModel.CaptureType.ToAnalyticLabel());
            ViewModel.AddCapture360Item(photo.ImageFilePath, photo.CreatedUTC);
		}

		private async void CancelHandler()
		{
			// An unchanged capture clears recovery data and closes at once. A changed one prompts,
			// and Cancel or dismissing the sheet keeps the page open.
			if (!ViewModel.HasChanges())
			{
                CaptureDataRecovery.Clear();
				await this.Navigation.PopModalAsyncFixed();
			}
			else
			{
				// The chosen action is compared with the same localized strings, so the labels and
				// the comparisons must use identical keys.
				var action = await DisplayActionSheetFixed(L.T("Do you want to save the changes?"), L.T("Cancel"), L.T("Discard changes"), L.T("Save changes"));
				if (action == L.T("Discard changes"))
				{					
					await this.Navigation.PopModalAsyncFixed();
					CaptureDataRecovery.Clear();
				}
				else if (action == L.T("Save changes"))
				{
					// Saving does not close the page here. ViewModel_Saved pops it once the view
					// model raises Saved.
					ViewModel.Save();
				}
			}
		}

		public void PageStatusIndicator_ButtonClicked(object sender, EventArgs e)
		{
			// A new capture starts adding an item. An existing capture with no items calls
			// Update(false), and any other state calls SetupItem.
			if (ViewModel.IsNew)
			{
				AddNewItem();
			}
			else if (!ViewModel.HasItems)
			{
				ViewModel.Update(false);
			}
			else
			{
				ViewModel.SetupItem();
			}
		}
		#endregion
		private void Initialize360Viewer()
		{
			Image360View = new SphericalView
			{
				BackgroundColor = Color.Black,
				IsLivestream = false,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Replaces whatever ViewerContainer held before.
			ViewerContainer.Content = Image360View;
		}

		private void InitializeImageViewer()
		{
			ImageCollectionView = new ImageCollectionView()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ScrollViewPadding = new Thickness(0, FieldUtilities.FakeNavigationBarHeight, 0, 0),
				ItemTappedCommand = new ClickCommand(ImageCollectionView_OnItemTapped),
				ItemLongPressedCommand = new ClickCommand(ImageCollectionView_OnItemLongPressed)
			};
			// Bound by property name against the page's BindingContext, which is the view model,
			// so the grid follows ImageCollectionItems and PhotosFooterText.
			ImageCollectionView.SetBinding(ImageCollectionView.ItemsProperty, nameof(ViewModel.ImageCollectionItems));
			ImageCollectionView.SetBinding(ImageCollectionView.FooterTextProperty, nameof(ViewModel.PhotosFooterText));
			ViewerContainer.Content = ImageCollectionView;
		}

		async void ImageCollectionView_OnItemLongPressed(object arg)
		{
			AppUtils.PerformHapticFeedback();

			var item = (ImageCollectionItem)arg;
			var photo = (CapturePhotoFile)item.Data;

			var open = new ActionSheetItem(L.T("Show"), imageUrl: "Photo.png");
			var delete = new ActionSheetItem(L.T("Delete"), imageUrl: "Trash.png");

			var items = new List<ActionSheetItem> { open };
			// Delete is offered only for photos marked IsNew.
			if (photo.IsNew)
			{
				items.Add(delete);
			}
			var result = await ActionSheet.Show(items);

			if (result == open)
			{
				ShowGalleryPage(item);
			}
			else if (result == delete)
			{
				var showConfirmDelete = await DisplayAlert(L.T("Are you sure you want to delete this photo?"), null, L.T("Delete"), L.T("Cancel"));
				if (showConfirmDelete)
				{
					ViewModel.RemoveItem(photo);
				}
			}
		}

		private void ImageCollectionView_OnItemTapped(object arg)
		{
			var item = (ImageCollectionItem)arg;
			ShowGalleryPage(item);
		}

		private async void ShowGalleryPage(ImageCollectionItem item)
		{
			var deleteItem = new ToolbarItem
			{
				Icon = "Trash.png",
				Command = new ClickCommand(GalleryPage_DeletePhotoClicked)
			};
			var toolbarItems = new List<ToolbarItem>();
			// The trash icon appears when any item is new, even while an existing photo is shown.
			// GalleryPage_DeletePhotoClicked then rejects photos with a nonzero ID.
			if (ViewModel.Items.Any(x => x.IsNew))
			{
				toolbarItems.Add(deleteItem);
			}

			var photo = (CapturePhotoFile)item.Data;
			var galleryItems = ViewModel.ImageCollectionItems.Select(x => x.ToGalleryItem()).ToList();
			var galleryPage = new GalleryPage(photo.ImageURL, galleryItems, toolbarItems);
			galleryPage.Closed += GalleryPage_CloseHandler;
			// Android shows the gallery modally and other platforms push it. CloseGalleryPage
			// reverses the same way.
			if (Device.RuntimePlatform == Device.Android)
			{
				await Navigation.PushModalAsyncFixed(galleryPage);
			}
			else
			{
				await Navigation.PushAsyncFixed(galleryPage);
			}
		}

		private void GalleryPage_CloseHandler(object sender, EventArgs e)
		{
			CloseGalleryPage((GalleryPage)sender);
		}

		private void CloseGalleryPage(GalleryPage galleryPage)
		{
			galleryPage.Closed -= GalleryPage_CloseHandler;
			if (Device.RuntimePlatform == Device.Android)
			{
				galleryPage.Navigation.PopModalAsyncFixed();
			}
			else
			{
				galleryPage.Navigation.PopAsyncFixed();
			}
		}

		async void GalleryPage_DeletePhotoClicked(object obj)
		{
			var galleryPage = (GalleryPage)obj;
			var galleryItem = galleryPage.CurrentItem;

			var photo = (CapturePhotoFile)galleryItem.Data;
			// A nonzero ID marks a stored photo, and stored photos cannot be deleted here.
			if (photo.ID != 0)
			{
				await DisplayAlert(L.T("Only new photos can be deleted"), null, L.T("OK"));
				return;
			}
			var showConfirmDelete = await DisplayAlert(L.T("Are you sure you want to delete this photo?"), null, L.T("Delete"), L.T("Cancel"));
			if (showConfirmDelete)
			{
				ViewModel.RemoveItem(photo);
				// If photos remain, only the shown item leaves the gallery. Otherwise the gallery
				// closes because it has nothing left to show.
				if (ViewModel.Items.Any())
				{
					galleryPage.RemoveItem(galleryItem);
				}
				else
				{
					CloseGalleryPage(galleryPage);
				}
			}
		}

		/// <summary>
		/// Lets other code mark the capture as changed, so CancelHandler prompts before leaving.
		/// </summary>
		public void SetIsChanged()
		{
			ViewModel.IsChanged = true;
		}
	}
}
