/*
 * Hosts a 2D drawing tile map and a 3D cube view, and keeps both in step with a DrawingViewModel.
 * The constructors build the view model, subscribe to its events and to the loader, then apply the
 * optional selection, filter or drawing id. The tile view is created on the first provider change,
 * bound to view model properties and inserted beneath the other children of Grid2D; later provider
 * changes only swap its provider and selection. A tap on the map becomes a map position on the
 * selection, which then drives room and zone selection, the 3D view, or a bottom sheet that pans
 * the map so the tapped point stays visible. Filters picked in a modal page change the
 * registration mode, the project settings and which zones are highlighted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Controls;
using Common.Converters;
using Common.Models;
using Field.ViewModels;
using TileEngine.TileDecoding.Coordinates;
using Calbedex.Shared.Geometry2D;
using BIMProxy;
using Common.Extensions;
using Field.Models;
using Field.Caching;
using Field.Controls;
using Common.BimEngine;
using Field.Service;
using Common.Caching;
using Xamarin.Essentials;
using Field.Utilities;
using System.Runtime.CompilerServices;
using Common;
using Common.ViewModels;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Common.Utilities;

namespace Field.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DrawingPage : ExtendedContentPage
	{
		private DrawingViewModel ViewModel;
		/// <summary>
		/// Null until SetProvider creates it on the main thread; UpdateZoneLayer,
		/// SetupTileViewPosition and SetZoomLevel use it without a null check.
		/// </summary>
		private DrawingTileMapView TileView;
		private ThreeDView CubeView;
		private BottomSheetDrawing BottomSheet2D;
		private DrawingCallout Callout3D;
		private Image CalloutSpot2D;
		private Image CalloutSpot3D;
		private ElementFilter ElementFilter;
		/// <summary>
		/// Screen pixel of the last map tap, set before the map position is validated and cleared
		/// when a tap only closes an open bottom sheet.
		/// </summary>
		private Double2? CurrentSpotPosition;
		private FreeViewerHandler FreeViewerHandler;
		private bool IsHorizontalLayout = true;
		private bool AccountForSafeArea;
		private bool addedFileStoreCalloutButton;

		/// <summary>
		/// Gates the cube cut call in ViewModel_ProviderChanged, so it is made only once the free
		/// viewer is ready.
		/// </summary>
		private bool IsFreeViewerReady = false;
        private bool justCreated = true;
        private const double DefaultSliderValue = 0.5;
        private double PreviousSliderValue = DefaultSliderValue;
        private bool HasRequested3DModelUpdate = false;
		private bool HasUpdatedBuildingInAnotherView = false;
		private bool IsComingBackFromReportPage;
		private TaskCompletionSource<bool> disposeGPUTcs;
		private Queue<Action> screenShotQueue = new Queue<Action>();

        /// <summary>
        /// The other constructors chain to this one, so their selection, filter or drawing id is
        /// applied only after every event subscription below is in place.
        /// </summary>
        public DrawingPage(Mode mode, bool canChangeLocation, bool accountForSafeArea)
		{
            // The analytics name pairs the page with the mode name, e.g. Mode.SelectLocation gives
            // "DrawingPage_SelectLocation".
            this.SetAnalyticsViewName(nameof(DrawingPage) + "_" + System.Enum.GetName(typeof(Mode), mode));
			ViewModel = new DrawingViewModel(mode);
			this.SetViewModel(ViewModel);
			ViewModel.CanChangeLocation = canChangeLocation;
			AccountForSafeArea = accountForSafeArea;

			InitializeComponent();

            ViewModel.DrawingSelectionClicked += ViewModel_DrawingSelectionClicked;
            ViewModel.LocationClicked += ViewModel_LocationClicked;
            ViewModel.RegistrationsChanged += ViewModelRegistrationsChanged;
			ViewModel.Opening3D += ViewModel_Opening3D;
			ViewModel.Closing3D += ViewModel_Closing3D;
			ViewModel.ProviderChanged += ViewModel_ProviderChanged;
            ViewModel.FreeViewerReady += ViewModel_FreeViewerReady;
			ViewModel.ToggledFullScreen += ViewModel_ToggledFullScreen;
			ViewModel.CubeReady += ViewModel_CubeReady;
			ViewModel.LoadFreeViewerFailed += ViewModel_LoadFreeViewerFailed;
			ViewModel.RemoveCutGizmo += ViewModel_RemoveCutGizmo;
			ViewModel.RemoveMeasuring += ViewModel_RemoveMeasuring;
			ViewModel.TaskReplyClicked += ViewModel_TaskReplyClicked;
			ViewModel.CaptureAddClicked += ViewModel_CaptureAddClicked;
            ViewModel.LocationChanged += ViewModel_LocationChanged;

            Loader.BuildingUpdated += Loader_BuildingUpdated;
			MainGrid.SizeChanged += MainGrid_SizeChanged;
            Expand3DButton.SetPadding(0);
			SetupFreeViewerHandler();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // Visibility is refreshed once, 100 ms later, in a task continuation; nothing here
            // moves that call onto the main thread.
            Task.Delay(100).ContinueWith((t) => {
                ViewModel.UpdateVisibility();
            });

            // Queued on the main thread, so the button margins are set after the constructor has
            // returned.
            Device.BeginInvokeOnMainThread(UpdateButtonMargins);
        }

        public event EventHandler<BimSelection> LocationSelected;

		/// <summary>
		/// A null selection leaves whatever selection the view model started with.
		/// </summary>
		public DrawingPage(BimSelection selection = null, Mode mode = Mode.ViewRegistrations, bool canChangeLocation = true, bool accountForSafeArea = true) : this(mode, canChangeLocation, accountForSafeArea) 
		{
			if (selection != null)
			{
				ViewModel.Selection = selection;
			}
		}

        /// <summary>
        /// SaveDrawingToCache is set first because CheckForLatestViewDrawing reads it; with
        /// saveToCache false no cached latest drawing is loaded.
        /// </summary>
        public DrawingPage(IFilter filter, BimSelection selection = null, bool saveToCache = true, bool canChangeLocation = true, bool accountForSafeArea = true) : this(Mode.ViewRegistrations, canChangeLocation, accountForSafeArea)
        {
            ViewModel.SaveDrawingToCache = saveToCache;
            if (selection != null)
            {
                ViewModel.Selection = selection;
            }

            ViewModel.Filter = filter;

            UpdateNewRegistrationsToSelectedFilter();
            CheckForLatestViewDrawing();
        }

        /// <summary>
        /// Unlike the filter constructor, this one does not look for the latest cached drawing.
        /// </summary>
        public DrawingPage(IFilter filter, int drawingID, bool saveToCache = true, bool canChangeLocation = true, bool accountForSafeArea = true, APP_FileStoreFile file = null) : this(Mode.ViewRegistrations, canChangeLocation, accountForSafeArea)
		{
			ViewModel.SaveDrawingToCache = saveToCache;
			ViewModel.SetDrawingID(drawingID, file);
			ViewModel.Filter = filter;
		}

        /// <summary>
        /// The 2D bottom sheet is closed before the drawing picker opens; the picker reports back
        /// through GotDrawingSelection.
        /// </summary>
        private void ViewModel_DrawingSelectionClicked(object sender, Point anchorPosition)
        {
            CloseBottomSheet2D();
            DrawingUtilities.ShowDrawingSelection(GotDrawingSelection, Navigation, ViewModel.Selection, ViewModel.GetCount);
        }

        /// <summary>
        /// The picker modal is popped before the new selection is applied, then the selection stack
        /// is reset, the latest drawing checked and registrations refreshed for the new drawing.
        /// </summary>
        private async void GotDrawingSelection(BimSelection selection)
        {
            await Navigation.PopModalAsyncFixed();
            ViewModel.Selection = selection;
            ViewModel.ResetSelectionStack();
            CheckForLatestViewDrawing();
			ViewModel.RegistrationManager.Update();
        }

		/// <summary>
		/// Does nothing when drawing caching is off; the time-since-last-attempt check is off by
		/// default.
		/// </summary>
		private async void CheckForLatestViewDrawing(bool checkTimeSinceLastAttempt = false)
		{
			if(ViewModel.SaveDrawingToCache)
            {
				ViewModel.TryLoadLatestDrawing(checkTimeSinceLastAttempt);
            }            
		}

		/// <summary>
		/// A disabled filter button is ignored; both handlers attached below are detached again in
		/// PoppedHandler when the filter page pops.
		/// </summary>
		private void FilterButton_OnButtonClicked(object sender, EventArgs e)
		{
            if (!ViewModel.EnableRegistrationFilterButton)
            {
                return;
            }

            CloseBottomSheet2D();
            CloseCallout3D();

            var registrationMainPage = new Field.Views.Popups.RegistrationFilterMainPage(ViewModel.RegistrationManager);
            registrationMainPage.FilterSelected += FilterSelected;
            registrationMainPage.Popped += PoppedHandler;
            var navPage = new ExtendedNavigationPage(registrationMainPage);
            navPage.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetHideNavigationBarSeparator(true);
            Navigation.PushModalAsyncFixed(navPage);
		}

		/// <summary>
		/// The manager is updated with the new mode before zones are read from it in
		/// UpdateZoneLayer, then the modal is closed.
		/// </summary>
		private void FilterSelected(object sender, RegistrationMode mode)
		{
			ViewModel.RegistrationMode = mode;
			ViewModel.RegistrationManager.Update();
			UpdateNewRegistrationsToSelectedFilter();
            UpdateZoneLayer();
            Navigation.PopModalAsyncFixed();
		}

		/// <summary>
		/// Registration modes other than Form, InspectionPlan and TestPlan leave the settings
		/// unchanged.
		/// </summary>
		private void UpdateNewRegistrationsToSelectedFilter()
		{
			switch (ViewModel.RegistrationMode)
			{
				case RegistrationMode.Form:
					ProjectCache.Instance.Settings.UpdateChecklistFromFilter();
					break;
				case RegistrationMode.InspectionPlan:
				case RegistrationMode.TestPlan:
					ProjectCache.Instance.Settings.UpdateControlPlanRegistrationFromFilter(ViewModel.RegistrationMode);
					break;
			}
		}

        /// <summary>
        /// Every zone is cleared, then only zones whose name the manager returns are marked; e.g.
        /// zones A, B, C with names {B} leave only B selected, and null names leave none selected.
        /// </summary>
        private void UpdateZoneLayer()
        {
            var zoneNames = ViewModel.RegistrationManager.GetZones();
            TileView.Zones?.ForEach(z => z.SelectedInFilter = false);
            TileView.Zones?.Where(z => zoneNames?.Contains(z.ZoneName) ?? false)
                           .ForEach(z => z.SelectedInFilter = true);
        }

        /// <summary>
        /// The sender is cast directly, so this handler may only be attached to a
        /// RegistrationFilterMainPage.
        /// </summary>
        private void PoppedHandler(object sender, EventArgs e)
        {
            var filterPage = (Field.Views.Popups.RegistrationFilterMainPage)sender;
            filterPage.FilterSelected -= FilterSelected;
            filterPage.Popped -= PoppedHandler;
        }

        /// <summary>
        /// Room and zone selection is always cleared first, so a tap outside any room or zone
        /// leaves nothing selected. In form mode, a checklist filter linked to Room or Position
        /// skips room lookup; one linked to ZoneLayer or Position skips zone lookup. With no
        /// checklist filter, or in the plan modes, whose registrations are counted per zone, both
        /// lookups run.
        /// </summary>
        private void SetSelectedRoomAndZones()
        {
            ViewModel.DeselectRoom();
            ViewModel.DeselectZones();
            
            // Without a map position, both room and zone stay deselected.
            var mapPosition = ViewModel.Selection.MapPosition;
            if (mapPosition != null)
            {
                LocationLinkTypeEnum? locationLinkType = null;
                if (ViewModel.RegistrationMode == RegistrationMode.Form && ViewModel.RegistrationManager.ChecklistFilter != null)
                {
                    locationLinkType = ChecklistUtilities.GetLocationLinkType(ViewModel.RegistrationManager.ChecklistFilter).Item1;
                }

                if (locationLinkType != LocationLinkTypeEnum.Room && locationLinkType != LocationLinkTypeEnum.Position)
                {
                    var room = TileView.GetRoom(mapPosition.Value);
                    ViewModel.SelectRoom(room);
                }

                if (locationLinkType != LocationLinkTypeEnum.ZoneLayer && locationLinkType != LocationLinkTypeEnum.Position)
                {
                    var zones = TileView.GetZones(mapPosition.Value);
                    ViewModel.SelectZones(zones);
                }
            }
        }

        /// <summary>
        /// Switching provider ends any cut or measurement; the cube is told to stop cutting only
        /// when the free viewer is ready.
        /// </summary>
        private async void ViewModel_ProviderChanged(object sender, TileEngine.TileProvider.TileProviderBase provider)
        {
            ViewModel.IsCutting = false;
            ViewModel.IsMeasuring = false;
            
            if (IsFreeViewerReady)
            {
                CubeView?.CutAtSelection(ViewModel.IsCutting);
            }

            TileView?.StopMeasuring();
            SetProvider(provider);
			UpdateRegistrations();
        }

        /// <summary>
        /// On phones, any map gesture other than a tap collapses the bottom sheet to its first
        /// step; tablets keep it as is.
        /// </summary>
        private void TileView_OtherGestureDetected(object sender, EventArgs e)
        {
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                 BottomSheet2D?.TranslateToFirstStep();
            }
        }

        private async void TileView_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }

            if (ViewModel.IsMeasuring)
            {
                return;
            }

            // The tap is kept in screen pixels for the bottom sheet and converted separately to
            // map space for the selection.
            Double2 spot = new Double2(e.Center.X, e.Center.Y);
            CurrentSpotPosition = spot;

            ViewModel.Selection.ZoomLevel = TileView.ZoomLevel;

            Double2 dive = TileView.PixelToMapSpace(e.Center);

            // When the view model rejects the position, the selection keeps its old map position,
            // but the zoom level and CurrentSpotPosition set above remain updated.
            if (!ViewModel.TrySetMapPosition(dive))
            {
                // position is outside of building
                return;
            }

            ViewModel.Selection.UpdateGridCellName(dive);

            CloseCallout3D();

            // Three cases: in 3D the spot and cube follow the tap; an open bottom sheet is only
            // closed; otherwise a new bottom sheet is built for the tap.
            if (ViewModel.Showing3D)
            {
                TileViewShowSpot(Common.Resources.ResourceManager.Type.RedPosition);
                UpdateCubeView(true);
                SetSelectedRoomAndZones();
            }
            else if (BottomSheet2D != null)
            {
                await CloseBottomSheet2D();
                CurrentSpotPosition = null;
            }
            else
            {
                DeselectAndHideSpot();
                SetSelectedRoomAndZones();

                // When CreateBottomSheet2D returns true the method ends here; only a false result
                // goes on to show the target and push the sheet.
                bool foundItems = CreateBottomSheet2D(spot);

                if (foundItems == true)
                {
                    return;
                }

				TileView?.ShowSpot((Double2?)dive, Common.Resources.ResourceManager.Type.RedTarget);

                DrawingBottomSheetLayout.Push(BottomSheet2D);
                // Pans taps that would sit under the sheet, e.g. map height 800, sheet opening
                // height 300 and margin 50 give offsetYMin 450; a tap at Y 600 gives a total
                // offset of 200, so the map centre moves to pixel Y 400 + 200 and the tapped point
                // rises from 600 to 400.
                int marginDown = 50;
                double offsetYMin = TileView.Height - BottomSheet2D.OpeningHeight - marginDown;
                if (e.Center.Y > offsetYMin)
                {
                    if (e.Center.X < BottomSheet2D.Width && !BottomSheet2D.HasNoItems)
                    {
                        double cameraOffsetY = e.Center.Y - offsetYMin;
                        double offsetX = 0;
                        double totalOffsetY = cameraOffsetY + marginDown;
                        // On tablets the tapped point is moved to the page's vertical middle and
                        // shifted right, e.g. page width 1000, sheet width 400, tap X 200 give
                        // offsetX 300 + 400 − 200 − 100 = 400.
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            offsetX = (Width - BottomSheet2D.Width) / 2 + BottomSheet2D.Width - e.Center.X - 100;
                            totalOffsetY = e.Center.Y - Height / 2;
                        }
                        Double2 offsetMapSpace = TileView.PixelToMapSpace(new Point(TileView.Width / 2d - offsetX, TileView.Height / 2.0 + totalOffsetY));
                        TileView?.AnimateTo(new MapPosition(offsetMapSpace, TileView.ZoomLevel), false, BottomSheet2D.AnimationDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches run on the main thread; the first call builds and binds the tile view,
        /// later calls reuse it and only swap provider and selection.
        /// </summary>
        private void SetProvider(TileEngine.TileProvider.TileProviderBase provider)
        {
			if (TileView == null)
			{
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    TileView = new DrawingTileMapView()
                    {
                        TileProvider = provider,
                        Selection = ViewModel.Selection
                    };
                    // The map is hidden while the status label is showing.
                    TileView.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowStatusLabel), BindingMode.OneWay, new NegateBooleanConverter());

                    TileView.SetBinding(DrawingTileMapView.DrawingLinksProperty, nameof(ViewModel.DrawingLinks));
                    TileView.SetBinding(DrawingTileMapView.DrawingMarkupsProperty, nameof(ViewModel.DrawingMarkups));

                    TileView.SetBinding(DrawingTileMapView.ViewportMinProperty, nameof(ViewModel.ViewportMin));
                    TileView.SetBinding(DrawingTileMapView.ViewportMaxProperty, nameof(ViewModel.ViewportMax));

                    TileView.SetBinding(DrawingTileMapView.ZonesProperty, nameof(ViewModel.Zones));
                    TileView.SetBinding(DrawingTileMapView.RoomsProperty, nameof(ViewModel.Rooms));

                    TileView.Tapped += TileView_Tapped;
                    TileView.OtherThanTappedDetected += TileView_OtherGestureDetected;
                    TileView.ScreenshotTaken += TileView_ScreenshotTaken;
                    TileView.SizeChanged += TileView_SizeChanged;

                    // Inserting at index 0 puts the map beneath the grid's other children, such as
                    // buttons and overlays.
                    Grid2D.Children.Insert(0, TileView);

                    SetupTileViewPosition();
                    UpdateRegistrations();
                    ViewModel.SetTileIsReady();
                    UpdateZoneLayer();
                });
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(() => {
					TileView.TileProvider = provider;
					TileView.Selection = ViewModel.Selection;
					SetupTileViewPosition();
					ViewModel.SetTileIsReady();
                    UpdateZoneLayer();
                });
			}
		}

		/// <summary>
		/// Runs once: the handler detaches itself and reapplies the zoom after the tile view's
		/// first size change.
		/// </summary>
		private void TileView_SizeChanged(object sender, EventArgs e)
		{
			TileView.SizeChanged -= TileView_SizeChanged;
			SetZoomLevel();
		}

		/// <summary>
		/// Centre comes from latitude/longitude for ZoomIn selections, else from Center, else from
		/// MapPosition; a selection with none of these keeps the current centre.
		/// </summary>
		private void SetupTileViewPosition()
		{
			if (ViewModel.Selection == null)
            {
				return;
            }

            if (ViewModel.Selection.LocationType == LocationType.ZoomIn && ViewModel.Selection.LatitudeLongitude != null)
            {
                TileView.Center = ViewModel.Selection.LatitudeLongitude.Value;
            }
            else if (ViewModel.Selection.Center != null)
			{
				TileView.Center = ViewModel.Selection.Center.Value;
			}
			else if (ViewModel.Selection.MapPosition != null)
			{
				TileView.Center = ViewModel.Selection.MapPosition.Value;
			}

			SetZoomLevel();

            if (ViewModel.Mode == Mode.ViewLocation || ViewModel.Mode == Mode.ScreenCapture)
			{
                if (ViewModel.ShowingMap && ViewModel.Selection.LatitudeLongitude != null)
				{
                    TileViewShowSpot(Common.Resources.ResourceManager.Type.RedTarget, null, ViewModel.Selection.LatitudeLongitude);
				}
                else if (ViewModel.Selection.Target2D != null && ViewModel.Selection.LocationType != LocationType.MapPosition && ViewModel.Mode != Mode.ScreenCapture)
				{
					TileViewShowSpot(Common.Resources.ResourceManager.Type.RedTarget, null, ViewModel.Selection.Target2D);
				}
				else if (ViewModel.Selection.MapPosition != null && ViewModel.Showing3D)
				{
					TileViewShowSpot(Common.Resources.ResourceManager.Type.RedPosition, null);
				}
			}
			else if (ViewModel.Mode == Mode.SelectLocation)
			{
				if (ViewModel.ShowingMap && ViewModel.Selection.LatitudeLongitude != null)
				{
					TileViewShowSpot(Common.Resources.ResourceManager.Type.RedTarget, null, ViewModel.Selection.LatitudeLongitude);
				}
				else if (ViewModel.Selection.MapPosition != null && ViewModel.Selection.LocationType != LocationType.MapPosition)
				{
					TileViewShowSpot(Common.Resources.ResourceManager.Type.RedTarget, null, ViewModel.Selection.Target2D);
				}
			}

			// The blue user-location spot is shown or hidden on every call, whatever the mode.
			if (ViewModel.UserLocation != null)
			{
				TileViewShowSpot(Common.Resources.ResourceManager.Type.BlueTarget, null, ViewModel.UserLocation);
			}
			else
			{
                TileView.HideSpot(Common.Resources.ResourceManager.Type.BlueTarget);
			}
		}

		/// <summary>
		/// Screen capture shows the spot without offsets; other modes also keep clear of the safe
		/// area and, on tablets, shift it by a quarter of the page width, e.g. 256 for width 1024.
		/// </summary>
		private async void TileViewShowSpot(Common.Resources.ResourceManager.Type type, Double2? mapOffset = null, Double2? mapPosition = null)
		{
			if(ViewModel.Mode == Mode.ScreenCapture)
			{
				TileView?.ShowSpot(mapPosition, type);
			}
			else
            {
                double offsetX = 0;
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    offsetX = Width / 4;
                }

                if (TileView != null)
                    await TileView.ShowSpot(mapPosition, type, GetAdaptableOffset(AccountForSafeArea), mapOffset, offsetX);
            }
		}

		/// <summary>
		/// The part of the page the spot keeps clear of: the safe area, when the page accounts for it.
		/// </summary>
		private Thickness GetAdaptableOffset(bool accountForSafeArea) =>
			accountForSafeArea ? Common.DependencyServices.DependencyServiceFactory.AppUtils.GetSafeAreaInset(false) : new Thickness(0);

		/// <summary>
		/// A stored zoom wins; otherwise the view's default is written back into the selection so
		/// later calls reuse it, and a null default leaves the zoom unchanged.
		/// </summary>
		private void SetZoomLevel()
		{
			if (ViewModel.Selection.ZoomLevel != null)
			{
				TileView.ZoomLevel = ViewModel.Selection.ZoomLevel.Value;
			}
			else
			{
				var defaultZoom = TileView.DefaultZoomLevel();
				if (defaultZoom != null)
				{
					ViewModel.Selection.ZoomLevel = defaultZoom;
					TileView.ZoomLevel = defaultZoom.Value;
				}
			}
		}

		private Point? cubeTapPoint;
		/// <summary>
		/// Ignored unless 3D is showing; any open callout is closed and the cube's click and camera
		/// directions and vertical field of view are copied into the selection.
		/// </summary>
		private void CubeView_Tapped(object sender, Point? point)
		{
			if (!ViewModel.Showing3D)
			{
				return;
			}

			if (Callout3D != null)
			{
				CloseCallout3D();
			}

			cubeTapPoint = point;
			ViewModel.Selection.ClickDirection = CubeView.ClickDirection;
			ViewModel.Selection.CameraDirection = CubeView.CameraDirection;
			ViewModel.Selection.FieldOfViewY = CubeView.FieldOfViewY;
		}
	}
}
