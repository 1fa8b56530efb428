/*
 * Runs the drawing screen's 2D tile view and its optional 3D cube view. It lays the two panes out
 * by screen orientation, creating the cube view on first use, and drives measuring in both views.
 * It also handles 360-photo capture, augmented reality and the "more" action sheet. For
 * screenshots, TakeScreenshots clears the stored bytes, asks each visible view for an image and
 * queues a callback. Each ScreenshotTaken handler stores its bytes and drains screenShotQueue once
 * every expected image has arrived. Measuring state lives in ViewModel flags that the start and
 * stop methods set together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Resources;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Views;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.Views.Popups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Field.Views
{
	public partial class DrawingPage : ExtendedContentPage
	{
		/// <summary>
		/// A null photo means nothing was captured, so no preview page opens. The two handlers
		/// attached here are removed again in Preview360PagePopped.
		/// </summary>
		private async void Take360Photo(CaptureDrawingCalloutItem item)
		{
			var photoManager = new Photo360Manager(this);
			var photo = await photoManager.TakePicture();
			if (photo == null)
				return;
			
			var preview360Page = new Photo360PreviewPage(photoManager, photo, item);
			preview360Page.ConfirmClicked += Preview360PageConfirmClicked;
			preview360Page.Popped += Preview360PagePopped;
			
			await Navigation.PushModalAsyncFixed(preview360Page, true);
		}

		private async void Preview360PageConfirmClicked(object sender,
			Photo360PreviewPageResult result)
		{
			// Confirming records the quick-add event, adds the photo to the callout item carried
			// by the preview page, then closes the modal. Closing it raises Popped, which
			// unsubscribes.
			Analytics.TrackEvent("Capture", "Quick add",
				ViewModel.RegistrationMode.ToCaptureType().ToAnalyticLabel());
			
			// The cast relies on DataObject being the CaptureDrawingCalloutItem handed to
			// Photo360PreviewPage in Take360Photo.
			CaptureUtilities.QuickAdd((CaptureDrawingCalloutItem) result.DataObject, result.Photo.ImageFilePath, result.Photo.CreatedUTC);
			await Navigation.PopModalAsyncFixed(true);
		}

		private void Preview360PagePopped(object sender, EventArgs e)
		{
			// Detaching both handlers stops the popped page's events from holding delegates bound
			// to this page.
			var preview360Page = (Photo360PreviewPage) sender;
			preview360Page.ConfirmClicked -= Preview360PageConfirmClicked;
			preview360Page.Popped -= Preview360PagePopped;
		}

		private void TakeScreenshots(Action ready)
		{
			// The stored bytes are cleared before new screenshots are requested, because the
			// handlers read null as "not arrived yet".
			ResetCurrentScreenshot();

			// In full-screen 3D no 2D image is requested; CubeView_ScreenshotTaken then drains the
			// queue without waiting for 2D bytes.
			if (!ViewModel.ShowingFullScreen)
				TileView.TakeScreenshot();
			if (CubeView != null && ViewModel.Showing3D)
				CubeView.TakeScreenshot();
			
			lock (screenShotQueue)
			{
				// The callback runs later, from whichever ScreenshotTaken handler completes the
				// set, not from this method.
				screenShotQueue.Enqueue(ready);
			}
		}

		private void TileView_ScreenshotTaken(object sender, byte[] screenshotBytes2D)
		{
			ViewModel.Selection.TileViewScreenshotBytes = screenshotBytes2D;
			lock (screenShotQueue)
			{
				// The queue drains when 3D is hidden or its bytes are already stored. Example: 3D
				// shown and the 2D image arrives first, so CubeViewScreenshotBytes is still null
				// and nothing runs until CubeView_ScreenshotTaken.
				if ((ViewModel.Showing3D && (ViewModel.Selection.CubeViewScreenshotBytes != null)) || (!ViewModel.Showing3D))
				{
					while (screenShotQueue.Count > 0)
					{
						// Each queued action is removed and invoked once while the lock is held.
						screenShotQueue.Dequeue()();
					}
				}
			}
		}

		private void CubeView_ScreenshotTaken(object sender, byte[] screenshotBytes3D)
		{
			ViewModel.Selection.CubeViewScreenshotBytes = screenshotBytes3D;
			lock (screenShotQueue)
			{
				// Mirrors the 2D handler: the queue drains when the 2D bytes are present, or when
				// full screen meant no 2D image was requested.
				if ((ViewModel.Selection.TileViewScreenshotBytes != null) || (ViewModel.ShowingFullScreen))
				{
					while (screenShotQueue.Count > 0)
					{
						screenShotQueue.Dequeue()();
					}
				}
			}
		}

		private void ResetCurrentScreenshot()
		{
			// The layout orientation is stored next to the images so users of the screenshots know
			// how the panes were arranged.
			ViewModel.Selection.DrawingViewIsHorizontalLayout = IsHorizontalLayout;
			ViewModel.Selection.CubeViewScreenshotBytes = null;
			ViewModel.Selection.TileViewScreenshotBytes = null;
		}

		public async Task DisposeGPUBuffers()
		{
			// Does nothing unless the cube view exists and 3D is showing.
			if (!CanDisposeGPUBuffers)
				return;
			// A fresh completion source is created before disposal is requested, so the
			// GPUBuffersDisposed event completes this call's task. The wait then ends at whichever
			// comes first, that event or 500 ms, and the timeout raises no error.
			disposeGPUTcs = new TaskCompletionSource<Boolean>();
			CubeView.DisposeGPUBuffers();
			await Task.WhenAny(disposeGPUTcs.Task, Task.Delay(500));
		}

		private void CubeView_GPUBuffersDisposed(object sender, EventArgs eventArgs)
		{
			// TrySetResult lets a repeated or late event pass without throwing on an already
			// completed task.
			disposeGPUTcs.TrySetResult(true);
		}

		public bool CanDisposeGPUBuffers => CubeView != null && ViewModel.Showing3D;

		private async void MoreButton_OnButtonClicked(object sender, EventArgs e)
		{
			if (ViewModel.Selection == null)
				return;
			var infoLabel = L.T("Drawing information");
			var prepareOfflineLabel = L.T("Prepare for offline");
			var makeAvailableOffline = L.T("Make available offline");
			var removeFromDevice = L.T("Remove from device");
			var measureLabel = L.T("Measure");
			// Modes not listed below leave this empty, so no update entry is offered for them.
			var updateRegistrationsLabel = "";
			switch (ViewModel.RegistrationManager.Mode)
			{
				case RegistrationMode.Task:
					updateRegistrationsLabel = L.T("Update tasks");
					break;
				case RegistrationMode.Form:
					updateRegistrationsLabel = L.T("Update forms");
					break;
				case RegistrationMode.InspectionPlan:
				case RegistrationMode.TestPlan:
					updateRegistrationsLabel = L.T("Update registrations");
					break;
				case RegistrationMode.Capture360:
					updateRegistrationsLabel = L.T("Update 360 photos");
					break;
				case RegistrationMode.CapturePhotoAlbum:
					updateRegistrationsLabel = L.T("Update photo albums");
					break;
			}

			// Can be null. The offline toggle and its actions below only act when a cached file
			// was found.
			var drawing = ProjectCache.Instance.GetFileStoreFileCache().Get(ViewModel.Selection.Drawing);
			var buttons = new List<string> { infoLabel };
			if (ViewModel.Selection.CanMeasure)
				buttons.Add(measureLabel);
			// Offline preparation is offered only when viewing registrations on a drawing that is
			// not separate, and not in 360 or photo-album modes. Separate drawings instead get an
			// add or remove toggle, chosen by whether FileOfflineManager already has the file
			// selected.
			if (ViewModel.Mode == Mode.ViewRegistrations && !ViewModel.Selection.IsSeparate 
				&& ViewModel.RegistrationMode != RegistrationMode.Capture360 && ViewModel.RegistrationMode != RegistrationMode.CapturePhotoAlbum)
				buttons.Add(prepareOfflineLabel);
			if (ViewModel.Selection?.IsSeparate ?? false)
				buttons.Add(FileOfflineManager.Instance.IsSelected(drawing) ? removeFromDevice : makeAvailableOffline);
			if (!String.IsNullOrWhiteSpace(updateRegistrationsLabel) && ViewModel.ShowFilterButton)
				buttons.Add(updateRegistrationsLabel);
			
			CloseBottomSheet2D();
			// The chosen button text is compared to each label to pick the branch; cancel matches
			// none of them.
			var result = await DisplayActionSheet(null, L.T("Cancel"), null, buttons.ToArray());
			if (result == infoLabel)
			{
				var drawingID = ViewModel.Selection.Drawing?.ID ?? 0;
				var fileStoreFileID = ProjectCache.Instance.Bim.GetUploadID(drawingID);
				if (drawing != null)
					await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new FileInfoPage(drawing)));
				else if (fileStoreFileID != null)
					await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new FileInfoPage(fileStoreFileID.Value)));
				else if (!ViewModel.Selection.BimDrawing?.IsDrawing ?? false)
					await DisplayAlert(L.T("No info"), L.T("This drawing is autogenerated and no file information is available."), L.T("OK"));
				else
					await Navigation.PushPopupAsyncFixed(new ElementInfoPage(ElementInfoType.Drawing, ViewModel.Selection));
			}
			else if (result == prepareOfflineLabel)
			{
				var activityPopup = new ActivityPopupPage(ViewModel.GetOfflineViewModel());

				// The local handler detaches itself and closes popups on the main thread, so each
				// popup instance is handled once.
				void OfflineDownloadClosed(object s, ActivityPopupViewModelBase.ClosedEvent args)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						(s as ActivityPopupPage).Closed -= OfflineDownloadClosed;
						Navigation.PopAllPopupAsyncFixed(true);
					});
				}

				activityPopup.Closed += OfflineDownloadClosed;

				await Navigation.PushPopupAsyncFixed(activityPopup);
			}
			else if (result == measureLabel)
			{
				Analytics.TrackEvent("Measure", "Start", "2D");
				
				StartMeasuring2D();
			}
			else if (result == makeAvailableOffline && drawing != null)
				FileOfflineManager.Instance.Add(drawing);
			else if (result == removeFromDevice && drawing != null)
				FileOfflineManager.Instance.Remove(drawing);
			else if (result == updateRegistrationsLabel)
				ViewModel.RegistrationManager.Update();
		}
		
		private void ViewModel_Opening3D(object sender, EventArgs e)
		{
			Open3D();
		}

		private void ViewModel_Closing3D(object sender, EventArgs e)
		{
			Close3D();
		}
		
		private void UpdateLayout(bool cubeVisible, Action callback = null)
		{

			// All layout work is posted to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				var createCubeView = false;
				if (CubeView == null)
				{
					CreateCubeView();
					createCubeView = true;
				}
				CubeView.DisplayMeasurementsAsMetric = ProjectCache.Instance.Bim.Site?.IsMetric ?? true;
				// The cube view is added once and lowered so the other children of Grid3D stay
				// drawn above it.
				if (cubeVisible && !Grid3D.Children.Contains(CubeView))
				{
					Grid3D.Children.Add(CubeView);
					Common.Utilities.Utilities.LowerChild(Grid3D, CubeView);
				}

				// Before the grid is measured its size is negative, so the orientation and pane
				// sizes are not computed yet.
				if (MainGrid.Width < 0 || MainGrid.Height < 0)
					return;
				IsHorizontalLayout = MainGrid.Width >= MainGrid.Height;
				if (IsHorizontalLayout)
				{
					CubeView.Padding = new Thickness(0.5, 0, 0, 0);
					Grid.SetRow(Grid3D, 0);
					Grid.SetColumn(Grid3D, 1);
					MainGrid.RowDefinitions[1].Height = 0;
					// The 3D column takes two thirds of the width on tablets, otherwise the larger
					// of the height and half the width. Example on a phone: 800x400 gives max(400,
					// 400) = 400.
					var paneWidth3D = Device.Idiom == TargetIdiom.Tablet ? MainGrid.Width * 2.0 / 3.0 : Math.Max(MainGrid.Height, MainGrid.Width / 2.0);
					MainGrid.ColumnDefinitions[1].Width = cubeVisible ? (ViewModel.ShowingFullScreen ? MainGrid.Width : paneWidth3D) : 0;
				}
				else
				{
					CubeView.Padding = new Thickness(0, 0.5, 0, 0);
					Grid.SetRow(Grid3D, 1);
					Grid.SetColumn(Grid3D, 0);
					MainGrid.ColumnDefinitions[1].Width = 0;
					var paneHeight3D = Device.Idiom == TargetIdiom.Tablet ? MainGrid.Height * 2.0 / 3.0 : Math.Max(MainGrid.Width, MainGrid.Height / 2.0);
					MainGrid.RowDefinitions[1].Height = cubeVisible ? (ViewModel.ShowingFullScreen ? MainGrid.Height : paneHeight3D) : 0;
				}

				// In full screen Grid2D moves to index 1 in both row and column. That row or
				// column has zero size in the current orientation, so the 2D pane collapses while
				// 3D fills the page.
				var fullScreenIndex = ViewModel.ShowingFullScreen && cubeVisible ? 1 : 0;
				Grid.SetRow(Grid2D, fullScreenIndex);
				Grid.SetColumn(Grid2D, fullScreenIndex);
				TileView?.RequestRefresh();
				if (cubeVisible)
					CubeView?.RequestRefresh(true);

				if (CubeView.IsVisible)
				{
					Expand3DButton.VerticalOptions = IsHorizontalLayout ? LayoutOptions.Center : LayoutOptions.Start;
					Expand3DButton.HorizontalOptions = IsHorizontalLayout ? LayoutOptions.Start : LayoutOptions.Center;

					if (ViewModel.ShowingFullScreen)
					{
						// The top safe-area inset plus 4 shifts the expand button clear of the
						// notch, along the axis that matches the orientation.
						var safeAreaTop = DependencyServiceFactory.AppUtils.GetSafeAreaInset(false).Top + 4;
						Expand3DButton.TranslationY = IsHorizontalLayout ? 0 : safeAreaTop;
						Expand3DButton.TranslationX = IsHorizontalLayout ? safeAreaTop : 0;
						Expand3DButton.Rotation = IsHorizontalLayout ? 90 : 180;
					}
					else
					{
						Expand3DButton.TranslationY = IsHorizontalLayout ? 0 : -10;
						Expand3DButton.TranslationX = IsHorizontalLayout ? -10 : 0;
						Expand3DButton.Rotation = IsHorizontalLayout ? -90 : 0;
					}
				}
				
				CubeView.AllowElevationControl = ViewModel.AllowElevationControl;
					
				UpdateButtonMargins();
				// The callback is skipped on the pass that created the cube view.
				if (!createCubeView)
					callback?.Invoke();
			});
		}

		private void UpdateButtonMargins()
		{
			// Use 5 constantly
			var buttonMargin = new Thickness(5);
			var safeAreaInset = DependencyServiceFactory.AppUtils.GetSafeAreaInset(false);
			var deviceSize = (Size) DependencyServiceFactory.AppUtils.GetDeviceDimensions();
			// Top buttons sit below PageStatusStackLayout by adding its height, or 0 when it is
			// absent, to the 5-unit margin.
			var buttonMarginTop = Common.Utilities.Utilities.Add(buttonMargin, new Thickness(0, PageStatusStackLayout?.Height ?? 0, 0, 0));
			var landscapeMode = deviceSize.Width > deviceSize.Height;
			// The bottom safe-area inset replaces the bottom margin only when the device reports
			// one and AccountForSafeArea is set.
			var buttonMarginBottomLeftRight = safeAreaInset.Bottom > 0 && AccountForSafeArea
				? new Thickness(buttonMargin.Left, buttonMargin.Top, buttonMargin.Right, safeAreaInset.Bottom)
				: buttonMargin;

			StatusBarOverlay.HeightRequest = safeAreaInset.Top;
			Stack2DTopCenterButtons.Margin = buttonMarginTop;
			Frame2DTopRightButtons.Margin = buttonMarginTop;
			Stack2DTopLeftButtons.Margin = buttonMarginTop;
			Stack3DTopRightButtons.Margin = landscapeMode ? buttonMarginTop : buttonMargin;
			Frame3DBottomLeftButtons.Margin = buttonMarginBottomLeftRight;
			Frame3DBottomRightButtons.Margin = buttonMarginBottomLeftRight;
			Stack3DScreenShotButtons.Margin = buttonMarginBottomLeftRight;
			Stack3DMeasureButtons.Margin = new Thickness(buttonMargin.Left+5, buttonMargin.Top, buttonMargin.Right, buttonMargin.Bottom+5);

			var is3DOnlyMode = ViewModel.Showing3D && (!ViewModel.ShowBackButton && !ViewModel.ShowClose2DButton 
				|| ViewModel.Mode == Mode.ScreenCapture);
			// Uses the shorter device side, minus 160 unless only 3D is shown. Example: 390x844
			// gives 390 - 160 = 230.
			Stack2DTopCenterButtons.WidthRequest = Math.Min(deviceSize.Width, deviceSize.Height) - (is3DOnlyMode ? 0 : 160);
			// The shorter side minus both bottom frames and four right margins, that is 4 × 5 =
			// 20.
			Stack3DScreenShotButtons.WidthRequest = Math.Min(deviceSize.Width, deviceSize.Height) - (Frame3DBottomRightButtons.Width + Frame3DBottomLeftButtons.Width + (buttonMargin.Right * 4));
		}

		/// <summary>
		/// Tapped and ElementSelected share one handler. The screenshot and GPU-disposal events
		/// feed the flows above, and IsVisible is bound two-way to Show3DView.
		/// </summary>
		private void CreateCubeView()
		{
			CubeView = new ThreeDView(ViewModel.FreeEngineReady);
			CubeView.Tapped += CubeView_Tapped;
			CubeView.Rotated += CubeView_Rotated;
			CubeView.Moved += CubeView_Moved;
			CubeView.ElementSelected += CubeView_Tapped;
			CubeView.ScreenshotTaken += CubeView_ScreenshotTaken;
			CubeView.GPUBuffersDisposed += CubeView_GPUBuffersDisposed;
			CubeView.SetBinding(IsVisibleProperty, "Show3DView", BindingMode.TwoWay);
		}

		private void TakeScreenShot_Clicked(object sender, EventArgs e)
		{
			// The tap and measure-start spots are hidden in 2D before capture begins.
			if (ViewModel.IsMeasuring)
			{
				TileView?.HideSpot(new Common.Resources.ResourceManager.Type[] { Common.Resources.ResourceManager.Type.ScreenTap });
				TileView?.HideSpot(new Common.Resources.ResourceManager.Type[] { Common.Resources.ResourceManager.Type.MeasureStartPoint });
			}
			
			// LocationSelected is raised with the selection only after all requested screenshots
			// are stored.
			TakeScreenshots(() => LocationSelected?.Invoke(this, ViewModel.Selection));
		}

		private async void MainGrid_SizeChanged(object sender, EventArgs e)
		{
			var isHorizontalLayout = MainGrid.Width > MainGrid.Height;
			// On an orientation flip, open overlays are closed before the panes are rearranged.
			if (isHorizontalLayout != IsHorizontalLayout)
			{
				if (BottomSheet2D != null)
					await CloseBottomSheet2D();
				CloseCallout3D();
			}
			IsHorizontalLayout = isHorizontalLayout;
			UpdateLayout(ViewModel.Showing3D);
			ViewModel.UpdateFloatBarLabelText();
		}
		
		private void SetCalloutSpot(ref Image calloutSpot, bool visible, Point? position = null,
			double paddingX = 0, double paddingY = 0)
		{
			// Any existing spot is always removed and the reference is cleared, so calling with
			// visible false simply removes it.
			if (calloutSpot != null)
			{
				PageGrid.Children.Remove(calloutSpot);
				calloutSpot = null;
			}

			if (!visible)
			{
				return;
			}

			var size = 20;
			calloutSpot = new Image()
			{
				Source = ImageSource.FromFile("SpotTexture.png"),
				WidthRequest = size,
				HeightRequest = size,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start
			};
			if (position != null)
			{
				// Centres the 20-unit image on the position. Example: (100, 50) with no padding
				// gives a translation of (90, 40).
				calloutSpot.TranslationX = position.Value.X - 0.5 * size + paddingX;
				calloutSpot.TranslationY = position.Value.Y - 0.5 * size + paddingY;
			}

			PageGrid.Children.Add(calloutSpot, 0, 0);
			// The callout and bottom sheet are raised so the new spot stays beneath them.
			if (Callout3D != null)
				PageGrid.RaiseChild(Callout3D);
			if (BottomSheet2D != null)
				PageGrid.RaiseChild(BottomSheet2D);
		}

		private async void AugmentedRealityButton_OnButtonClicked(object sender, EventArgs e)
		{
			Analytics.TrackEvent("AR", "AR button clicked");
			if (String.IsNullOrWhiteSpace(ViewModel.ARNotSupportedReason))
			{
				// AR needs a surface picked below the current 3D position; without one an alert is
				// shown and AR stays closed.
				var pickInfo = await CubeView.GetFloorYPos();
				
				if (pickInfo == null)
				{
					await this.DisplayAlert(L.T("TwinBIM could not be opened"), L.T("Make sure there is a surface below your position in the 3D model."),
						L.T("OK"));
					return;
				}

				// The popup's confirm action opens AR; its other action does nothing.
				TwinBIMInfoPopup.Show(() => OpenAR(pickInfo), () => {});
			}
			else
			{
				_ = DisplayAlert(L.T("Error"),  ViewModel.ARNotSupportedReason, L.T("OK"));
			}
		}
		
		private void OpenAR(PickInfo pickInfo)
		{
			if (ViewModel.FreeModelData == null)
				return;

			var isInfrastructure = ViewModel.Selection.Building.IsConstructionTypeInfrastructure();
			// Infrastructure buildings get a floor offset of 10 and a 50-unit camera distance
			// limit; other buildings get 0 and no limit.
			var floorOffset = isInfrastructure ? 10 : 0;
			var maxDistanceToArCamera = isInfrastructure ? 50 : (double?)null;

			var arViewModel = new ARViewModelBase(ViewModel.Selection, ViewModel.FreeModelData, ViewModel.ViewFilterID, ElementFilter,
				pickInfo, floorOffset, maxDistanceToArCamera);
			var arPage = new ARPage(ViewModel.Mode, arViewModel);
			// LocationSelected is forwarded from the AR page and detached again in
			// ARPage_OnPopped.
			arPage.LocationSelected += LocationSelected;
			var navigationPage = new ExtendedNavigationPage(arPage);

			arPage.Popped += ARPage_OnPopped;

			Navigation.PushModalAsyncFixed(navigationPage);
			// OpenGL views are hidden while AR is open and restored in ARPage_OnPopped, which also
			// refreshes the 3D position if AR moved it.
			SetOpenGLVisibility(false);
		}

		private void ARPage_OnPopped(object sender, EventArgs e)
		{
			var arPage = (ARPage) sender;
			arPage.Popped -= ARPage_OnPopped;
			arPage.LocationSelected -= LocationSelected;
			SetOpenGLVisibility(true);
			if (arPage.IsPositionChanged)
				ViewModel.Update3DPosition();
		}

		private void StartMeasuring2D(Double2? startPoint = null)
		{
			CloseBottomSheet2D();

			CloseCallout3D();

			// Without a tile view, overlays are still closed but no measuring flag is set.
			if (TileView == null)
				return;

			// An active 2D measurement is stopped first, so starting again begins a fresh one.
			if (ViewModel.IsMeasuring)
				TileView.StopMeasuring();

			ViewModel.IsMeasuring = true;
			
			TileView.StartMeasuring(startPoint);
			
			UpdateRegistrations();
		}
		
		private void StartMeasuring3D(bool axisMeasure)
		{
			CloseBottomSheet2D();

			CloseCallout3D();

			if (CubeView == null)
				return;

			ViewModel.IsMeasuring = true;
			// Starting either 3D mode clears axis cutting and hides the cut slider.
			ViewModel.IsAxisCutting = false;
			ViewModel.ShowMeasureAxisCutSlider = false;
			
			// Axis mode ends point-to-point measuring before turning axes on. Point-to-point mode
			// turns axes and cutting off before it starts.
			if (axisMeasure)
			{
				ViewModel.IsAxisMeasuring = true;
				CubeView.StopMeasuring();
				CubeView.MeasureAxes(true);
			}
			else
			{
				ViewModel.IsAxisMeasuring = false;
				CubeView.MeasureAxes(false);
				CubeView.AxisMeasureCut(false);
				CubeView.StartMeasuring();
			}
		}

		private void StartMeasuring_OnButtonClicked(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Measure", "Stop", ViewModel.Showing3D ? "3D" : "2D");
			
			if (ViewModel.Showing3D)
				StartMeasuring3D(false);
			else
				StartMeasuring2D();
		}

		private void StartAxisMeasuring_OnButtonClicked(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Measure", "Start axis measuring", "3D");
			
			StartMeasuring3D(true);
		}

		private void AxisMeasureCut_OnButtonClicked(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Measure", "Start axis measure cut", "3D");

			// Toggles cutting and passes the new state to the cube view.
			ViewModel.IsAxisCutting = !ViewModel.IsAxisCutting;
			CubeView.AxisMeasureCut(ViewModel.IsAxisCutting);
		}

		private void ViewModel_RemoveMeasuring(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Measure", "Stop", ViewModel.Showing3D ? "3D" : "2D");
			StopMeasuring();
		}

		private void StopMeasuring()
		{
			ViewModel.IsMeasuring = false;
			ViewModel.IsAxisCutting = false;
			ViewModel.IsAxisMeasuring = false;
			// Both views are null-checked because either may not exist; all three flags are
			// cleared first.
			CubeView?.StopMeasuring();
			TileView?.StopMeasuring();
			UpdateRegistrations();
		}

		private void SetupMeasureUI()
		{
			MeasureAxisCuttingSlider.Value = DefaultSliderValue;
			MeasureButtonGroup.SelectedButtonID = ViewModel.DefaultMeasuringMode.ToString();
			// The button IDs are MeasuringMode names, so MeasureButtonGroup_ValueChanged can parse
			// them back into the enum.
			MeasureButtonGroup.Buttons = new List<GroupButtonItem>()
			{
				new GroupButtonItem(){ID = MeasuringMode.AxisMeasureCut.ToString(), Text = L.T("Laser")} ,
				new GroupButtonItem(){ID = MeasuringMode.AxisMeasure.ToString(), Text = L.T("3-axis laser")},
				new GroupButtonItem(){ID = MeasuringMode.FreeMeasure.ToString(), Text = L.T("Point to point")}
			};
		}

		private void MeasureButtonGroup_ValueChanged(object sender, GroupButtonItem e)
		{
			// Enum.Parse throws for an ID that is not a MeasuringMode name.
			var test = Enum.Parse(typeof(MeasuringMode), e.ID);
			StartMeasuring((MeasuringMode) test);
		}
		
		private void StartMeasuring(MeasuringMode measuringMode)
		{
			switch (measuringMode)
			{
				case MeasuringMode.AxisMeasure:
					Analytics.TrackEvent("Measure", "Start axis measuring", "3D");
					StartMeasuring3D(true);
					break;
				case MeasuringMode.AxisMeasureCut:
					Analytics.TrackEvent("Measure", "Start axis measure cut", "3D");
					ViewModel.ShowMeasureAxisCutSlider = false;
					// If axis measuring is off it is started first, which resets IsAxisCutting to
					// false, so the toggle below turns cutting on. If axis measuring is already
					// on, the toggle flips the current cutting state.
					if (!ViewModel.IsAxisMeasuring)
					{
						StartMeasuring3D(true);
					}
					
					ViewModel.IsAxisCutting = !ViewModel.IsAxisCutting;
					CubeView.AxisMeasureCut(ViewModel.IsAxisCutting);
					break;
				case MeasuringMode.FreeMeasure:
					Analytics.TrackEvent("Measure", "Start", "3D");
					StartMeasuring3D(false);
					break;
			}
		}
	}
}
