/*
 * Handles taps and map markers on the drawing page. It can swap the current selection for a newer
 * drawing and place a 2D spot on the tile map for the 3D camera position or target. A tap on the
 * 3D cube view opens or closes an element callout. Opening a callout sizes and places it, pushes
 * the tapped position and element into the view model, and starts a background landing-data
 * request. A request counter makes sure only the reply to the latest tap reaches the view model
 * and callout.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Calbedex.Shared.Geometry3D;
using Calbedex.Shared.Geometry2D;
using Common;
using Common.Controls;
using Common.DependencyServices;
using Common.Resources;
using Common.Utilities;
using BIMProxy;
using Field.Caching;
using Field.Controls;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Field.ViewModels;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;
using MR.Gestures;

#pragma warning disable IDE1006 // Naming Styles

namespace Field.Views
{
    public partial class DrawingPage : ExtendedContentPage
    {
        static SemaphoreSlim sem = new SemaphoreSlim(1, 1);
        static SemaphoreSlim queueSem = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Incremented for each callout opened. Reply callbacks compare their captured value with
        /// it and drop stale replies: if tap A gets 1 and tap B gets 2, a late reply for A sees 1
        /// != 2 and is ignored.
        /// </summary>
        int landingDataRequestId;

        /// <summary>
        /// Runs only while the selection is a drawing. If the view model returns a newer drawing,
        /// it waits one second and shows an alert with a single Update button. It then replaces the
        /// selection and forces a BIM cache refresh that skips the cached copy.
        /// </summary>
        async void CheckForUpdates(bool checkTimeSinceLastAttempt = false)
        {
            if (ViewModel.Selection?.BimDrawing?.IsDrawing == true)
            {
                var drawing = await ViewModel.CheckForLatestViewDrawing(checkTimeSinceLastAttempt);
                if (drawing != null)
                {
                    await Task.Delay(1000);
                    await DisplayAlert(L.T("There is a newer version of this drawing"), null, L.T("Update"));
                    ViewModel.Selection = BimSelection.From(drawing);
                    ProjectCache.Instance?.Bim?.Update(loadFromCache: false, force: true);
                }
            }
        }

        async void Set3DPreviewPlace(bool animate, ResourceManager.Type type, Double2? mapPosition, Double2? mapOffset)
        {
            var permission = await PermissionUtil.CheckPermission(Permission.Location);

            // A camera target marker needs the 3D view to be showing. A camera position marker
            // needs location permission and location turned on.
            if ((type == ResourceManager.Type.BlackCameraTarget && !ViewModel.Showing3D) ||
                (type == ResourceManager.Type.BlueCameraPosition && (!permission || !ViewModel.IsLocationEnabled)))
            {
                return;
            }

            // A marker needs either an explicit position or a map position on the selection, so it
            // is skipped when neither exists.
            if (ViewModel.ShowingFullScreen || Field.Caching.ProjectCache.Instance.Bim.HasDrawings == false || (!mapPosition.HasValue && ViewModel.Selection.MapPosition is null))
            {
                return;
            }

            // The cube camera direction is mapped to a 2D heading through the selection's mapping.
            // The heading falls back to 0 when there is no cube view or no mapping.
            var heading = (CubeView != null) ? (float)(ViewModel.Selection.Mapping?.To2DHeading(CubeView.CameraDirection) ?? 0.0) : 0.0f;

            TileView?.ShowSpot(mapPosition ?? ViewModel.Selection.MapPosition.Value, type, heading);

            if (TileView != null && mapOffset.HasValue)
            {
                // The offset shifts the map centre after the spot is shown.
                TileView.Center += mapOffset.Value;
            }
        }

        /// <summary>
        /// A tap closes an open callout. Otherwise it opens one only when a tap point was recorded
        /// and the cube reports a positive selected ID.
        /// </summary>
        void CubeView_Tapped(object sender, int element)
        {
            if (Callout3D != null)
            {
                CloseCallout3D(true);
            }
            else
            {
                if (cubeTapPoint != null)
                {
                    if (CubeView?.SelectedID > 0)
                    {
                        CreateCallout3D();

                        // The size difference between the main grid and the cube view converts
                        // cube-local tap points into grid coordinates. For example, a grid 1000
                        // wide and a cube 800 wide give a side margin of 200, so a tap at X 50
                        // maps to 250.
                        var bottomMargin = MainGrid.Height - CubeView.Height;
                        var sideMargin = MainGrid.Width - CubeView.Width;

                        Callout3D.ComputeSize((int)MainGrid.Width, (int)MainGrid.Height, (int)(cubeTapPoint.Value.X + sideMargin), (int)(cubeTapPoint.Value.Y + bottomMargin), true);
                        SetCalloutSpot(ref CalloutSpot3D, visible: true, cubeTapPoint, sideMargin, bottomMargin);

                        ViewModel.SetTargetPosition(CubeView.ClickPosition);
                        ViewModel.SetElement(element);
                        ViewModel.Selection.UpdateGridCellName(CubeView.ClickPosition);

                        SetSelectedRoomAndZones();

                        // Read after SetElement, which runs first, so the title reflects the newly
                        // tapped element.
                        Callout3D.TitleText = ViewModel.Selection?.ElementName?.Trim();
                        Callout3D.TitleIcon = "Info.png";

                        // Cleared so the previous element's landing data is not shown. A fetch
                        // then starts only with internet access, an elements folder name and
                        // element properties.
                        ViewModel.CurrentLandingData = null;
                        var landingRequest = ++landingDataRequestId;
                        if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
                        {
                            if (!string.IsNullOrWhiteSpace(ViewModel.FreeModelData?.ElementsDirName))
                            {
                                if (ViewModel.Selection?.ElementProperties != null)
                                {
                                    // The error callback does nothing, so on failure the landing
                                    // data stays null.
                                    WS.Field.BeginGetBuildingElementLandingDataQR(ViewModel.Selection.BuildingBaseID, ViewModel.Selection.ElementUniqueID,
                    (ex, x) => { },
                                        (landingData) =>
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // Replies from an earlier tap are dropped here.
                                            if (landingRequest != landingDataRequestId)
                                            {
                                                return;
                                            }
                                            ViewModel.CurrentLandingData = landingData?.Value;
                                            if (Callout3D != null)
                                            {
                                                // The folder icon shows when the landing data has
                                                // any files or building part links.
                                                Callout3D.FolderImageIsVisible = (ViewModel.CurrentLandingData?.Files?.Any() == true || ViewModel.CurrentLandingData?.BuildingPartLinks?.Any() == true);
                                            }
                                        });
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
