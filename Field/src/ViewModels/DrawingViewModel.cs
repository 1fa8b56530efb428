/*
 * Backs a page that shows a chosen location either as a tiled drawing or as a street map, can
 * switch to a 3D building view, and overlays registrations, rooms, zones, drawing links and
 * markups on it. Assigning Selection is the main entry point: it hands the selection to
 * RegistrationManager and then either sets up an OpenStreetMap provider or loads the drawing's
 * tile properties from local files or the tile cache. The view is then expected to call
 * SetTileIsReady, which loads rooms and zones and starts location tracking. Most view-facing flags
 * are computed properties, and UpdateVisibility raises change notifications for all of them
 * together. 3D, location and callout actions reach the page as events rather than direct calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using static Common.BimEngine.Loader;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching;
using Field.Controls;
using Field.Models;
using Field.Services;
using Field.Service;
using Field.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Common.DependencyServices.PermissionStatus;
using TileProvider = TileEngine.TileProvider;
using TileProviderBase = TileEngine.TileProvider.TileProviderBase;
using Common.Caching;
using Common.Utilities;

namespace Field.ViewModels
{
	/// <summary>
	/// Talks to its page through the events below. The page subscribes to them and calls back
	/// methods such as SetTileIsReady, FreeEngineReady and LoadFreeViewer as its controls finish
	/// work.
	/// </summary>
	public class DrawingViewModel : Common.ViewModels.ViewModelBase
	{
		public event EventHandler<Point> DrawingSelectionClicked;
		public event EventHandler<MapPosition> LocationClicked;
		public event EventHandler Opening3D;
		public event EventHandler Closing3D;
		public event EventHandler RegistrationsChanged;
		public event EventHandler<TileProviderBase> ProviderChanged;
		public event EventHandler CubeReady;
		public event EventHandler FreeViewerReady;
		public event EventHandler ToggledFullScreen;
		public event EventHandler LoadFreeViewerFailed;
		public event EventHandler RemoveCutGizmo;
		public event EventHandler RemoveMeasuring;
		public event EventHandler<TaskDrawingCalloutItem> TaskReplyClicked;
		public event EventHandler<CaptureDrawingCalloutItem> CaptureAddClicked;
		public event EventHandler<Double2> LocationChanged;

		public ICommand LocationCommand { get; private set; }
		public ICommand Open3DCommand { get; private set; }
		public ICommand Close3DCommand { get; private set; }
		public ICommand ToggleFullScreenCommand { get; private set; }
		public ICommand RetryCommand { get; private set; }
		public ICommand RemoveCutGizmoCommand { get; private set; }
		public ICommand RemoveMeasuringCommand { get; private set; }
		public ICommand DrawingSelectionTappedCommand { get; private set; }
		public ICommand ShowMeasureAxisCutSliderCommand { get; private set; }

		bool _DrawingSelected;

		/// <summary>
		/// True once a map, or a selection with a BimDrawing, is set. SetMapData and SetDrawingData
		/// write it, and SetLocationMonitoring does nothing while it is false. Its setter does not
		/// call UpdateVisibility, so the flags that depend on it refresh on the next
		/// UpdateVisibility call.
		/// </summary>
		public bool DrawingSelected
		{
			get
			{
				return _DrawingSelected;
			}
			set
			{
				_DrawingSelected = value;
				OnPropertyChanged(nameof(DrawingSelected));
			}
		}

		/// <summary>
		/// Read only by ShowDrawingButton.
		/// </summary>
		public bool CanChangeLocation { get; set; } = true;
		/// <summary>
		/// When false, SetDrawingData does not save the selected building, drawing and level into
		/// ProjectCache settings. SetMapData ignores this flag.
		/// </summary>
		public bool SaveDrawingToCache = true;

		Field.Models.BimSelection _Selection;

		/// <summary>
		/// The setter is the single path for changing location. It resets the user location,
		/// rebuilds the map or drawing state, refreshes the breadcrumb and re-arms the server
		/// update check. It raises no change notification for Selection itself.
		/// </summary>
		public Field.Models.BimSelection Selection
		{
			get
			{
				return _Selection;
			}
			set
			{
				_Selection = value;
				// Handed to the manager before the map or drawing is set up, so calls made during
				// that setup, such as RemoveZoneFromFilters, already work on the new selection.
				RegistrationManager.Selection = _Selection;
				// Coordinates computed for the previous drawing are meaningless here.
				// UpdateLocation, called at the end of both setup methods, fills this in again.
				UserLocation = null;

				// A null selection takes the drawing path, where SetDrawingData clears its state
				// and returns early.
				if (_Selection?.LocationType == LocationType.MAP)
				{
					SetMapData();
				}
				else
				{
					SetDrawingData();
				}

				UpdateFloatBarLabelText();
				// Resetting to MinValue makes the next throttled CheckForLatestViewDrawing run at
				// once for the new selection.
				ViewDrawingLastUpdateAttempt = DateTime.MinValue;
			}
		}

		public RegistrationManager RegistrationManager { get; }

		RegistrationMode _RegistrationMode = RegistrationMode.Task;

		/// <summary>
		/// Pushes the mode to RegistrationManager and notifies only RegistrationModeName. It does
		/// not reload registrations, so callers such as the Filter setter call
		/// RegistrationManager.Update afterwards.
		/// </summary>
		public RegistrationMode RegistrationMode
		{
			get
			{
				return _RegistrationMode;
			}
			set
			{
				_RegistrationMode = value;
				RegistrationManager.Mode = RegistrationMode;
				OnPropertyChanged(nameof(RegistrationModeName));
			}
		}

		public string RegistrationModeName => RegistrationUtilities.ToString(RegistrationMode);

		/// <summary>
		/// Write-only. The filter's runtime type decides which manager slot receives it and which
		/// registration mode follows. Any other filter type leaves both unchanged, but the manager
		/// is still updated.
		/// </summary>
		public IFilter Filter
		{
			set
			{
				if (value is TaskFilter taskFilter)
				{
					RegistrationManager.TaskFilter = taskFilter;
					RegistrationMode = RegistrationMode.Task;
				}
				else if (value is ChecklistFilter checklistFilter)
				{
					RegistrationManager.ChecklistFilter = checklistFilter;
					RegistrationMode = checklistFilter.Mode;
				}
				else if (value is ControlPlanRegistrationFilter controlPlanRegistrationFilter)
				{
					RegistrationManager.ControlPlanRegistrationFilter = controlPlanRegistrationFilter;
					// The helper returns a nullable mode, and reading .Value throws if it is null
					// for this plan type.
					RegistrationMode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(controlPlanRegistrationFilter.PlanType).Value;
				}
				else if (value is CaptureFilter captureFilter)
				{
					RegistrationManager.CaptureFilter = captureFilter;
					RegistrationMode = CaptureUtilities.ToRegistrationMode(captureFilter.CaptureType);
				}
				RegistrationManager.Update();
			}
		}

		public int ViewFilterID { get; set; }

		bool _Showing3D;
		/// <summary>
		/// Leaving 3D wipes the camera, click, peeling, target, element and lat/long data from the
		/// selection. A registration created afterwards in 2D therefore carries no stale 3D view
		/// state. DrawingLinks is re-notified because CanShowDrawingLinks is false while in 3D.
		/// </summary>
		public bool Showing3D
		{
			get
			{
				return _Showing3D;
			}
			set
			{
				_Showing3D = value;
				if (!_Showing3D && Selection != null)
				{
					Selection.CameraDirection = null;
					Selection.ClickDirection = null;
					Selection.PeeledColors = null;
					Selection.PeeledUniqueIDs = null;
					Selection.TargetPosition = null;
					Selection.LatitudeLongitude = null;
					Selection.ElementUniqueID = null;
					Selection.ElementName = null;
				}
				UpdateVisibility();

				// Lets the page redraw its registration pins, which CanShowRegistrations hides in
				// 3D.
				DispatchRegistrationChanged();
				OnPropertyChanged(nameof(DrawingLinks));
				OnPropertyChanged(nameof(Showing3D));
			}
		}

		bool _IsCutting;
		/// <summary>
		/// Raises no change notification for itself. Bindings see it only through
		/// ShowRemoveCutButton, which UpdateVisibility notifies.
		/// </summary>
		public bool IsCutting
		{
			get { return _IsCutting; }
			set
			{
				_IsCutting = value;
				UpdateVisibility();
			}
		}

		public bool ShowRemoveCutButton => IsCutting;

		bool _ShowingFullScreen;
		public bool ShowingFullScreen
		{
			get { return _ShowingFullScreen; }
			set
			{
				_ShowingFullScreen = value;
				OnPropertyChanged(nameof(ShowingFullScreen));
			}
		}

		bool _Has3D;

		/// <summary>
		/// SetDrawingData resets this to false, and the end of GetMapProperties recomputes it.
		/// </summary>
		public bool Has3D
		{
			get
			{
				return _Has3D;
			}
			set
			{
				_Has3D = value;

				UpdateVisibility();
				OnPropertyChanged(nameof(Has3D));
			}
		}

		string _DrawingName;

		public string DrawingName
		{
			get
			{
				return _DrawingName;
			}

			set
			{
				_DrawingName = value;

				OnPropertyChanged(nameof(DrawingName));
			}
		}

		List<RoomDrawingPolygon> _Rooms;
		public List<RoomDrawingPolygon> Rooms
		{
			get
			{
				return _Rooms;
			}
			set
			{
				_Rooms = value;
				OnPropertyChanged(nameof(Rooms));
			}
		}

		List<ZoneDrawingPolygon> _Zones;
		public List<ZoneDrawingPolygon> Zones
		{
			get
			{
				return _Zones;
			}
			set
			{
				_Zones = value;
				OnPropertyChanged(nameof(Zones));
			}
		}

		bool _ShowStatusLabel;
		public bool ShowStatusLabel
		{
			get { return _ShowStatusLabel; }
			set
			{
				_ShowStatusLabel = value;
				OnPropertyChanged(nameof(ShowStatusLabel));
				UpdateVisibility();
			}
		}

		/// <summary>
		/// These computed flags are notified only through UpdateVisibility. A new flag must be
		/// added there, or bindings will not refresh when its inputs change.
		/// </summary>
		public bool Show3DButton => !Showing3D && Has3D && TileIsReady && !IsMeasuring && !ShowingMap;
		/// <summary>
		/// While FreeModeSupported is still null, before FreeEngineReady reports, 3D filtering and
		/// full screen are offered. An explicit false hides them.
		/// </summary>
		public bool Show3DFilterButton => Showing3D && (FreeModeSupported ?? true) && !IsMeasuring;
		public bool ShowMeasure3DButton => Showing3D && IsMeasuring && IsAxisMeasuring;
		public bool ShowMeasureCutButton => Showing3D && IsMeasuring && IsAxisMeasuring;
		public bool ShowMeasureAxisButton => Showing3D && IsMeasuring && !IsAxisMeasuring;
		/// <summary>
		/// The "off" icon is shown while axis cutting is active, so tapping the button turns
		/// cutting off.
		/// </summary>
		public string MeasureCutIcon => IsAxisCutting ? "ScissorsOff.png" : "Scissors.png";
		public bool IsMeasuring3D => Showing3D && IsMeasuring;
		public bool ShowRemoveMeasure3DButton => Showing3D && IsMeasuring;
		public bool ShowRemoveMeasure2DButton => !Showing3D && IsMeasuring;
		/// <summary>
		/// IsSeparate != true is also true when Selection is null, so only an explicitly separate
		/// selection hides the filter.
		/// </summary>
		public bool ShowFilterButton => TileIsReady && !Showing3D && Mode == ViewModels.Mode.ViewRegistrations && !IsMeasuring && Selection?.IsSeparate != true;
		public bool ShowLocationButton => TileIsReady && DrawingHasGPS && Selection?.IsSeparate != true && Mode != ViewModels.Mode.ScreenCapture && !Showing3D;
		public bool EnableLocationButton => HasRequestedPermission;
		public bool ShowFullScreenButton => Showing3D && (FreeModeSupported ?? true);

		/// <summary>
		/// Hidden when the project has no drawings, which is the case where OpenFreeBIM opens 3D as
		/// the page's only view.
		/// </summary>
		public bool ShowCloseButton => Showing3D && !ShowingFullScreen && (ProjectCache.Instance.Bim.HasDrawings == true);
		public bool ShowMoreButton => TileIsReady && DrawingSelected && !IsMeasuring && !Showing3D && !ShowingMap;

		/// <summary>
		/// Offered when loading has ended without a ready tile, for example after SetDrawingError
		/// cleared IsBusy.
		/// </summary>
		public bool ShowRetryButton => !TileIsReady && !IsBusy && DrawingSelected;
		public bool ShowScreenshotButton => DrawingSelected && Mode == ViewModels.Mode.ScreenCapture;
		public bool Show3DScreenshotButton => ShowScreenshotButton && ShowingFullScreen;
		public bool ShowDrawingName => DrawingSelected && !ShowingMap && !String.IsNullOrEmpty(DrawingName);
		public bool EnableRegistrationFilterButton => !Showing3D && TileIsReady;

		public bool ShowAugmentedRealityButton
		{
			get
			{
				// Unlike the other 3D buttons, this requires FreeModeSupported to be explicitly
				// true, so a null value hides it. isARSupported comes from the asynchronous check
				// started in the constructor.
				return Showing3D && !IsMeasuring && ProjectCache.Instance.ProjectConfiguration.Project?.HasTango == true && isARSupported && FreeModeSupported == true;
			}
		}

		/// <summary>
		/// True when earlier selections were pushed with PushSelection or the navigation stack has
		/// more than one page.
		/// </summary>
		public bool ShowBackButton => HasDrawingsInNavigationStack || (Navigation.NavigationStackCount > 1);
		public bool ShowClose2DButton => Navigation.IsModalPage && !ShowBackButton;
		public bool EnableAugmentedRealityButton => FreeModelData != null;
		public bool ShowingMap => Selection?.LocationType == LocationType.MAP;
		public bool ShowDrawingButton => !Showing3D && Selection?.IsSeparate != true && CanChangeLocation;

		public bool EnableStatusBar => !Showing3D;

		/// <summary>
		/// Translucent white while GetMapProperties loads, transparent once a tile provider is set,
		/// and opaque white after SetDrawingError.
		/// </summary>
		Color _PageStatusBackgroundColor;
		public Color PageStatusBackgroundColor
		{
			get { return _PageStatusBackgroundColor; }
			set
			{
				_PageStatusBackgroundColor = value;
				OnPropertyChanged(nameof(PageStatusBackgroundColor));
			}
		}

		string _StatusLabel;
		public string StatusLabel
		{
			get { return _StatusLabel; }
			set
			{
				_StatusLabel = value;
				OnPropertyChanged(nameof(StatusLabel));
			}
		}

		string _StatusDetail;
		public string StatusDetail
		{
			get { return _StatusDetail; }
			set
			{
				_StatusDetail = value;
				OnPropertyChanged(nameof(StatusDetail));
			}
			}

		bool _CubeIsReady;
		public bool CubeIsReady
		{
			get { return _CubeIsReady; }
			set
			{
				_CubeIsReady = value;
				OnPropertyChanged(nameof(CubeIsReady));
				UpdateVisibility();
			}
		}

		bool _TileIsReady;
		/// <summary>
		/// The setter does not call UpdateVisibility. SetTileIsReady and TrySetMapPosition call it
		/// after changing this.
		/// </summary>
		public bool TileIsReady
		{
			get { return _TileIsReady; }
			set
			{
				_TileIsReady = value;
				OnPropertyChanged(nameof(TileIsReady));
			}
		}

		bool _IsLoadingRegistrations;
		public bool IsLoadingRegistrations
		{
			get
			{
				return _IsLoadingRegistrations;
			}
			set
			{
				_IsLoadingRegistrations = value;
				OnPropertyChanged(nameof(IsLoadingRegistrations));
			}
		}

		FormattedString _DrawingBreadcrumb;
		public FormattedString DrawingBreadcrumb
		{
			get { return _DrawingBreadcrumb; }
			set
			{
				_DrawingBreadcrumb = value;
				OnPropertyChanged(nameof(DrawingBreadcrumb));
			}
		}

		public Mode Mode { set; get; }

		bool _Show3DView;
		public bool Show3DView
		{
			get { return _Show3DView; }
			set
			{
				_Show3DView = value;
				OnPropertyChanged(nameof(Show3DView));
			}
		}

		public bool HasRequestedPermission { set; get; }
		public bool HasShownDisclaimerMessageOnce { set; get; }
		/// <summary>
		/// IsSeparate == false is false when Selection is null, so creation is blocked without a
		/// selection. A selection without a file-store file passes the version-set check.
		/// </summary>
		public bool CanCreateRegistrations
		{
			get
			{
				return Mode == Mode.ViewRegistrations && RegistrationUtilities.CanCreateRegistrations && Selection?.IsSeparate == false && Selection?.FileStoreFile?.FolderType != APP_FileStoreFolderTypeEnum.VersionSet;
			}
		}

		public bool CanShowRegistrations
		{
			get
			{
				return Mode != Mode.SelectLocation && Mode != Mode.ViewLocation && Mode != Mode.ScreenCapture && !IsMeasuring && !Showing3D;
			}
		}

		public bool CanShowDrawingLinks
		{
			get
			{
				return Mode != Mode.SelectLocation && !IsMeasuring && !Showing3D;
			}
		}

		public string DRofusArticleNumber { private set; get; }

		public LoadedModelData FreeModelData { get; private set; }

		/// <summary>
		/// Null until FreeEngineReady reports whether the 3D engine can run on this device.
		/// </summary>
		public bool? FreeModeSupported { get; private set; }

		public bool ShowStatus3DLabel => FreeModeSupported == false;

		public string Status3DLabel => L.T("3D not supported");
		public string Status3DDetail => L.T("Your device does not meet the minimum requirement for using 3D.");

		bool _IsMeasuring;
		public bool IsMeasuring
		{
			get { return _IsMeasuring; }
			set
			{
				_IsMeasuring = value;
				UpdateVisibility();
				OnPropertyChanged(nameof(IsMeasuring));
			}
		}

		bool _IsAxisMeasuring;
		public bool IsAxisMeasuring
		{
			get { return _IsAxisMeasuring; }
			set
			{
				_IsAxisMeasuring = value;
				UpdateVisibility();
				OnPropertyChanged(nameof(IsAxisMeasuring));
			}
		}

		bool _IsAxisCutting;
		public bool IsAxisCutting
		{
			get { return _IsAxisCutting; }
			set
			{
				_IsAxisCutting = value;
				UpdateVisibility();
				OnPropertyChanged(nameof(IsAxisCutting));
			}
		}

		bool _ShowMeasureAxisCutSlider;
		public bool ShowMeasureAxisCutSlider
		{
			get { return _ShowMeasureAxisCutSlider; }
			set
			{
				_ShowMeasureAxisCutSlider = value;
				OnPropertyChanged(nameof(ShowMeasureAxisCutSlider));
			}
		}

		/// <summary>
		/// Maps always count as having GPS. Drawings count only when their building transform has a
		/// GIS transform string.
		/// </summary>
		bool DrawingHasGPS => !String.IsNullOrWhiteSpace(Selection?.BuildingData?.Transform?.GISTransform) || ShowingMap;

		/// <summary>
		/// Holds drawing coordinates when a drawing is shown and latitude/longitude when the map is
		/// shown. UpdateLocation sets it.
		/// </summary>
		public Double2? UserLocation { get; private set; }
		public string ARNotSupportedReason { get; private set; }
		public bool HasDrawingsInNavigationStack => navigationStack.Any();

		/// <summary>
		/// Returns an empty list while links are hidden or before SetTileProvider has created the
		/// cache. Otherwise it returns the cache's own list.
		/// </summary>
		public List<APP_DrawingLink> DrawingLinks
		{
			get
			{
				if (!CanShowDrawingLinks || drawingLinksCache == null)
				{
					return new List<APP_DrawingLink>();
				}
				return drawingLinksCache.Links;
			}
		}

		public List<APP_DrawingMarkup> DrawingMarkups
		{
			get
			{
				return drawingMarkupsCache?.Markups ?? new List<APP_DrawingMarkup>();
			}
		}

		public Double2? ViewportMin => Selection?.ViewportMin;

		public Double2? ViewportMax => Selection?.ViewportMax;

		/// <summary>
		/// Elevation control is allowed in full screen, and for infrastructure buildings in any
		/// view.
		/// </summary>
		public bool AllowElevationControl => ShowingFullScreen || Selection?.Building?.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.INFRASTRUCTURE;

		public bool IsLocationEnabled
		{
			get
			{
				return LocationHelper.Instance.LocationEnabled;
			}
		}

		public MeasuringMode DefaultMeasuringMode => MeasuringMode.AxisMeasureCut;

		public APP_LandingData CurrentLandingData;

		/// <summary>
		/// UTC time of the last server check. MinValue means no check since the selection changed.
		/// </summary>
		DateTime ViewDrawingLastUpdateAttempt = DateTime.MinValue;

		/// <summary>
		/// Earlier selections, with the most recent last. PushSelection adds to it and PopSelection
		/// takes from it.
		/// </summary>
		List<BimSelection> navigationStack = new List<BimSelection>();

		/// <summary>
		/// Building ID whose 3D model was last requested. -1 means none, and LoadFreeViewer sets it
		/// back to -1 when loading fails.
		/// </summary>
		int _Loaded3DBuilding = -1;

		/// <summary>
		/// RegistrationManager is created after SetupFreeBIM and the AR check are started. It
		/// receives whatever Selection holds at that moment and is then updated once.
		/// </summary>
		public DrawingViewModel(Mode mode)
		{
			Mode = mode;

			LocationCommand = new ClickCommand(LocationHandler);
			Open3DCommand = new ClickCommand(Open3DHandler);
			Close3DCommand = new ClickCommand(Close3DHandler);
			// The flag is cleared before the event fires, so handlers see the cut as already
			// removed.
			RemoveCutGizmoCommand = new ClickCommand(() =>
			{
				IsCutting = false;
				RemoveCutGizmo?.Invoke(this, EventArgs.Empty);
				UpdateVisibility();
			});
			RemoveMeasuringCommand = new ClickCommand(() =>
			{
				IsMeasuring = false;
				RemoveMeasuring?.Invoke(this, EventArgs.Empty);
				UpdateVisibility();
			});
			ToggleFullScreenCommand = new ClickCommand(ToggleFullScreen);
			// The command parameter is cast to Point, so any other parameter type throws
			// InvalidCastException.
			DrawingSelectionTappedCommand = new ClickCommand(x => DrawingSelectionClicked?.Invoke(this, (Point)x));
			RetryCommand = new ClickCommand(Retry);
			ShowMeasureAxisCutSliderCommand = new ClickCommand(() => ShowMeasureAxisCutSlider = !ShowMeasureAxisCutSlider);

			UpdateFloatBarLabelText();
			ShowStatusLabel = true;
			Show3DView = false;

			StatusLabel = L.T("No location selected");
			if (Mode == ViewModels.Mode.ScreenCapture)
			{
				StatusDetail = L.T("Select a location and then zoom to the desired section of the drawing.");
			}

			SetupFreeBIM();
			RegistrationUtilities.FireAllOutboxes(false);

			// The callback can arrive after construction. It refreshes visibility so the AR button
			// reflects the result.
			Common.AR.AugmentedReality.IsSupported((supported, reason) =>
			{
				isARSupported = supported;
				ARNotSupportedReason = reason;
				UpdateVisibility();
			});

			RegistrationManager = new RegistrationManager(Selection, RegistrationMode);
			RegistrationManager.IsBusyChanged += RegistrationManager_IsBusyChanged;
			RegistrationManager.RegistrationsChanged += RegistrationManager_RegistrationsChanged;
			RegistrationManager.Update();
			// ProjectCache is a shared instance. DisposeViewModel removes this subscription so the
			// cache no longer holds this view model.
			ProjectCache.Instance.ProjectConfiguration.StatusChanged += ProjectConfiguration_StatusChanged;
		}

		void RegistrationManager_RegistrationsChanged(object sender, EventArgs e)
		{
			DispatchRegistrationChanged();
			UpdateLoadingRegistrations();
			UpdateDrawingPolygonColors();
		}

		void RegistrationManager_IsBusyChanged(object sender, EventArgs e)
		{
			UpdateLoadingRegistrations();
		}

		/// <summary>
		/// Undoes the constructor's and the cache setups' subscriptions, disposes the manager, and
		/// stops location monitoring if this drawing started it.
		/// </summary>
		public override void DisposeViewModel()
		{
			ProjectCache.Instance.ProjectConfiguration.StatusChanged -= ProjectConfiguration_StatusChanged;
			RegistrationManager.IsBusyChanged -= RegistrationManager_IsBusyChanged;
			RegistrationManager.RegistrationsChanged -= RegistrationManager_RegistrationsChanged;
			RegistrationManager.Dispose();
			SetLocationMonitoring(false);
			if (drawingLinksCache != null)
			{
				drawingLinksCache.CacheChanged -= DrawingLinksCache_CacheChanged;
			}
			if (drawingMarkupsCache != null)
			{
				drawingMarkupsCache.CacheChanged -= DrawingMarkupsCache_CacheChanged;
			}
		}

		/// <summary>
		/// Dropping the model when the selected building differs from the loaded one disables the
		/// AR button and makes LoadFreeViewer load the new building.
		/// </summary>
		void Open3DHandler()
		{
			if (_Loaded3DBuilding != Selection?.Building?.ID)
			{
				FreeModelData = null;
			}
			Showing3D = true;
			Opening3D?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Registrations are reloaded because they are not shown while in 3D.
		/// </summary>
		void Close3DHandler()
		{
			Showing3D = false;
			Closing3D?.Invoke(this, EventArgs.Empty);
			RegistrationManager.Update();
		}

		/// <summary>
		/// A street map needs no tile properties, so the tile is marked ready at once and the
		/// provider is published straight away.
		/// </summary>
		void SetMapData()
		{
			Rooms = null;
			Zones = null;
			DrawingSelected = true;

			// Do not show status label if site selected
			ShowStatusLabel = !DrawingSelected;

			TileIsReady = true;

			provider = TileProvider.OpenStreetMapTileProviderLatLong.Create(TileProvider.OpenStreetMapTileProviderLatLong.Type.Road);

			ProviderChanged?.Invoke(this, provider);

			// Screen capture does not remember the map as the last location. Otherwise the map is
			// saved with the building, drawing and level cleared.
			if (Mode != ViewModels.Mode.ScreenCapture)
			{
				ProjectCache.Instance.Settings.BuildingBaseID = 0;
				ProjectCache.Instance.Settings.DrawingExternalID = null;
				ProjectCache.Instance.Settings.LevelExternalID = null;
				ProjectCache.Instance.Settings.ShowMap = true;
				ProjectCache.Instance.Settings.Save();
			}

			// Zones belong to drawings, and GetZones is not run for maps, so a zone filter is
			// dropped here.
			RegistrationManager.RemoveZoneFromFilters();
			UpdateLocation();
			OnPropertyChanged(nameof(DrawingLinks));
			OnPropertyChanged(nameof(ViewportMin));
			OnPropertyChanged(nameof(ViewportMax));
		}

		/// <summary>
		/// Exceptions are caught because this is async void. On success, IsBusy is left as the
		/// Selection setter leaves it, and SetTileIsReady or SetDrawingError clears it later.
		/// </summary>
		public async void SetDrawingID(int drawingID, APP_FileStoreFile file)
		{
			IsBusy = true;
			try
			{
				BIMProxy.ViewDrawing drawing = await ProjectCache.Instance.Bim.GetDrawing(drawingID, true);

				if (drawing == null)
				{
					SetDrawingError();
					return;
				}

				var sel = BimSelection.From(drawing);
				sel.FileStoreFile = file;
				Selection = sel;
			}
			catch (Exception)
			{
				SetDrawingError();
			}
		}

		/// <summary>
		/// Resets rooms, zones, readiness and 3D before loading. Retry calls it again with the same
		/// selection.
		/// </summary>
		void SetDrawingData()
		{
			Rooms = null;
			Zones = null;

			DrawingSelected = Selection?.BimDrawing != null;

			// Do not show status label if site selected
			ShowStatusLabel = !DrawingSelected;

			TileIsReady = false;

			Has3D = false;

			// With no selection, the reset state is kept and the status label stays visible.
			if (Selection == null)
			{
				return;
			}

			if (ProjectCache.Instance.Bim.HasDrawings == true)
			{
				// The busy spinner is shown only when the project has drawings and one is
				// selected.
				IsBusy = DrawingSelected;
			}

			// All three are async void and are started without awaiting, so they run concurrently.
			// Each returns at once when there is no BimDrawing.
			GetMapProperties();
			SetupGridLinesGrid();
			SetupSnapping();

			if (Mode != ViewModels.Mode.ScreenCapture && SaveDrawingToCache)
			{
				ProjectCache.Instance.Settings.BuildingBaseID = Selection?.Building?.BaseID ?? 0;
				ProjectCache.Instance.Settings.DrawingExternalID = Selection?.DrawingExternalID;
				ProjectCache.Instance.Settings.LevelExternalID = Selection?.LevelExternalID;
				ProjectCache.Instance.Settings.ShowMap = false;
				ProjectCache.Instance.Settings.Save();
			}
			UpdateLocation();
		}

		async void GetMapProperties()
		{
			if (Selection.BimDrawing == null)
			{
				return;
			}
			ShowStatusLabel = false;
			Show3DView = true;
			IFileSystem fs = DependencyServiceFactory.FileSystem;
			// Translucent white while loading. It becomes transparent once a tile provider is set.
			PageStatusBackgroundColor = new Color(1, 1, 1, 0.7);
			var drawingPath = DrawingUtilities.GetLocalDrawingPath(Selection.BimDrawing);
			var mapPropertiesPath = Path.Combine(drawingPath, "MapProperties.xml");
			var imagePropertiesPath = Path.Combine(drawingPath, "ImageProperties.xml");

			// Both files must exist locally, or the download branch is used for both.
			if (fs.FileExists(mapPropertiesPath) && fs.FileExists(imagePropertiesPath))
			{
				try
				{
					var mapXML = XElement.Load(fs.OpenStreamRead(mapPropertiesPath));
					var imageXML = XElement.Load(fs.OpenStreamRead(imagePropertiesPath));
					if (Selection.Level?.HasHeightMap() == true)
					{
						var heightPath = DrawingUtilities.GetLocalDrawingPath(Selection.Level);
						var heightMap = Path.Combine(heightPath, "HeightMapProperties.xml");
						if (fs.FileExists(heightMap))
						{
							var xml = XElement.Load(fs.OpenStreamRead(heightMap));
							Selection.HeightMap = new InfrastructureHeightMap(xml, heightPath);
						}

						// A height map without a local image path cannot be rendered, so the
						// drawing is shown as failed.
						if (String.IsNullOrEmpty(Selection.HeightMap.LocalPath))
						{
							SetDrawingError();
							CalbedexUtil.ReportError("Heightmap LocalPath is missing");
							return;
						}
					}
					SetTileProvider(mapXML, imageXML, "file://" + drawingPath);
					PageStatusBackgroundColor = Color.Transparent;
				}
				catch (Exception e)
				{
					// The local property files are deleted so that the next attempt, such as
					// Retry, takes the download branch.
					CalbedexUtil.ReportError(e);
					try
					{
						fs.DeleteFile(mapPropertiesPath);
						fs.DeleteFile(imagePropertiesPath);
					}
					catch { }
					SetDrawingError();
				}
			}
			else
			{
				// Remote path for both property files. The height map path is built from the
				// level's own cache path.
				var cachePath = Selection.BimDrawing.Geometry.CachePath.HTTPSify();
				var mapProperties = cachePath + "/MapProperties.xml";
				var imageProperties = cachePath + "/ImageProperties.xml";
				// Results are matched by exact URL, so the same strings are used for the request
				// list and the lookups below.
				var heightMapProperties = (Selection.Level?.CachePath).HTTPSify() + "/HeightMapProperties.xml?client=true";
				var list = new List<string>() { mapProperties, imageProperties };

				if (Selection.Level?.HasHeightMap() == true)
				{
					list.Add(heightMapProperties);
				}

				// An empty cache path means the drawing has no tiles.
				if (String.IsNullOrEmpty(cachePath))
				{
					SetDrawingError(L.T("The drawing is empty"));
					return;
				}

				try
				{
					// First throws if a requested URL is missing from the results. The catch below
					// turns that into a drawing error.
					var streams = await TileProvider.TileCache.Instance.GetOrDownload(list);
					XElement mapXML = XElement.Load(streams.First(s => s.Url == mapProperties).Stream);
					XElement imageXML = XElement.Load(streams.First(s => s.Url == imageProperties).Stream);
					if (Selection.Level?.HasHeightMap() == true)
					{
						XElement xml = XElement.Load(streams.First(s => s.Url == heightMapProperties).Stream);
						Selection.HeightMap = new InfrastructureHeightMap(xml);
						// A second download fetches the height map data. An empty local path is
						// treated as a failure.
						var result = await TileProvider.TileCache.Instance.GetOrDownload(Selection.HeightMap.GetHeightMapUrl(Selection.Level));
						if (String.IsNullOrEmpty(result.LocalPath))
						{
							SetDrawingError();
							CalbedexUtil.ReportError("Heightmap LocalPath is missing");
							return;
						}
						else
						{
							Selection.HeightMap.LocalPath = result.LocalPath;
						}
					}
					SetTileProvider(mapXML, imageXML, cachePath);
					PageStatusBackgroundColor = Color.Transparent;
				}
				catch (Exception)
				{
					SetDrawingError();
				}
			}

			// Runs after either branch, including after a caught failure, but not after the early
			// returns. 3D needs a building with 3D content and either a placed level or a height
			// map.
			Has3D = (Selection.Building?.Contains3D == true && (Selection.Level?.IsPlaced() == true || Selection.HeightMap != null));
		}

		/// <summary>
		/// Selection is checked for null again after the await, since it can be cleared while the
		/// download runs.
		/// </summary>
		async void SetupGridLinesGrid()
		{
			if (Selection.BimDrawing == null)
			{
				return;
			}
			var ms = await LocationUtilities.GetOrDownloadGridLinesAsync(Selection.BimDrawing, true);
			if (Selection != null)
			{
				Selection.GridLinesGrid2 = await LocationUtilities.GetGridLines(ms);
			}
		}

		/// <summary>
		/// A file that fails to parse is reported with its URL, and SnapLookup is left unset.
		/// </summary>
		async void SetupSnapping()
		{
			if (Selection.BimDrawing == null)
			{
				return;
			}
			var ms = await LocationUtilities.GetOrDownloadSnappingAsync(Selection.BimDrawing, true);
			if (Selection != null)
			{
				try
				{
					Selection.SnapLookup = Common.Utilities.Snapping.SnapLookup.GetSnapLookup(ms);
				}
				catch (Exception)
				{
					CalbedexUtil.ReportError("Failed to parse snapping file: " + Selection.BimDrawing.Geometry.CachePath + "/SnapData.gzip?client=true");
				}
			}
		}

		/// <summary>
		/// Stops the spinner, hides the 3D view and shows an error label on opaque white. The
		/// optional message goes through CalbedexUtil.GetErrorText.
		/// </summary>
		void SetDrawingError(string message = null)
		{
			IsBusy = false;
			ShowStatusLabel = true;
			Show3DView = false;
			StatusDetail = null;
			StatusLabel = CalbedexUtil.GetErrorText(message);
			PageStatusBackgroundColor = Color.White;
		}

		/// <summary>
		/// Current tile provider. It is published through ProviderChanged, passed to each room and
		/// zone polygon, and read by UpdateDrawingScaleForOldPDFs.
		/// </summary>
		TileProvider.TileProviderBase provider;

		Caching.DrawingLinksCache drawingLinksCache;
		Caching.DrawingMarkupsCache drawingMarkupsCache;

		/// <summary>
		/// The provider must be assigned before the scale check, which reads provider.Max. The
		/// scale check returns a Task that is not awaited here.
		/// </summary>
		void SetTileProvider(XElement mapXML, XElement imageXML, string baseUrl)
		{
			provider = TileProvider.ZoomifyTileProvider.CreateFromProperties(baseUrl, mapXML, imageXML);
			ProviderChanged?.Invoke(this, provider);

			SetupDrawingLinksCache();
			SetupDrawingMarkupsCache();
			UpdateDrawingScaleForOldPDFs();
		}

		bool isARSupported;

		/// <summary>
		/// Called by the page once tiles are shown. It ends busy state, opens 3D directly for FREE
		/// selections, and loads rooms and zones for drawings.
		/// </summary>
		public void SetTileIsReady()
		{
			TileIsReady = true;
			IsBusy = false;

			if (Selection.LocationType == LocationType.FREE)
			{
				Showing3D = true;
				Opening3D?.Invoke(this, EventArgs.Empty);
			}

			// Location monitoring starts three seconds later on the main thread, which is where
			// the LocationHelper subscriptions are made.
			Task.Delay(3000).ContinueWith(t =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					SetLocationMonitoring(true);
				});
			});

			UpdateVisibility();
			if (Selection.LocationType != LocationType.MAP)
			{
				GetRooms();
				GetZones();
				OnPropertyChanged(nameof(Zones));
			}
		}

		/// <summary>
		/// Reruns setup for the current selection without going through the Selection setter, so
		/// RegistrationManager and the breadcrumb are not refreshed.
		/// </summary>
		void Retry()
		{
			SetDrawingData();
		}

		/// <summary>
		/// The current selection, possibly null, is stored so PopSelection can return to it.
		/// </summary>
		public void PushSelection(BimSelection selection)
		{
			navigationStack.Add(Selection);
			Selection = selection;
			UpdateVisibility();
		}

		/// <summary>
		/// Does nothing but refresh visibility when the stack is empty.
		/// </summary>
		public void PopSelection()
		{
			var last = navigationStack.LastOrDefault();

			if (last != null)
			{
				Selection = last;
				navigationStack.Remove(last);
			}
			UpdateVisibility();
		}

		public void ResetSelectionStack()
		{
			navigationStack = new List<BimSelection>();
			UpdateVisibility();
		}

		void ProjectConfiguration_StatusChanged(object sender, bool failed)
		{
			UpdateLoadingRegistrations();
		}

		/// <summary>
		/// The spinner shows only when a drawing is selected, the manager is busy, the selection is
		/// not separate, 3D is off and the manager has a filter.
		/// </summary>
		void UpdateLoadingRegistrations()
		{
			bool show = DrawingSelected && RegistrationManager.IsBusy && Selection?.IsSeparate == false;
			var anyRegistrations = RegistrationManager.HasFilter;

			IsLoadingRegistrations = show && !Showing3D && anyRegistrations;
		}

		/// <summary>
		/// Nothing is raised when there is no surface to draw on, meaning neither a drawing nor a
		/// map.
		/// </summary>
		void DispatchRegistrationChanged()
		{
			if (Selection?.BimDrawing == null && Selection?.LocationType != LocationType.MAP)
			{
				return;
			}
			RegistrationsChanged?.Invoke(this, EventArgs.Empty);
		}

		public List<RegistrationSign> GetRegistrationItems()
		{
			return RegistrationManager.GetRegistrationItems(Rooms, Zones);
		}

		/// <summary>
		/// Builds the four callout lists for a tap: nearby registrations, the selected room and
		/// zones, nearby drawing links, and planned checklist or control-plan items split out from
		/// the registrations.
		/// </summary>
		public (List<DrawingCalloutItem>, List<DrawingCalloutItem>, List<DrawingLinkDrawingCalloutItem>, List<DrawingCalloutItem>) GetCalloutListItems(Double2 tapPosition, DrawingTileMapView tileMapView)
		{
			var registrationDrawingItems = new List<DrawingCalloutItem>();
			var drawingItems = new List<DrawingCalloutItem>();
			var drawingLinkItems = new List<DrawingLinkDrawingCalloutItem>();
			List<DrawingCalloutItem> plannedControlPlans;

			(LocationLinkTypeEnum? linkType, _, APP_ZoneLayer zoneLayer) = ChecklistUtilities.GetLocationLinkType(RegistrationManager.ChecklistFilter);

			if (Selection.Room != null)
			{
				drawingItems.Add(new RoomDrawingCalloutItem(Selection.Clone()));
			}

			if (Selection?.Zones != null)
			{
				// When the checklist filter links by room, zones are left out. When it links by
				// zone layer, only zones on that layer are kept.
				if (linkType != LocationLinkTypeEnum.Room)
				{
					drawingItems.AddRange(Selection.Zones.Select(zoneName =>
					{
						(var zones, var layer) = ProjectCache.Instance.ProjectConfiguration.GetZones(zoneName);
						var zone = zones.FirstOrDefault();
						if (linkType == LocationLinkTypeEnum.ZoneLayer && layer?.ID != zoneLayer?.ID)
						{
							return null;
						}
						else if (zone == null)
						{
							return null;
						}
						return new ZoneDrawingCalloutItem(zone, layer);
					}).Where(z => z != null));
				}
			}

			registrationDrawingItems = GetRegistrationDrawingCalloutItems(tapPosition, tileMapView);
			if (drawingLinksCache != null && Mode != ViewModels.Mode.SelectLocation) // Do not show DL if we are in select location mode
			{
				drawingLinkItems = Utilities.DrawingUtilities.GetNearestRegistrations(drawingLinksCache.Links, tapPosition, tileMapView, Selection)
					.Select(d => new DrawingLinkDrawingCalloutItem(d)).ToList();
			}
			// Planned items are moved rather than copied. For example, 5 nearby items with 2
			// planned give a first list of 3 and a fourth list of 2.
			plannedControlPlans = registrationDrawingItems.Where(item =>
											((item as ChecklistDrawingCalloutItem)?.IsPlanned ?? false)
											|| ((item as ControlPlanRegistrationDrawingCalloutItem)?.IsPlanned ?? false)
									).ToList();
			plannedControlPlans.ForEach(item => registrationDrawingItems.Remove(item));
			return (registrationDrawingItems, drawingItems, drawingLinkItems, plannedControlPlans);
		}

		public List<DrawingCalloutItem> GetRegistrationDrawingCalloutItems(Double2 tapPosition, DrawingTileMapView tileMapView)
		{
			// GetCalloutMoreCommand is passed along so each callout item can get its own action
			// command.
			return RegistrationManager.GetNearestRegistrations(tapPosition, tileMapView, GetCalloutMoreCommand, 5);
		}

		/// <summary>
		/// Tasks get a reply action and captures an add action. Other items get null, which means
		/// no extra action.
		/// </summary>
		public ICommand GetCalloutMoreCommand(object item)
		{
			if (item is TaskDrawingCalloutItem task)
			{
				return new ClickCommand(() => TaskReplyClicked?.Invoke(this, task));
			}
			else if (item is CaptureDrawingCalloutItem capture)
			{
				return new ClickCommand(() => CaptureAddClicked?.Invoke(this, capture));
			}
			return null;
		}

		public int GetCount(BIMProxy.DrawingHierarchyItem item)
		{
			return RegistrationManager.GetCount(item);

		}

		public void UpdateDrawingPolygonColors()
		{
			ChecklistUtilities.UpdateDrawingPolygonColors(RegistrationMode, RegistrationManager.ChecklistFilter, Rooms, Zones, RegistrationManager.Checklists);
		}

		/// <summary>
		/// For a zone-layer link with 3 checklists of template "A", this returns count 3, no single
		/// checklist, the zone name and "Zone already contains 3 checklists of type A". With
		/// exactly 1, cl is that checklist. Link types other than zone layer and room, or no link,
		/// return only linkType.
		/// </summary>
		public (LocationLinkTypeEnum? linkType, int? count, ChecklistCompactItem checklist, string alertLocationName, string alertMessage) GetLinkedChecklistsDetails()
		{
			(LocationLinkTypeEnum? linkType, List<ChecklistCompactItem> checklists, APP_ChecklistTemplate template, APP_Zone zone) = ChecklistUtilities.GetLinkedChecklists(RegistrationManager.Checklists, RegistrationManager.ChecklistFilter, Selection);
			string templateName = template?.Name;
			int count = checklists.Count;
			ChecklistCompactItem cl = checklists.Count == 1 ? checklists.First() : null;

			if (linkType.HasValue) {
				switch (linkType.GetValueOrDefault()) {
					case LocationLinkTypeEnum.ZoneLayer:
					string message = (count == 1 ? String.Format(L.T("Zone already contains a checklist of type {0}"), templateName) : String.Format(L.T("Zone already contains {0} checklists of type {1}"), count, templateName));
					return (linkType, count, cl, zone?.Name, message);
					case LocationLinkTypeEnum.Room:
					string message2 = (count == 1 ? String.Format(L.T("Room already contains a checklist of type {0}"), templateName) : String.Format(L.T("Room already contains {0} checklists of type {1}"), count, templateName));
					return (linkType, count, cl, Selection?.Room?.DisplayName, message2);
				}
			} return (linkType, null, null, null, null);
		}

		/// <summary>
		/// Only raises CubeReady so the page can reposition its 3D view.
		/// </summary>
		public void Update3DPosition()
		{
			CubeReady?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The map point is converted to 3D by the selection's mapping, adjusted by the height map
		/// if present, and then raised by the level's camera offset on Y. A height map failure
		/// throws, which TrySetMapPosition handles.
		/// </summary>
		public Double3 Get3DPosition(Double2 mapPosition)
		{
			Double3 d = Selection.Mapping.To3D(mapPosition);
			if (Selection.HeightMap != null)
			{
				d = Selection.HeightMap.GetPosition(d);
			}
			if (Selection.Level != null)
			{
				d.Y += Selection.Level.CameraOffset;
			}
			return d;
		}

		/// <summary>
		/// Old element details are cleared first, so a failed lookup leaves none of the previous
		/// element. Properties are filled only when the index returns exactly one entry. Zero or
		/// several entries are reported instead.
		/// </summary>
		public void SetElement(int elementID)
		{
			Selection.ElementID = elementID;
			Selection.ElementName = null;
			Selection.ElementUniqueID = null;
			Selection.ElementProperties = null;
			if (FreeModelData?.ElementsDirName != null)
			{
				var ElementsDirName = FreeModelData.ElementsDirName;
				var viewElementUIs = LuceneElementBase.GetBimElementProperties(ElementsDirName, Selection.ElementID, CalbedexUtil.ReportError);
				// A null result ends the lookup with the element fields still cleared.
				if (viewElementUIs == null)
				{
					return;
				}

				if (!viewElementUIs.Any() || viewElementUIs.Count > 1)
				{
					CalbedexUtil.ReportError((!viewElementUIs.Any() ? "Missing properties" : "Duplicate element entires") + " for elementID " + elementID);
				}
				else
				{
					var ele = viewElementUIs.Single();
					Selection.ElementProperties = BimUtilities.GetBimElementPropertiesFromViewElementUI(ele);
					Selection.ElementName = ele.Name;
					Selection.ElementUniqueID = ele.UniqueID;
				}
			}
		}

		/// <summary>
		/// Works on a clone, so the live selection is unchanged. For CUBE locations, camera,
		/// element, peeling, screenshot and lat/long data are stripped. Other location types are
		/// returned as cloned.
		/// </summary>
		public BimSelection GetBimSelectionForRegistration()
		{
			var s = Selection.Clone();
			if (s.LocationType == LocationType.CUBE)
			{
				s.CameraDirection = null;
				s.ClickDirection = null;
				s.CubeViewScreenshotBytes = null;
				s.ElementID = 0;
				s.ElementName = null;
				s.ElementUniqueID = null;
				s.FieldOfViewY = null;
				s.PeeledColors = null;
				s.PeeledUniqueIDs = null;
				s.TargetPosition = null;
				s.ElementProperties = null;
				s.LatitudeLongitude = null;
				s.TwinBIM = false;
			}
			return s;
		}

		public void DeselectRoom()
		{
			Rooms?.ForEach(room => room.Selected = false);
			Selection?.Update((BIMProxy.ViewRoom)null);
		}

		/// <summary>
		/// In 3D the polygon is not highlighted, but the selection still records the room.
		/// </summary>
		public void SelectRoom(RoomDrawingPolygon roomDrawingPolygon)
		{
			if (roomDrawingPolygon != null)
			{
				roomDrawingPolygon.Selected = !Showing3D;
				Selection.Update(roomDrawingPolygon.Room);
			}
		}

		/// <summary>
		/// Without a level, no rooms are requested, and Rooms stays null from SetDrawingData. The
		/// callback rebuilds the polygons, marks the currently selected room, saves buildings to
		/// cache and recolours.
		/// </summary>
		void GetRooms()
		{
			if (Selection.Level != null)
			{
				Selection.BuildingData.GetRooms(WS.Bim, Selection.Level, (roomData) =>
				{
					// Built from the room data's room-to-site transform and given to every polygon
					// with the drawing mapping.
					var room2Site = new Mapping2D3D(roomData.Room2Site);
					Rooms = roomData.Rooms?.Select(room => new RoomDrawingPolygon(room, provider, Selection.Mapping, room2Site)
					{
						Selected = Selection?.Room?.ExternalID == room.ExternalID
					})?.ToList();
					ProjectCache.Instance.Bim.SaveBuildingsToCache();
					UpdateDrawingPolygonColors();
				},
				true, true);
			}
		}

		public void SelectZones(List<ZoneDrawingPolygon> zones)
		{
			if (zones != null)
			{
				zones.ForEach(z => z.Selected = !Showing3D);

				Selection.Update(zones?.Select(z => z.Zone).ToList());
			}
		}

		public void DeselectZones()
		{
			Zones?.ForEach(zone => zone.Selected = false);
			Selection?.Update((List<APP_Zone>)null);
		}

		/// <summary>
		/// Zones without a polygon on this drawing are dropped. A zone starts selected when its
		/// name is in Selection.Zones.
		/// </summary>
		void GetZones()
		{
			var zones = ProjectCache.Instance.ProjectConfiguration?.GetZonesOnDrawing(Selection);
			Zones = zones?.Select(zone => new ZoneDrawingPolygon(zone, provider, Selection.Mapping)
			{
				Selected = Selection.Zones?.Contains(zone.Name) ?? false
			}).Where(zone => zone.Polygon != null).ToList(); ;
			UpdateDrawingPolygonColors();
		}

		public void UpdateFloatBarLabelText()
		{
			DrawingBreadcrumb = DrawingUtilities.GetFormattedDrawingBreadCrumb(Selection);
			DrawingName = Selection?.Drawing?.Name;
		}

		/// <summary>
		/// Recomputes nothing itself. It tells bindings to re-read every computed flag, which is
		/// cheap because each flag is an expression over current state.
		/// </summary>
		public void UpdateVisibility()
		{
			OnPropertyChanged(nameof(Show3DButton));
			OnPropertyChanged(nameof(Show3DFilterButton));
			OnPropertyChanged(nameof(ShowFullScreenButton));
			OnPropertyChanged(nameof(ShowCloseButton));
			OnPropertyChanged(nameof(ShowMoreButton));
			OnPropertyChanged(nameof(ShowRemoveCutButton));
			OnPropertyChanged(nameof(EnableRegistrationFilterButton));
			OnPropertyChanged(nameof(ShowRetryButton));
			OnPropertyChanged(nameof(ShowFilterButton));
			OnPropertyChanged(nameof(ShowLocationButton));
			OnPropertyChanged(nameof(EnableLocationButton));
			OnPropertyChanged(nameof(ShowAugmentedRealityButton));
			OnPropertyChanged(nameof(EnableAugmentedRealityButton));
			OnPropertyChanged(nameof(ShowScreenshotButton));
			OnPropertyChanged(nameof(Show3DScreenshotButton));
			OnPropertyChanged(nameof(ShowDrawingName));
			OnPropertyChanged(nameof(ShowMeasure3DButton));
			OnPropertyChanged(nameof(ShowMeasureAxisButton));
			OnPropertyChanged(nameof(ShowMeasureCutButton));
			OnPropertyChanged(nameof(MeasureCutIcon));
			OnPropertyChanged(nameof(ShowRemoveMeasure3DButton));
			OnPropertyChanged(nameof(ShowRemoveMeasure2DButton));
			OnPropertyChanged(nameof(ShowBackButton));
			OnPropertyChanged(nameof(ShowClose2DButton));
			OnPropertyChanged(nameof(ShowStatus3DLabel));
			OnPropertyChanged(nameof(ShowDrawingButton));
			OnPropertyChanged(nameof(EnableStatusBar));
			OnPropertyChanged(nameof(IsMeasuring3D));
		}

		/// <summary>
		/// If the engine becomes ready while 3D is already showing, Opening3D is raised again so
		/// the page can continue opening with the engine available.
		/// </summary>
		public void FreeEngineReady(bool ready)
		{
			FreeModeSupported = ready;

			if (ready && Showing3D)
			{
				Opening3D?.Invoke(this, EventArgs.Empty);
			}
			UpdateVisibility();
		}

		public void ToggleFullScreen()
		{
			ShowingFullScreen = !ShowingFullScreen;
			UpdateVisibility();
			ToggledFullScreen?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Without a selection, reports not ready. Otherwise it asks the loader about the
		/// selection's building base ID.
		/// </summary>
		public bool FreeViewerDataReady(Action updateAvailable = null)
		{
			if (Selection == null)
			{
				return false;
			}
			return Common.BimEngine.Loader.IsReady(WS.Bim, Selection.BuildingBaseID, updateAvailable);
		}

		/// <summary>
		/// Loads when forced, when the building changed, or when no model is held. Otherwise it
		/// re-raises FreeViewerReady for the model it has. The building ID is recorded before
		/// loading and reset to -1 on failure, so the next call tries again.
		/// </summary>
		public void LoadFreeViewer(bool force = false)
		{
			if (force || Selection.Building.ID != _Loaded3DBuilding || FreeModelData == null)
			{
				_Loaded3DBuilding = Selection.Building.ID;
				Common.BimEngine.Loader.Load(Selection.BuildingBaseID, (lmd) =>
				{
					FreeModelData = lmd;

					FreeViewerReady?.Invoke(this, EventArgs.Empty);
					UpdateVisibility();
				}, (err) =>
				{
					UpdateVisibility();
					_Loaded3DBuilding = -1;
					LoadFreeViewerFailed?.Invoke(this, EventArgs.Empty);
				});
			}
			else if (FreeModelData != null)
			{
				FreeViewerReady?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Aborts the loader request for the current building.
		/// </summary>
		public void CancelDownload()
		{
			Common.BimEngine.Loader.RequestAbort(Selection.BuildingBaseID);
		}

		/// <summary>
		/// Returns cached peeled colours if present. Otherwise it resolves peeled unique IDs
		/// through the model's element index and stores the result on the selection for later
		/// calls. Returns an empty list when there are no IDs, no index or no results.
		/// </summary>
		public List<int> GetPeeledColors()
		{
			if (Selection.PeeledColors?.Any() == true)
			{
				return Selection.PeeledColors;
			}
			if (Selection.PeeledUniqueIDs?.Any() != true || String.IsNullOrWhiteSpace(FreeModelData?.ElementsDirName))
			{
				return new List<int>();
			}

			var elements = BimServer.Shared.Lucene.LuceneAccess.GetElements(FreeModelData.ElementsDirName, Selection.PeeledUniqueIDs);
			if (elements == null)
			{
				return new List<int>();
			}
			var colors = elements.Select(e => e.RenderColor).ToList();
			Selection.PeeledColors = colors;

			return colors;
		}

		/// <summary>
		/// Returns the selection's element ID. When it is not set yet, it is resolved from the
		/// element's unique ID through the model's element index and stored back on the selection.
		/// Returns 0 when it cannot be resolved.
		/// </summary>
		public int GetElementColor()
		{
			if (Selection.ElementID > 0)
			{
				return Selection.ElementID;
			}

			if (String.IsNullOrWhiteSpace(Selection.ElementUniqueID) || String.IsNullOrWhiteSpace(FreeModelData?.ElementsDirName))
			{
				return 0;
			}

			var el = BimServer.Shared.Lucene.LuceneAccess.GetElements(FreeModelData.ElementsDirName, new List<string>(){ Selection.ElementUniqueID })?.FirstOrDefault();
			var color = el?.ElementID ?? 0;
			Selection.ElementID = color;

			return color;
		}

		/// <summary>
		/// Acts only in FreeBim mode. If the BIM cache has drawings or is not updating, the free
		/// view opens now. Otherwise the page stays busy until the cache changes once.
		/// </summary>
		void SetupFreeBIM()
		{
			if (Mode != ViewModels.Mode.FreeBim)
			{
				return;
			}
			if (ProjectCache.Instance.Bim.HasDrawings == true || ProjectCache.Instance.Bim.Updating == false)
			{
				OpenFreeBIM();
			}
			else
			{
				IsBusy = true;
				ProjectCache.Instance.Bim.CacheChanged += BimOnCacheChanged;
			}
		}

		void BimOnCacheChanged(object sender, EventArgs eventArgs)
		{
			// Unsubscribing first makes this handler run only once.
			ProjectCache.Instance.Bim.CacheChanged -= BimOnCacheChanged;
			IsBusy = false;
			OpenFreeBIM();
		}

		/// <summary>
		/// Runs on the main thread and acts only when the project has no drawings. It opens 3D full
		/// screen on a free BIM selection when one can be made, and otherwise reports that there
		/// are no buildings.
		/// </summary>
		void OpenFreeBIM()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (ProjectCache.Instance.Bim.HasDrawings == false)
				{
					StatusDetail = null;
					var fb = BimSelection.CreateFreeBIM();
					if (fb != null)
					{
						Selection = fb;
					}
					if (Selection != null)
					{
						Open3DHandler();
						ShowingFullScreen = true;
						Show3DView = true;
						ShowStatusLabel = true;
						StatusLabel = L.T("No levels");
						StatusDetail = L.T("Ask the project administrator to add levels via the web interface.");
					}
					else
					{
						StatusLabel = L.T("No buildings");
						StatusDetail = L.T("Ask the project administrator to add buildings via the web interface.");
					}
				}
			});
		}

		/// <summary>
		/// Chooses which registrations go offline with the drawing. Forms take checklists, tasks
		/// take tasks, inspection and test plans take checklists and control-plan registrations,
		/// and other modes take the drawing alone.
		/// </summary>
		public Popups.DrawingOfflineDownloadViewModel GetOfflineViewModel()
		{
			switch (RegistrationMode)
			{
				case RegistrationMode.Form:
					return new Popups.DrawingOfflineDownloadViewModel()
					{
						Checklists = RegistrationManager.Checklists,
						Drawing = Selection.BimDrawing,
					};
				case RegistrationMode.Task:
					return new Popups.DrawingOfflineDownloadViewModel()
					{
						Tasks = RegistrationManager.Tasks,
						Drawing = Selection.BimDrawing,
					};
				case RegistrationMode.InspectionPlan:
				case RegistrationMode.TestPlan:
					return new Popups.DrawingOfflineDownloadViewModel()
					{
						Checklists = RegistrationManager.Checklists,
						ControlPlanRegistrations = RegistrationManager.ControlPlanRegistrations,
						Drawing = Selection.BimDrawing,
					};
				default:
					return new Popups.DrawingOfflineDownloadViewModel()
					{
						Drawing = Selection.BimDrawing,
					};
			}
		}

		/// <summary>
		/// Checks permission and device location first, starts monitoring if it is off, and centres
		/// the view on the user when a location is known. A missing zoom level falls back to its
		/// type's default.
		/// </summary>
		async void LocationHandler()
		{
			var hasPerms = await PermissionUtil.CheckPermission(Permission.Location);

			if (!IsLocationEnabled || !hasPerms)
			{
				PermissionUtil.ShowPermissionDeniedAlert(Permission.Location);
				return;
			}

			if (!LocationHelper.IsListening)
			{
				SetLocationMonitoring(true);
			}

			if (UserLocation.HasValue)
			{
				LocationClicked?.Invoke(this, new MapPosition(UserLocation.Value, Selection.ZoomLevel.GetValueOrDefault()));
			}
		}

		/// <summary>
		/// Does nothing without a selected drawing. It starts listening only when not already
		/// listening, the location has GPS, and start is requested. It stops when listening and
		/// either a stop is requested or GPS is absent.
		/// </summary>
		public void SetLocationMonitoring(bool start)
		{
			if (!DrawingSelected)
			{
				return;
			}

			if (!LocationHelper.IsListening && DrawingHasGPS && start)
			{
				LocationHelper.Instance.PermissionStatusUpdated += Location_PermissionStatusUpdated;
				LocationHelper.Instance.MinorPositionChange += Location_PositionChange;
				LocationHelper.Instance.MajorPositionChange += Location_PositionChange;
				LocationHelper.Instance.StartMonitoring(10);
			}
			else if (LocationHelper.IsListening && (!start || !DrawingHasGPS))
			{
				LocationHelper.Instance.PermissionStatusUpdated -= Location_PermissionStatusUpdated;
				LocationHelper.Instance.MinorPositionChange -= Location_PositionChange;
				LocationHelper.Instance.MajorPositionChange -= Location_PositionChange;
				LocationHelper.Instance.StopMonitoring();
			}
		}

		/// <summary>
		/// When permission or device location is lost, zero coordinates are pushed before
		/// monitoring stops. The permission prompt is then marked as answered, which enables the
		/// location button.
		/// </summary>
		async void Location_PermissionStatusUpdated(object sender, EventArgs e)
		{
			if (!await PermissionUtil.CheckPermission(Permission.Location) || !LocationHelper.Instance.LocationEnabled)
			{
				UpdateLocation(Double2.Zero);
				SetLocationMonitoring(false);
			}
			HasRequestedPermission = true;
			UpdateVisibility();
		}

		/// <summary>
		/// Latitude goes in X and longitude in Y, which UpdateLocation relies on.
		/// </summary>
		void Location_PositionChange(object sender, GeoPosition pos)
		{
			UpdateLocation(new Double2(pos.Latitude, pos.Longitude));
		}

		/// <summary>
		/// Without a position, the last saved position is used. Maps keep lat/long as is. Drawings
		/// with both a mapping and a GIS transform convert lat/long to world coordinates and then
		/// to drawing coordinates. Drawings without GPS return without raising LocationChanged.
		/// </summary>
		void UpdateLocation(Double2? position = null)
		{
			if (Selection == null)
			{
				return;
			}

			double latitude = position?.X ?? LocationHelper.SavedPosition.Latitude;
			double longitude = position?.Y ?? LocationHelper.SavedPosition.Longitude;

			if (Selection.LocationType == LocationType.MAP)
			{
				UserLocation = new Double2(latitude, longitude);
			}
			else
			{
				if (!DrawingHasGPS)
				{
					return;
				}

				if (Selection.Mapping != null && Selection.GisTransform != null)
				{
					Double3 world = Selection.GisTransform.LatLongToWorld(latitude, longitude);
					UserLocation = Selection.Mapping.To2D(world);
				}
				else
				{
					UserLocation = new Double2(latitude, longitude);
				}
			}
			// Every path that reaches this line has set UserLocation, so .Value is present.
			LocationChanged?.Invoke(this, UserLocation.Value);
		}

		/// <summary>
		/// The old cache is unsubscribed before it is replaced, so only the current drawing's cache
		/// raises DrawingMarkups changes.
		/// </summary>
		private void SetupDrawingMarkupsCache()
		{
			if (drawingMarkupsCache != null)
			{
				drawingMarkupsCache.CacheChanged -= DrawingMarkupsCache_CacheChanged;
			}

			drawingMarkupsCache = ProjectCache.Instance.GetDrawingMarkupCache(Selection);
			drawingMarkupsCache.CacheChanged += DrawingMarkupsCache_CacheChanged;
			drawingMarkupsCache.Update(true, true, true);
		}

		void DrawingMarkupsCache_CacheChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(DrawingMarkups));
		}

		/// <summary>
		/// Same pattern as the markup cache, for the current selection's drawing links.
		/// </summary>
		void SetupDrawingLinksCache()
		{
			if (drawingLinksCache != null)
			{
				drawingLinksCache.CacheChanged -= DrawingLinksCache_CacheChanged;
			}

			drawingLinksCache = ProjectCache.Instance.GetDrawingLinksCache(Selection);
			drawingLinksCache.CacheChanged += DrawingLinksCache_CacheChanged;
			drawingLinksCache.Update(true, true, true);
		}

		/// <summary>
		/// Link changes also re-notify the viewport bounds together with the links.
		/// </summary>
		void DrawingLinksCache_CacheChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(DrawingLinks));
			OnPropertyChanged(nameof(ViewportMin));
			OnPropertyChanged(nameof(ViewportMax));
		}

		/// <summary>
		/// On a map, the position is stored as lat/long. On a drawing, it is stored as a map
		/// position and, for a placed level, also as a world position. A GIS transform then derives
		/// lat/long from the world position. A height map failure puts the page into the error and
		/// retry state and returns false.
		/// </summary>
		public bool TrySetMapPosition(Double2? mapPosition)
		{
			Selection.MapPosition = ShowingMap ? null : mapPosition;
			Selection.LatitudeLongitude = null;
			Selection.WorldPosition = null;

			if (ShowingMap)
			{
				Selection.LatitudeLongitude = mapPosition;
			}
			else if (Selection.MapPosition.HasValue && (Selection.Level?.IsPlaced() == true))
			{
				try
				{
					Selection.WorldPosition = Get3DPosition(Selection.MapPosition.Value);
				}
				catch (InfrastructureHeightMap.HeightMapNullException e)
				{
					Selection.WorldPosition = null;
					CalbedexUtil.ReportError(e);
					TileIsReady = false; // show retry button and disable interaction
					UpdateVisibility();
					SetDrawingError(); // show error details for the user
					return false;
				}
			}

			if (DrawingHasGPS && Selection.WorldPosition.HasValue && Selection.GisTransform != null)
			{
				Selection.LatitudeLongitude = Selection.GisTransform.WorldToLatLong(Selection.WorldPosition.Value);
			}
			return true;
		}

		/// <summary>
		/// Lat/long is derived from the clicked world point only when the location has GPS.
		/// Otherwise it is cleared.
		/// </summary>
		public void SetTargetPosition(Double3 clickPosition)
		{
			Selection.TargetPosition = clickPosition;
			Selection.LatitudeLongitude = DrawingHasGPS ? Selection.GisTransform?.WorldToLatLong(clickPosition) : null;
		}

		/// <summary>
		/// Shows the newer version of the drawing when the server has one.
		/// </summary>
		public async void TryLoadLatestDrawing(bool checkTimeSinceLastAttempt = false)
		{
			// A new drawing goes through the Selection setter, so tiles, registrations and caches
			// all reload for it.
			var drawing = await CheckForLatestViewDrawing(checkTimeSinceLastAttempt);
			if (drawing != null)
			{
				Selection = BimSelection.From(drawing);
			}
		}

		/// <summary>
		/// Returns a newer drawing or null. Null covers offline, no selection, a throttled check,
		/// an unchanged drawing and any caught error. Drawings without a file-store file are looked
		/// up by external ID. Drawings with one follow the newest file's drawing ID.
		/// </summary>
		public async Task<BIMProxy.ViewDrawing> CheckForLatestViewDrawing(bool checkTimeSinceLastAttempt = false)
		{
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable() || Selection == null)
			{
				return null;
			}

			// We don't want to make a bunch of calls and use bandwidth. This allows us to check once every 15m.
			if (checkTimeSinceLastAttempt && ViewDrawingLastUpdateAttempt.AddMinutes(15) > DateTime.UtcNow)
			{
				return null;
			}
			// Recorded before the request, so a failed call also counts toward the throttle.
			ViewDrawingLastUpdateAttempt = DateTime.UtcNow;

			try
			{
				if (Selection.FileStoreFile == null)
				{
					var origDrawing = Selection.Drawing;

					var newDrawing = await WS.Bim.DrawingGetFromExternalIDBaseBuildingAsync(Selection.Building.BaseID, origDrawing.ExternalID, false, true);

					// The fetched drawing is cached even when it has not changed.
					ProjectCache.Instance.Bim.AddDrawing(newDrawing);

					// Additionally, we should also update the filestore cache if the drawing has changed
					if (DrawingUtilities.HasDrawingChanged(origDrawing, newDrawing))
					{
						// It may not make one of our new AssetMasterIDs, but it doesn't matter since we don't use assetmasterID going forward
						var origFileStoreFile = ProjectCache.Instance.GetFileStoreFileCache().Get(origDrawing);
						if (origFileStoreFile != null)
						{
							await ProjectCache.Instance.GetFileStoreFileCache().GetRemote(origFileStoreFile.AssetMasterID, APP_FileStoreFolderTypeEnum.Files);
						}
						return newDrawing;
					}
				}
				else
				{
					// If we have a new drawing ID, we should get the newest fileStoreFile
					var newFileStoreFile = await ProjectCache.Instance.GetFileStoreFileCache().GetNewestFile(Selection.FileStoreFile);
					if (newFileStoreFile != null)
					{
						Selection.FileStoreFile = newFileStoreFile;
					}

					// And then the drawing
					if (Selection.FileStoreFile?.DrawingID != Selection.Drawing.ID)
					{
						// A missing file drawing ID requests drawing 0.
						var drawing = await WS.Bim.DrawingGetAsync(Selection.FileStoreFile?.DrawingID ?? 0);
						ProjectCache.Instance.Bim.AddDrawing(drawing);
						return drawing;
					}
				}
			}
			catch (Exception e)
			{
				CalbedexUtil.ReportError(e);
			}
			return null;
		}

		/// <summary>
		/// Finds the source file type from the file-store file name, or else from the building
		/// model, first locally and then from the server when online. It rescales only PDFs whose
		/// drawing scale is set and still equal to the view drawing's scale.
		/// </summary>
		public async Task UpdateDrawingScaleForOldPDFs()
		{
			if (provider == null || Selection?.BimDrawing == null || Selection?.Drawing == null)
			{
				return;
			}
			FileType fileType = FileType.UNKNOWN;
			if (Selection.FileStoreFile != null)
			{
				fileType = FileUtilities.GetFileType(Selection.FileStoreFile.Filename);
			}
			else if (Selection.BuildingData != null)
			{
				var buildingModel = Selection.BuildingData.GetBuildingModel(Selection.Drawing);
				if (buildingModel == null && DependencyServiceFactory.AppUtils.IsInternetAvailable())
				{
					try
					{
						// A failed request leaves the file type UNKNOWN, so the scale is left as
						// it is.
						buildingModel = await WS.Bim.BuildingModelGetFromDrawingAsync(Selection.Drawing.ID);
					}
					catch (Exception)
					{

					}
				}

				if (buildingModel != null)
				{
					fileType = FileUtilities.GetFileType(buildingModel.FileName);
				}
			}
			
			//image check is more than 5.8 meters wide. That will indicate the mm being off by a factor of 25.4.			
			if (fileType == FileType.PDF && provider.Max.Y > 5.8 && Selection.BimDrawing.Scale != default && Selection.BimDrawing.Scale == Selection.Drawing.Scale)
			{
				// Multiplying by 0.0254 converts inch-based units to meters, e.g. a scale of 100
				// becomes 2.54. A scale that differs from the drawing's own is corrected already.
				Selection.BimDrawing.Scale *= 0.0254; //Set it to meters.
				// Bindings re-read the markups after the scale has changed.
				OnPropertyChanged(nameof(DrawingMarkups));
			}
		}
	}
}
