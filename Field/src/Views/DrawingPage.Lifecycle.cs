/*
 * Runs the drawing page's lifecycle and navigation: a slider that shifts a measuring clip plane,
 * GPS handlers that mark or pan to the user's position, and appearing and disappearing steps that
 * switch the Android OpenGL renderers and location monitoring on and off. OnAppearing restores or
 * clears the selection and then checks for the latest drawing. Back navigation first closes bottom
 * sheets and pops stacked drawing selections before leaving the page. DisposePage unsubscribes
 * every view-model handler it lists and disposes the views.
 */
using System;
using System.Linq;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Field.Caching;
using Field.Controls;
using Field.Models;
using Field.Utilities;
using Field.ViewModels;
using TileEngine.TileProvider;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
	public partial class DrawingPage : ExtendedContentPage
	{
		void AxisMeasureCutSlider_OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			// The clip plane moves by the change since the last event, not to the absolute value:
			// going from 0.5 to 0.7 moves it by 0.2. PreviousSliderValue must be updated on every
			// event, or later deltas would be counted again.
			var diff = e.NewValue - PreviousSliderValue;
			PreviousSliderValue = e.NewValue;
			CubeView.AxisMeasureAdjustClipPlane((float)diff);
		}

		void AxisMeasureCutSlider_OnDragCompleted(object sender, EventArgs e)
		{
			// The right-hand assignment runs first, so PreviousSliderValue is already the default
			// when Value is set. Any ValueChanged this raises gives a diff of zero and leaves the
			// plane where the drag put it.
			MeasureAxisCuttingSlider.Value = PreviousSliderValue = DefaultSliderValue;
		}

		void ViewModel_LocationChanged(object sender, Double2 position)
		{
			TileViewShowSpot(Common.Resources.ResourceManager.Type.MapMyPosition, null, position);
		}

		void ViewModel_LocationClicked(object sender, MapPosition position)
		{
			var box = new AABS(TileView.TileProvider.Min, TileView.TileProvider.Max);
			// The second step reads Size after the first step may have grown the box. If Update
			// extends the box, bounds 0..100 become -50..100 and then -50..175.
			box.Update(box.Min - box.Size * 0.5);
			box.Update(box.Max + box.Size * 0.5);

			// While the map is showing, the view animates to the position however far it is from
			// the drawing.
			if (box.Contains(position.Center) || ViewModel.ShowingMap)
			{
				TileView.AnimateTo(position, false, 500);
			}
			else
			{
				DisplayAlert(L.T("You are too far away"), L.T("Your current GPS position is not located on the drawing."), L.T("OK"));
			}
		}

		protected override void OnAppearing()
		{
			// While a modal page is on the stack, the appear and disappear events are ignored, so
			// renderers and location monitoring keep their state.
			if (Navigation.ModalStack.Any())
			{
				return;
			}

			SetOpenGLVisibility(true);

			if (HasUpdatedBuildingInAnotherView && ViewModel.Showing3D)
			{
				CloseCallout3D(true);
				ViewModel.LoadFreeViewer(true);
			}
			// The flag is cleared even when 3D is not showing, so a later appearance won't reload
			// for an old update.
			HasUpdatedBuildingInAnotherView = false;

			BreadcrumbUtilities.UpdateBreadcrumb();

			// When coming back to page from a task. We always want to get back to the drawing we looked at in task/capture, 
			// but we also detect notification of new version at the same time, that changes the bimselection.
			if (ViewModel.Selection == null && justCreated)
			{
				ViewModel.Selection = ProjectCache.Instance.Settings.GetSelection();
			}
			// This is read before Update so it reflects the selection as restored, before any
			// building change is applied.
			bool reopeningFromTaskOrCaptureView = ViewModel.Selection?.Building != null;

			ViewModel.Selection?.Update();

			ViewModel.UpdateDrawingScaleForOldPDFs();
			// The selection is dropped if it had a building before Update but now has none, or if
			// it only points at a whole building or all locations.
			if (reopeningFromTaskOrCaptureView && (ViewModel.Selection?.Building == null ||	ViewModel.Selection?.LocationType == Common.Models.LocationType.All || ViewModel.Selection?.LocationType == Common.Models.LocationType.Building))
			{
				ViewModel.Selection = null;
				CalbedexUtil.ReportError("ViewModel.Selection is set to null because building has been updated.");
			}

			ViewModel.SetLocationMonitoring(true);

			CheckForLatestViewDrawing(true);

			// After the first appearance, the saved selection is no longer restored.
			justCreated = false;
			if (IsComingBackFromReportPage)
			{
				IsComingBackFromReportPage = false;
				ViewModel.RegistrationManager.Poke(false, true);
			}

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			if (Navigation.ModalStack.Any())
			{
				return;
			}

			ViewModel.SetLocationMonitoring(false);
			SetOpenGLVisibility(false);

			base.OnDisappearing();
		}

		public override string ToString()
		{
			bool showingCallout3D = Callout3D != null;
			bool showingBottomSheet2D = DrawingBottomSheetLayout.Contains(BottomSheet2D);

			return base.ToString() +
				   " DrawingExternalID=" + ViewModel.Selection?.DrawingExternalID +
				   " Location=" + ViewModel?.Selection?.ToLocationText(" ► ") + " " +
				   $"Showing3D={ViewModel.Showing3D} " +
				   $"ShowingBottomSheet2D={showingBottomSheet2D} " +
				   $"ShowingCallout3D={showingCallout3D}";
		}

		protected override bool OnBackButtonPressed()
		{
			// Order matters: the topmost bottom sheet closes first, then a stacked drawing is
			// popped, and only then is the page left.
			if (DrawingBottomSheetLayout.PopTopmostBottomSheet())
			{
				return true;
			}

			if (PopDrawingsInNavigationStack())
			{
				return true;
			}

			return base.OnBackButtonPressed();
		}

		public override void DisposePage()
		{
			// Removing event listeners from ViewModel to avoid memory leaks.
			// There are a lot of other events here, this class won't be garbage collected due to it.
			ViewModel.DrawingSelectionClicked -= ViewModel_DrawingSelectionClicked;
			ViewModel.LocationClicked -= ViewModel_LocationClicked;
			ViewModel.RegistrationsChanged -= ViewModelRegistrationsChanged;
			ViewModel.Opening3D -= ViewModel_Opening3D;
			ViewModel.Closing3D -= ViewModel_Closing3D;
			ViewModel.ProviderChanged -= ViewModel_ProviderChanged;
			ViewModel.FreeViewerReady -= ViewModel_FreeViewerReady;
			ViewModel.ToggledFullScreen -= ViewModel_ToggledFullScreen;
			ViewModel.CubeReady -= ViewModel_CubeReady;
			ViewModel.LoadFreeViewerFailed -= ViewModel_LoadFreeViewerFailed;
			ViewModel.RemoveCutGizmo -= ViewModel_RemoveCutGizmo;
			ViewModel.RemoveMeasuring -= ViewModel_RemoveMeasuring;
			ViewModel.TaskReplyClicked -= ViewModel_TaskReplyClicked;
			ViewModel.CaptureAddClicked -= ViewModel_CaptureAddClicked;
			ViewModel.LocationChanged -= ViewModel_LocationChanged;
			Common.BimEngine.Loader.BuildingUpdated -= Loader_BuildingUpdated;

			// Null-conditional, because these views may never have been created.
			TileView?.Dispose();
			CubeView?.Dispose();
			StatusBar?.Dispose();

			FreeViewerHandler = null;

		}

		protected void SetOpenGLVisibility(bool visible)
		{
			// Renderer visibility is switched only on Android; other platforms skip it.
			if (Device.RuntimePlatform == Device.Android)
			{
				CubeView?.SetRendererVisibility(visible);
				TileView?.SetRendererVisibility(visible);
			}
		}

		#region Navigation button events

		void BackButton_OnButtonClicked(object sender, EventArgs e)
		{
			if (!PopDrawingsInNavigationStack())
			{
                Navigation.PopAsyncFixed();
            }
		}

		bool PopDrawingsInNavigationStack()
		{
			if (ViewModel.HasDrawingsInNavigationStack)
			{
				// The 2D sheet and 3D callout are closed before the selection is popped.
				CloseBottomSheet2D();
				CloseCallout3D(true);
				ViewModel.PopSelection();

				return true;
			}

			return false;
		}

		void CloseButton_OnButtonClicked(object sender, EventArgs e)
		{
            Navigation.PopModalAsyncFixed();
		}

		#endregion

		#region Status bar events

		void StatusBar_OnSizeChanged(object sender, EventArgs e)
		{
			// Button margins depend on the status bar's size, so they are recomputed whenever it
			// changes.
			UpdateButtonMargins();
		}

		#endregion
	}
}
