/*
 * Shows an augmented-reality view of a BIM model and a bottom drawer with details for the picked
 * element. The drawer's buttons capture a screenshot and camera pose to create a registration, or
 * open the element's landing page or info popup. Element name and properties come from the Lucene
 * index directory in the loaded model data. Landing data is fetched in the background, and a
 * request counter discards stale replies. The page's Mode decides the primary button's outcome: in
 * SelectLocation it raises LocationSelected and closes the page, and otherwise it opens a
 * registration page.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.Views.Popups;
using System.Linq;
using BimServer.Shared.Lucene;
using BIMProxy;
using Field.ViewModels;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Common.Caching;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Models;
using Common.Views;
using static Common.BimEngine.Loader;
using Common.DependencyServices;
using Common.Ar.Model;
using Calbedex.Shared.Geometry3D;
using Calbedex.Shared.Geometry2D;
using Double2 = Calbedex.Shared.Geometry2D.Double2;
using Double3 = Calbedex.Shared.Geometry3D.Double3;

namespace Field.Views
{
    public class ARPage : ARPageBase
    {
        /// <summary>
        /// Raised only in SelectLocation mode, carrying a clone of the selection that was filled in
        /// by CreateRegistration.
        /// </summary>
        public event EventHandler<BimSelection> LocationSelected;

        private APP_LandingData currentLandingData;
        /// <summary>
        /// Increments on each landing-data request; a reply is applied only if its captured value
        /// still equals this field.
        /// </summary>
        int landingDataRequestId;

        private Mode Mode { get; }

        public ARPage(Mode mode, Common.ViewModels.ARViewModelBase viewModel) : base(viewModel)
        {
            Mode = mode;
            // SetupCallout3DforSelectionMode dereferences Callout3D, so the drawer must already
            // exist by the time this constructor body runs.
            SetupCallout3DforSelectionMode(mode);
        }

        /// <summary>
        /// Builds a fresh ARViewModelBase from the selection, model data and view filter, then
        /// defers to the main constructor.
        /// </summary>
        public ARPage(Mode mode, BimSelection selection, LoadedModelData freeModelData, int viewFilterID) : this(mode, new Common.ViewModels.ARViewModelBase(selection, freeModelData, viewFilterID))
        {
        }

        protected override void CreateCallout3D()
        {
            //
            // Create callout3D
            //
            Callout3D = new Common.Controls.Drawer
            {
                PrimaryButtonCommand = new ClickCommand(CreateRegistration),
                PeelButtonCommand = new ClickCommand(Peel),
                TitleButtonCommand = new ClickCommand(Callout3D_TitleClicked),
                InfoButtonCommand = new ClickCommand(Callout3D_InfoClicked),
                PrimaryButtonEnabled = RegistrationUtilities.CanCreateRegistrations,
                PrimaryButtonTitle = L.T("New"),
                AssetButtonImage = "More.png",
                AssetButtonVisible = false
            };
            Callout3D.Hidden += Callout3D_Hidden;

            //
            // Add to grid
            //
            MainGrid.AddChild(Callout3D, 1, 0);

            //
            // Put in front
            //
            MainGrid.RaiseChild(Callout3D);

            // Places the drawer far below the visible area, so it starts out of view after being
            // added to the grid.
            Callout3D.TranslationY = 100000;
            // Pads the drawer's bottom by the device's bottom safe-area inset so its content
            // clears that region.
            Callout3D.BottomPadding = DependencyServiceFactory.AppUtils.GetSafeAreaInset(false).Bottom;

            //
            // On tablets, make drawer less wide
            //
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                var deviceSize = DependencyService.Get<IAppUtils>().GetDeviceDimensions();
                Callout3D.HorizontalOptions = LayoutOptions.Center;
                // Uses 80% of the shorter screen side, so the width is the same in either
                // orientation; for example, 1536 x 2048 gives 0.8 * 1536 = 1228.8.
                Callout3D.WidthRequest = 0.8 * Math.Min(deviceSize.Width, deviceSize.Height);
            }
        }

        private void Callout3D_Hidden(object sender, System.EventArgs e)
        {
            // Closing the drawer also clears the picked element.
            DeselectElement();
        }

        private async void Callout3D_TitleClicked()
        {
            // The last argument is true unless the page only selects or views a location.
            var page = new Element3DLandingPage(ViewModel.Selection.BuildingBaseID, ViewModel.Selection.ElementUniqueID, ViewModel.Selection.ElementName, Mode != Mode.SelectLocation && Mode != Mode.ViewLocation);
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }

        private async void Callout3D_InfoClicked()
        {
            var page = new ElementInfoPage(Field.Views.Popups.ElementInfoType.Element3D, ViewModel.Selection as BimSelection, ViewModel.FreeModelData?.ElementsDirName);
            await Navigation.PushPopupAsyncFixed(page);
        }

        public override void CreateRegistration()
        {
            Analytics.TrackEvent("Registration", "New", "ARPage");
            // The screenshot is captured first, and the selection is filled in on the main thread
            // once it arrives.
            TakeScreenshot(screenshot =>
            {
                ViewModel.Selection.CubeViewScreenshotBytes = screenshot;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ViewModel.Selection.LocationType = LocationType.Placed;
                    // Adds the model's render offset back to the AR camera position; for example,
                    // eye (1,2,3) with offset (100,200,0) gives (101,202,3).
                    ViewModel.Selection.WorldPosition = arCam.EyePos + ViewModel.FreeModelData.RenderOffset;
                    ViewModel.Selection.CameraDirection = arCam.GetViewDirection();
                    ViewModel.Selection.MapPosition = ViewModel.Selection.Mapping.To2D(ViewModel.Selection.WorldPosition.Value);
                    // The target is the last picked point, shifted by the same render offset as
                    // the camera position.
                    ViewModel.Selection.TargetPosition = pickInfo.Position.ToDouble3() + ViewModel.FreeModelData.RenderOffset;
                    ViewModel.Selection.TwinBIM = true;
                    (ViewModel.Selection as BimSelection)?.UpdateGridCellName(ViewModel.Selection.TargetPosition);
                    // This clone, taken before the drawer closes, is what gets passed to
                    // LocationSelected or to the registration page.
                    var result = ((BimSelection)ViewModel.Selection).Clone();
                    CloseCallout3D(true);
                    if (Mode == Mode.SelectLocation)
                    {
                        // The selection flow stops AR and pops the modal, whereas the registration
                        // flow only pauses AR, and does so only when a page is returned.
                        AR?.Stop();
                        LocationSelected?.Invoke(this, result);
                        Navigation.PopModalAsyncFixed();
                    }
                    else
                    {
                        var registrationPage = await RegistrationUtilities.GetNewRegistrationPage(ProjectCache.Instance.Settings.RegistrationMode, result);
                        if (registrationPage != null)
                        {
                            AR?.OnPause();
                            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(registrationPage));
                        }
                    }
                });
            });
        }

        protected override void ReportErrorOnBuilding()
        {
			var exception = new Exception("No rooms found in model");
			CalbedexUtil.ReportError(exception, "ProjectID: " + ProjectCache.Instance?.ProjectID + " SiteID: " + ProjectCache.Instance?.Bim?.Site?.ID + " BuildingBaseID: " + ViewModel?.Selection?.BuildingBaseID + ")");
        }

        protected override string GetElementName(int elementID)
        {
            // Name and unique ID are cleared first, so a failed lookup leaves them null rather
            // than holding values from the previously picked element.
            ViewModel.Selection.ElementID = elementID;
            ViewModel.Selection.ElementName = null;
            ViewModel.Selection.ElementUniqueID = null;
            if (ViewModel.FreeModelData?.ElementsDirName != null)
            {
                (string name, string globalID) = LuceneElementBase.GetBimElementName(ViewModel.FreeModelData.ElementsDirName, elementID, CalbedexUtil.ReportError);
                if (name != null && globalID != null)
                {
                    ViewModel.Selection.ElementName = name;
                    ViewModel.Selection.ElementUniqueID = globalID;
                }
                // Returns the name even if the global ID is missing, in which case the selection
                // fields stay null; without an index directory the result is an empty string.
                return name;
            }
            else
            {
                return string.Empty;
            }
        }

        protected override void UpdateElementProperties()
        {
            if (ViewModel.Selection is BimSelection selection)
            {
                // Properties are reset so an element with no index entry shows none instead of the
                // previous element's properties.
                selection.ElementProperties = null;
                if (!string.IsNullOrWhiteSpace(ViewModel.FreeModelData?.ElementsDirName))
                {
                    var elements = LuceneElementBase.GetBimElementProperties(ViewModel.FreeModelData?.ElementsDirName, selection.ElementID, CalbedexUtil.ReportError);
                    // Only the first matching index entry is used.
                    var element = elements?.FirstOrDefault();
                    if (element != null)
                    {
                        selection.ElementProperties = BimUtilities.GetBimElementPropertiesFromViewElementUI(element);
                        if (Callout3D != null)
                        {
                            // The folder icon and cached landing data are reset before any
                            // request, so an old element's files never show for the new one.
                            Callout3D.FolderImageIsVisible = false;
                            currentLandingData = null;
                            // The counter advances even when the drawer is hidden or there is no
                            // internet, which invalidates any reply still pending.
                            var landingRequest = ++landingDataRequestId;
                            if (Callout3D.IsVisible)
                            {
                                if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
                                {
                                    // The error callback does nothing, so on failure the folder
                                    // icon just stays hidden.
                                    Field.Services.WS.Field.BeginGetBuildingElementLandingDataQR(ViewModel.Selection.BuildingBaseID, ViewModel.Selection.ElementUniqueID, ((ex, x) =>
                                    {
                                    }), (landingData) =>
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // Drops replies for an earlier pick; for example, if
                                            // element A captured 5 and B then raised the counter
                                            // to 6, A's reply sees 5 != 6 and is ignored.
                                            if (landingRequest != landingDataRequestId)
                                            {
                                                return;
                                            }
                                            currentLandingData = landingData?.Value;
                                            // The folder icon appears when the landing data has at
                                            // least one file or building-part link.
                                            Callout3D.FolderImageIsVisible = currentLandingData?.Files?.Any() == true || currentLandingData?.BuildingPartLinks?.Any() == true;
                                        });
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override async Task<List<ViewLevel>> GetBimLevels()
        {
            try
            {
                // Runs synchronously despite being async; any failure in the cache lookup yields
                // null levels.
                return ProjectCache.Instance.Bim.GetBuildingData(ViewModel.Selection.BuildingBaseID).Levels;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override async Task<List<ResponseRoom>> GetBimRooms()
        {
            try
            {
                var result = new List<ResponseRoom>();
                var roomData = ProjectCache.Instance.Bim.GetBuildingData(ViewModel.Selection.BuildingBaseID).Rooms;
                // Each room group from the cached building data is copied into a ResponseRoom; any
                // exception makes the whole result null.
                foreach (var roomsInSite in roomData)
                {
                    result.Add(new ResponseRoom()
                    {
                        Room2Site = roomsInSite.Room2Site,
                        Rooms = roomsInSite.Rooms
                    });
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SetupCallout3DforSelectionMode(Mode mode)
        {
            // An unrecognised mode throws, and since this runs from the constructor, the page is
            // never created.
            switch (mode)
            {
                case Mode.SelectLocation:
                    Callout3D.AssetButtonImage = "Checkmark.png";
                    Callout3D.PrimaryButtonTitle = L.T("Choose");
                    break;
                case Mode.ViewLocation:
                case Mode.ScreenCapture:
                    // These viewing modes disable the primary button, so no registration or
                    // location can be produced from them.
                    Callout3D.PrimaryButtonEnabled = false;
                    break;
                case Mode.ViewRegistrations:
                case Mode.FreeBim:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown type: mode");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.CloseCommand?.Execute(null);
            // The back press goes through the view model's close command, and returning true marks
            // it handled so the default back navigation does not also run.
            return true;
        }
    }
}
