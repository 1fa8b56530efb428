/*
 * Runs the drawing page's 3D viewer and its 2D bottom sheet. CubeView events for pick, rotate and
 * move write into ViewModel.Selection, keep the circle spot on the 2D tile view in step, and open
 * or close a floating 3D callout. Open3D syncs the map position and passes OpenFree3D to
 * UpdateLayout. OpenFree3D starts the FreeViewerHandler, whose events trigger scene loading or
 * close the 3D view. When the view model reports the free viewer ready, the code builds the shared
 * ElementFilter, which holds marked and hidden element colors, and sets the scene. The bottom
 * sheet and the filter popup are both subscribed when created and unsubscribed when they close.
 */
using BIMProxy;
using Common;
using Common.BimEngine;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Resources;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching;
using Field.Controls;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.ViewModels.Popups;
using Field.Views.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ResourceManager = Common.Resources.ResourceManager;

namespace Field.Views
{
    public partial class DrawingPage : ExtendedContentPage
    {
        /// <summary>
        /// Marks the picked element in the filter so it draws highlighted. In free mode it forces a
        /// refresh so the mark shows at once. It then builds the callout on the main thread.
        /// </summary>
        private void CubeView_ElementSelected(object sender, int element)
        {
            ElementFilter?.SetMarked(element);
            if (CubeView?.FreeMode ?? false)
                CubeView?.RequestRefresh(true);
            Device.BeginInvokeOnMainThread(() =>
            {
                // In SelectLocation mode the primary button reads Choose with a checkmark; in
                // every other mode it reads New with a plus.
                Callout3D = new DrawingCallout
                {
                    UsePhantomLabel = true,

                    PrimaryButtonIcon = ViewModel.Mode == Mode.SelectLocation ? "Checkmark.png" : "Plus.png",
                    PrimaryButtonText = ViewModel.Mode == Mode.SelectLocation ? L.T("Choose") : L.T("New"),
                    PrimaryButtonCommand = new ClickCommand(Callout3D_PrimaryClicked),

                    TitleCommand = new ClickCommand(Callout3D_TitleClicked),
                    TitleIconCommand = new ClickCommand(Callout3D_InfoClicked),
                    IsVisible = false,
                };
                // The peel button is always added. Measure and cut are mutually exclusive: measure
                // is left out while cutting, and cut is left out while measuring.
                Callout3D.Add(new DrawingCalloutButton
                {
                    Click = Callout3D_PeelClicked,
                    Image = "RemoveCube.png",
                });
                if (!ViewModel.IsCutting)
                    Callout3D.Add(new DrawingCalloutButton
                    {
                        Click = Callout3D_MeasureClicked,
                        Image = "CrossLaser.png",
                    });
                if (!ViewModel.IsMeasuring)
                    Callout3D.Add(new DrawingCalloutButton
                    {
                        Click = Callout3D_CutClicked,
                        Image = "Scissors.png",
                    });
                // Pushes the callout frame down 20 units so it clears a visible navigation bar. In
                // full screen there is no such bar to clear.
                if (NavigationPage.GetHasNavigationBar(this) && !ViewModel.ShowingFullScreen)
                    Callout3D.FrameMargin.Top += 20;

                // The primary button is hidden in full screen. Otherwise it shows only if the user
                // may create registrations or is choosing a location.
                Callout3D.ShowPrimaryButton = (ViewModel.CanCreateRegistrations || ViewModel.Mode == Mode.SelectLocation) && !ViewModel.ShowingFullScreen;

                // Placed in cell (0,0) of PageGrid. The callout starts with IsVisible false.
                PageGrid.Children.Add(Callout3D, 0, 0);
            });
        }

        /// <summary>
        /// e is the rotation delta. A delta of (0,0) leaves the callout open, while any real turn
        /// closes it. The new camera direction is saved in the selection so UpdateCubeView and
        /// OpenFree3D can restore it later.
        /// </summary>
        private void CubeView_Rotated(object sender, Double2 e)
        {
            if (ViewModel.Selection == null)
                return;
            if (e.X != 0 || e.Y != 0)
                CloseCallout3D(true);
            ViewModel.Selection.CameraDirection = CubeView.CameraDirection;
            TileViewShowSpot(ResourceManager.Type.Circle);
        }

        /// <summary>
        /// e is a 3D offset, projected to 2D through the selection's mapping; with no mapping,
        /// mapOff is null. The spot offset is the change in map position. For example, a position
        /// of (10,5) that becomes (12,5) gives (2,0). If either position is missing, the earlier
        /// position itself is passed instead.
        /// </summary>
        private void CubeView_Moved(object sender, Double3 e)
        {
            CloseCallout3D(true);
            Double2? mapPos = ViewModel.Selection.MapPosition;
            Double2? mapOff = ViewModel.Selection.Mapping?.To2D(e);
            ViewModel.TrySetMapPosition(mapOff);
            var mapDelta = mapPos.HasValue && ViewModel.Selection.MapPosition.HasValue ? ViewModel.Selection.MapPosition.Value - mapPos.Value : mapPos;
            TileViewShowSpot(ResourceManager.Type.Circle, mapDelta);
        }
        
        /// <summary>
        /// Fired when the cube is ready, and uses the default of moving the camera.
        /// </summary>
        private void ViewModel_CubeReady(object sender, EventArgs e)
        {
            UpdateCubeView();
        }

        /// <summary>
        /// Reapplies peeling and marking to the cube and, when setPosition is true, moves the
        /// camera to the selection. It does nothing unless 3D is showing, the cube exists and there
        /// is a selection.
        /// </summary>
        private void UpdateCubeView(bool setPosition = true)
        {
            if (!ViewModel.Showing3D)
                return;
            if (CubeView == null)
                return;
            if (ViewModel.Selection == null)
                return;

            var filter = ElementFilter;
            if (filter != null)
            {
                // AddHidden only adds, so colors hidden earlier stay hidden, and re-adding the
                // same colors on every call is expected.
                foreach (var color in ViewModel.GetPeeledColors())
                {
                    filter.AddHidden(color);
                }
            }

            var guidColor = ViewModel.GetElementColor();
            // Only positive colors are marked. Zero is the value CloseCallout3D uses to clear the
            // mark.
            if (guidColor > 0)
                ElementFilter?.SetMarked(guidColor);
            if (setPosition)
            {
                Double3 cubePos;
                // Picks the camera target. A selection without a drawing uses the model center. A
                // drawing with no map position is reported as an error and also falls back to the
                // center. Otherwise the 2D map position is converted into 3D.
                if (ViewModel.Selection.BimDrawing == null)
                {
                    cubePos = CubeView.GetModelCenterPoint();
                }
                else if (ViewModel.Selection.MapPosition == null)
                {
                    CalbedexUtil.ReportError(new NullReferenceException("ViewModel.Selection.MapPosition is null"));
                    cubePos = CubeView.GetModelCenterPoint();
                }
                else
                {
                    cubePos = ViewModel.Get3DPosition(ViewModel.Selection.MapPosition.Value);
                }

                // The world position is stored before the camera moves, so the selection and the
                // view agree.
                ViewModel.Selection.WorldPosition = cubePos;

                CubeView.SetPosition(cubePos);
                if (ViewModel.Selection.CameraDirection != null)
                {
                    CubeView.CameraDirection = ViewModel.Selection.CameraDirection.Value;
                    TileViewShowSpot(ResourceManager.Type.Circle);
                }
            }
        }

        /// <summary>
        /// Keeps the selection and the tile view centered on the same point. A selection with no
        /// position adopts the tile view's center (null if there is no tile view); otherwise the
        /// tile view recenters on the selection.
        /// </summary>
        private void Open3D()
        {
            if (ViewModel.Selection.MapPosition == null)
                ViewModel.Selection.MapPosition = TileView?.Center;
            else
                TileView.Center = ViewModel.Selection.MapPosition.Value;

            ViewModel.Showing3D = true;
            UpdateRegistrations();
            // Closing the 2D sheet is not awaited, so the 3D layout starts while the sheet
            // animates away.
            _ = CloseBottomSheet2D();
            UpdateLayout(ViewModel.Showing3D, OpenFree3D);
        }

        /// <summary>
        /// Returns early when the cube cannot enter free mode or SetupFreeViewerHandler has not run
        /// yet. The handler gets the current selection before it starts.
        /// </summary>
        private void OpenFree3D()
        {
            if (!CubeView.CanFreeMode || FreeViewerHandler == null)
                return;
            FreeViewerHandler.Selection = ViewModel.Selection;
            FreeViewerHandler.Start();

            if (ViewModel.Selection?.CameraDirection != null && CubeView != null)
                CubeView.CameraDirection = ViewModel.Selection.CameraDirection.Value;
            TileViewShowSpot(ResourceManager.Type.Circle);
        }

        /// <summary>
        /// The callout is closed first because its top margin and primary button depend on full
        /// screen. It is rebuilt on the next pick.
        /// </summary>
        private void ViewModel_ToggledFullScreen(object sender, EventArgs eventArgs)
        {
            CloseCallout3D(true);
            UpdateCubeView();
            UpdateLayout(ViewModel.Showing3D);
        }

        /// <summary>
        /// Ignored if the 3D view was closed while loading. The element filter is created before
        /// SetScene, and UpdateCubeView runs last so the camera is placed in the new scene.
        /// </summary>
        private void ViewModel_FreeViewerReady(object sender, EventArgs e)
        {
            if (!ViewModel.Showing3D)
                return;
            IsFreeViewerReady = true;

            CreateElementFilter(ViewModel.ViewFilterID);

            CubeView.SetScene(ViewModel.Selection.Building.ID, ViewModel.FreeModelData);
            CubeView.FreeMode = true;
            UpdateCubeView();
        }

        /// <summary>
        /// Only filters with an ID above zero are offered; the list is null when there is no model
        /// data or no filters. Both popup events are handled through CloseFilter3D, which
        /// unsubscribes them again.
        /// </summary>
        private void Filter3DButton_OnButtonClicked(object sender, EventArgs e)
        {
            var viewModel = new Filter3DViewModel
            {
                Selection = ViewModel.Selection,
                Filters = ViewModel.FreeModelData?.Filters?.Where(x => x.ID > 0).ToList(),
                CurrentFilterID = ElementFilter?.FilterID,
            };
            var page = new Filter3DPage(viewModel);
            page.FilterSelected += Filter3D_FilterSelected;
            page.Closed += Filter3D_Closed;
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushPopupAsyncFixed(page);
            });
        }

        /// <summary>
        /// The popup has already closed itself, so it is only unsubscribed and not popped.
        /// </summary>
        private void Filter3D_Closed(object sender, EventArgs e)
        {
            CloseFilter3D(sender as Filter3DPage, false);
        }

        /// <summary>
        /// A new filter invalidates the peeling, so peeled colors and IDs are cleared. A null
        /// filter maps to ID 0. Outside 3D, the handler is restarted with the selection instead of
        /// rebuilding the filter.
        /// </summary>
        private void Filter3D_FilterSelected(object sender, ViewElementFilter filter)
        {
            CloseCallout3D();
            CloseFilter3D(sender as Filter3DPage);
            ViewModel.Selection.PeeledColors?.Clear();
            ViewModel.Selection.PeeledUniqueIDs?.Clear();
            ViewModel.ViewFilterID = filter?.ID ?? 0;
            if (ViewModel.Showing3D)
            {
                CreateElementFilter(ViewModel.ViewFilterID);
            }
            else
            {
                FreeViewerHandler.Selection = ViewModel.Selection;
                FreeViewerHandler.Start();
            }
        }

        private void ViewModel_LoadFreeViewerFailed(object sender, EventArgs e)
        {
           // Close3D runs only after the user dismisses the alert.
           Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(
                    L.T("Download failed"),
                    L.T("An error occurred while downloading drawing models. Please try again."),
                    L.T("OK"));
                Close3D();
            });
        }

        /// <summary>
        /// Removes both handlers so the popup stops calling into this page. The pop flag is false
        /// when the popup closed on its own.
        /// </summary>
        private void CloseFilter3D(Filter3DPage page, bool pop = true)
        {
            page.Closed -= Filter3D_Closed;
            page.FilterSelected -= Filter3D_FilterSelected;
            if (pop)
                Navigation.PopPopupAsyncFixed();
        }

        /// <summary>
        /// Hides the circle spot and sets Showing3D false before relayout. It stops any active
        /// measuring and clears the callout and the selected element.
        /// </summary>
        private void Close3D()
        {
            TileView?.HideSpot(ResourceManager.Type.Circle);
            ViewModel.Showing3D = false;
            UpdateLayout(ViewModel.Showing3D);
            if (ViewModel.IsMeasuring)
                StopMeasuring();
            CloseCallout3D(true);
            ViewModel.UpdateVisibility();
        }

        /// <summary>
        /// Creates the handler and wires its events. HasRequested3DModelUpdate is set when a new
        /// model is about to download and cleared when the download closes, succeeds or is
        /// declined. Loader_BuildingUpdated reads this flag.
        /// </summary>
        private void SetupFreeViewerHandler()
        {
            FreeViewerHandler = new FreeViewerHandler
            {
                Page = this,
            };
            FreeViewerHandler.ModelReady += (object sender, EventArgs args) =>
            {
                // Loads the viewer with false once a model is ready, then redraws the circle spot.
                ViewModel.LoadFreeViewer(false);
                TileViewShowSpot(ResourceManager.Type.Circle);
            };
            FreeViewerHandler.DownloadClosed += (object sender, EventArgs args) =>
            {
                Close3D();
                HasRequested3DModelUpdate = false;
            };
            FreeViewerHandler.DownloadSucceeded += (object sender, EventArgs args) =>
            {
                // After a successful download, the viewer is reloaded with true only if 3D is
                // still showing.
                if (ViewModel.Showing3D)
                    ViewModel.LoadFreeViewer(true);
                HasRequested3DModelUpdate = false;
            };
            FreeViewerHandler.DownloadDeclined += (object sender, EventArgs args) =>
            {
                Close3D();
                HasRequested3DModelUpdate = false;
            };
            FreeViewerHandler.WillUpdateModel += (object sender, EventArgs args) =>
            {
                // Create empty scene while downloading new one
                if (ViewModel.FreeModelData != null)
                {
                    // Replaces the old model with an empty scene (ID -1, no nodes) during the
                    // download. This happens only when a model was already loaded.
                    var emptyModelData = new Common.BimEngine.Loader.LoadedModelData()
                    {
                        Nodes = new List<BimServer.Rendering.SlimNode>()
                    };
                    CubeView.SetScene(-1, emptyModelData);
                }
                HasRequested3DModelUpdate = true;
            };
        }
        
        /// <summary>
        /// Needs both the cube and the model data, or it does nothing. The filter is created once
        /// and sized by the model's MaxID, then reused for every filter change. SetFromFile loads
        /// filter filterid for the selection's building base and refreshes the cube through the
        /// callback.
        /// </summary>
        private void CreateElementFilter(int filterid)
        {
            if (CubeView == null || ViewModel.FreeModelData == null)
                return;
            if (ElementFilter == null)
            {
                ElementFilter = new ElementFilter(CubeView.engine);
                ElementFilter.Reset(ViewModel.FreeModelData.MaxID);
            }
            ElementFilter.SetFromFile(ViewModel.Selection.BuildingBaseID, filterid, () => CubeView.RequestRefresh(true), true);
        }
        
        /// <summary>
        /// Returns true when there is nothing to show, in which case no sheet is created, and false
        /// when a sheet was built. The four tuple items are registrations, zones and rooms, drawing
        /// links and planned items.
        /// </summary>
        private bool CreateBottomSheet2D(Double2 tapPosition)
        {
            var items = ViewModel.GetCalloutListItems(tapPosition, TileView);
            var config = new BottomSheetDrawingConfiguration
            {
                Selection = ViewModel.Selection,
                Mode = ViewModel.Mode,
                ContainerHeight = MainGrid.Height,
                AllowFullscreen = true,
                CloseOnBackgroundClicked = false,
                RegistrationItems = items.Item1,
                ZoneAndRoomItems = items.Item2,
                DrawingLinkItems = items.Item3,
                PlannedItems = items.Item4,
                Show3DButton = ViewModel.Show3DButton,
                Open3DCommand = ViewModel.Open3DCommand,
                RegistrationMode = ViewModel.RegistrationMode,
                CanCreateRegistrations = ViewModel.CanCreateRegistrations,
                SelectLocationCommand = new ClickCommand(LocationSelectedHandler)
            };
           
            if (config.BottomSheetIsEmpty)
                return true; // No point showing an empty bottom sheet
            
            // These four subscriptions are removed again in DisposeBottomSheet2D.
            BottomSheet2D = new BottomSheetDrawing(config);
            BottomSheet2D.ItemSelected += BottomSheet2D_ItemSelected;
            BottomSheet2D.CreateRegistration += BottomSheet2D_CreateRegistration;
            BottomSheet2D.Disappearing += BottomSheet2D_OnDisappearing;
            BottomSheet2D.Disappeared += BottomSheet2D_OnDisappeared;
            return false;
        }

        /// <summary>
        /// Screenshots are taken first. The location type then depends on whether the map is
        /// showing. The linked-checklist check may swap or cancel the page, and the sheet closes
        /// whether or not a page was pushed.
        /// </summary>
        private void BottomSheet2D_CreateRegistration(
            object sender,
            (RegistrationMode mode, RegistrationType type, int templateID) args)
        {
            TakeScreenshots(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ViewModel.Selection.LocationType = ViewModel.ShowingMap ? LocationType.TwinSpaces : LocationType.Drawing;
                    Page page = await RegistrationUtilities.GetNewRegistrationPage(
                        args.mode, args.type, args.templateID, ViewModel.GetBimSelectionForRegistration());

                    page = await CheckForLinkedChecklistPage(page);
                    if (page != null)
                    {
                        ((IComposePage)page).RegistrationSentCallback = RegistrationSent;
                        await Navigation.PushModalAsyncFixed(
                            new ExtendedNavigationPage(page),
                            animated: true, animationAware: false);
                    }
                    await CloseBottomSheet2D();
                });
            });
        }

        /// <summary>
        /// The receiver gets a clone rather than the page's own selection object. LocationType and
        /// TwinBIM are set before the clone is made, so the clone carries them.
        /// </summary>
        private void LocationSelectedHandler()
        {
            TakeScreenshots(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.Selection.LocationType =
                        ViewModel.ShowingMap ? LocationType.TwinSpaces : LocationType.Drawing;
                    ViewModel.Selection.TwinBIM = false;
                    LocationSelected?.Invoke(this, ViewModel.Selection?.Clone());
                });
            });
        }
        
        /// <summary>
        /// The sheet is closed before navigating. A drawing link whose drawing is not in the
        /// project cache does nothing further. For other items, the sheet is closed again when
        /// navigation was not handled.
        /// </summary>
        private async void BottomSheet2D_ItemSelected(object sender, DrawingCalloutItem item)
        {
            await CloseBottomSheet2D();
            if (item is DrawingLinkDrawingCalloutItem drawingLinkItem)
            {
                var drawing = ProjectCache.Instance.Bim.GetDrawing(drawingLinkItem.DrawingLink.DrawingExternalID);
                if (drawing != null)
                {
                    var selection = BimSelection.From(drawing);
                    selection.Update(drawingLinkItem.DrawingLink);
                    ViewModel.PushSelection(selection);
                }
            }
            else
            {
                var isHandled = DrawingUtilities.NavigateFromCalloutItem(this, item, ViewModel.Mode);
                if (!isHandled)
                    await CloseBottomSheet2D();

                // For task items, records whether navigation went to another page, so the page
                // knows a return is coming.
                if (item is TaskDrawingCalloutItem)
                    IsComingBackFromReportPage = isHandled;
            }
        }

        /// <summary>
        /// Deselection happens as the sheet starts hiding; disposal waits for Disappeared.
        /// </summary>
        private void BottomSheet2D_OnDisappearing(object sender, EventArgs args)
        {
            DeselectAndHideSpot();
        }

        private void BottomSheet2D_OnDisappeared(object sender, EventArgs args)
        {
            DisposeBottomSheet2D();
        }

        private void DeselectAndHideSpot()
        {
            ViewModel.DeselectRoom();
            ViewModel.DeselectZones();
            TileView?.RequestRefresh();
            TileView?.HideSpot(ResourceManager.Type.FocusButton);
        }

        /// <summary>
        /// Unsubscribes all four sheet events before dropping the reference. With no sheet, it only
        /// sets the field to null.
        /// </summary>
        private void DisposeBottomSheet2D()
        {
            if (BottomSheet2D != null)
            {
                BottomSheet2D.ItemSelected -= BottomSheet2D_ItemSelected;
                BottomSheet2D.CreateRegistration -= BottomSheet2D_CreateRegistration;
                BottomSheet2D.Disappearing -= BottomSheet2D_OnDisappearing;
                BottomSheet2D.Disappeared -= BottomSheet2D_OnDisappeared;
            }
            BottomSheet2D = null;
        }

        /// <summary>
        /// Only pops the layout and does not unsubscribe anything itself; that cleanup lies with
        /// the Disappearing and Disappeared handlers.
        /// </summary>
        private async Task CloseBottomSheet2D()
        {
            await DrawingBottomSheetLayout.Pop();
        }


        /// <summary>
        /// Builds the callout the same way CubeView_ElementSelected does, and also resets
        /// addedFileStoreCalloutButton to false.
        /// </summary>
        private void CreateCallout3D()
        {
            addedFileStoreCalloutButton = false;
            Callout3D = new DrawingCallout
            {
                UsePhantomLabel = true,
                
	            PrimaryButtonIcon = ViewModel.Mode == Mode.SelectLocation ? "Checkmark.png" : "Plus.png",
	            PrimaryButtonText = ViewModel.Mode == Mode.SelectLocation ? L.T("Choose") : L.T("New"),
                PrimaryButtonCommand = new ClickCommand(Callout3D_PrimaryClicked),

                TitleCommand = new ClickCommand(Callout3D_TitleClicked),
                TitleIconCommand = new ClickCommand(Callout3D_InfoClicked),
                IsVisible = false,
            };
            Callout3D.Add(new DrawingCalloutButton
            {
                Click = Callout3D_PeelClicked,
                Image = "RemoveCube.png",
            });
            if (!ViewModel.IsCutting)
                Callout3D.Add(new DrawingCalloutButton {
                    Click = Callout3D_MeasureClicked ,
                    Image = "CrossLaser.png",
                });
            if (!ViewModel.IsMeasuring)
                Callout3D.Add(new DrawingCalloutButton
                {
                    Click = Callout3D_CutClicked,
                    Image = "Scissors.png",
                });
            if (NavigationPage.GetHasNavigationBar(this) && !ViewModel.ShowingFullScreen)
                Callout3D.FrameMargin.Top += 20;
            
            Callout3D.ShowPrimaryButton = (ViewModel.CanCreateRegistrations || ViewModel.Mode == Mode.SelectLocation) && !ViewModel.ShowingFullScreen;

            PageGrid.Children.Add(Callout3D, 0, 0);
        }

        /// <summary>
        /// The location type is set to Map3D before branching. In SelectLocation mode a clone of
        /// the selection is sent to listeners; otherwise a registration page is built from a cloned
        /// selection. The callout closes in both branches.
        /// </summary>
        private void Callout3D_PrimaryClicked()
        {
            TakeScreenshots(() =>
            {
               Device.BeginInvokeOnMainThread(async () =>
               {
                   ViewModel.Selection.LocationType = LocationType.Map3D;
                   ViewModel.Selection.TwinBIM = false;

                   if (ViewModel.Mode == Mode.SelectLocation)
                   {
                       LocationSelected?.Invoke(this, ViewModel.Selection?.Clone());
                   }
                   else
                   {
                       Analytics.TrackEvent("Registration", "New", "Callout3D Full viewer");
                       Page page = await RegistrationUtilities.GetNewRegistrationPage(ViewModel.RegistrationMode,
                           ViewModel.Selection?.Clone());
                       page = await CheckForLinkedChecklistPage(page);
                       if (page != null)
                       {
                           ((IComposePage) page).RegistrationSentCallback = RegistrationSent;
                           await Navigation.PushModalAsyncFixed(
                               new ExtendedNavigationPage(page), 
                               animated: true, animationAware: false);
                       }
                   }

                   CloseCallout3D();
               });
            });
        }
        
        /// <summary>
        /// Registrations are shown on the landing page except in SelectLocation and ViewLocation
        /// modes.
        /// </summary>
        private async void Callout3D_TitleClicked()
        {
            var page = new Element3DLandingPage(
                ViewModel.Selection.BuildingBaseID,
                ViewModel.Selection.ElementUniqueID,
                ViewModel.Selection.ElementName,
                showRegistrations: ViewModel.Mode != Mode.SelectLocation && ViewModel.Mode != Mode.ViewLocation);

            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }

        /// <summary>
        /// The directory name is null when no model data is loaded.
        /// </summary>
        private async void Callout3D_InfoClicked()
        {
            var page = new ElementInfoPage(
                ElementInfoType.Element3D,
                ViewModel.Selection,
                ViewModel.FreeModelData?.ElementsDirName);
            await Navigation.PushPopupAsyncFixed(page);
        }

        /// <summary>
        /// UpdateCubeView runs without setPosition, so the newly peeled element is hidden without
        /// moving the camera.
        /// </summary>
        private void Callout3D_PeelClicked()
        {
            ViewModel.Selection.AddElementToPeeling();
            UpdateCubeView(setPosition: false);
            CloseCallout3D();
        }

        /// <summary>
        /// IsCutting is set before the cut so the view model matches the cube.
        /// </summary>
        private void Callout3D_CutClicked()
        {
            ViewModel.IsCutting = true;
            CubeView.CutAtSelection(cut: ViewModel.IsCutting);
            CloseCallout3D();
        }

        /// <summary>
        /// Unlike peel and cut, this handler leaves the callout open.
        /// </summary>
        private void Callout3D_MeasureClicked()
        {
            SetupMeasureUI();
            StartMeasuring(ViewModel.DefaultMeasuringMode);
        }

        /// <summary>
        /// Re-applies the cut with the current IsCutting flag.
        /// </summary>
        private void ViewModel_RemoveCutGizmo(object sender, EventArgs e)
        {
            CubeView.CutAtSelection(ViewModel.IsCutting);
        }
        
        /// <summary>
        /// All teardown runs on the main thread. The callout is removed from the grid, its spot
        /// hidden and the selected element cleared to ID 0 with no unique ID, and the mark reset.
        /// refresh is forwarded to DeselectElement.
        /// </summary>
        private void CloseCallout3D(bool refresh = true)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Callout3D != null)
                    PageGrid.Children.Remove(Callout3D);
                Callout3D?.Close();
                Callout3D = null;
                SetCalloutSpot(ref CalloutSpot3D, false);
                if (ViewModel.Selection != null)
                {
                    ViewModel.Selection.ElementID = 0;
                    ViewModel.Selection.ElementUniqueID = null;
                }
                ElementFilter?.SetMarked(0);
                CubeView?.DeselectElement(refresh);
            });
        }

        /// <summary>
        /// Records a building update made elsewhere, but only for the building base shown in 3D and
        /// only when this page did not request the update itself.
        /// </summary>
        private void Loader_BuildingUpdated(object sender, int buildingBaseId)
        {
            if (HasRequested3DModelUpdate || !ViewModel.Showing3D || ViewModel.Selection.BuildingBaseID != buildingBaseId)
                return;
            HasUpdatedBuildingInAnotherView = true;
        }

        /// <summary>
        /// When registrations may not be shown, an empty list is passed, which clears the labels.
        /// </summary>
        private void UpdateRegistrations()
        {
            if (TileView == null)
                return;
            var items = ViewModel.CanShowRegistrations 
                ? ViewModel.GetRegistrationItems().Select(x => (x.Text, x.Position, x.Color)).ToList() 
                : new List<(string, Double2, uint)>();
            TileView.SetTextSigns(items);
            TileView.RequestRefresh();
        }

        /// <summary>
        /// The task action closes the sheet through the callback.
        /// </summary>
        private async void ViewModel_TaskReplyClicked(object sender, TaskDrawingCalloutItem item)
        {
            TaskUtilities.PerformTaskAction(this, item.Task, async () =>
            {
                await CloseBottomSheet2D();
            });
        }

        private void ViewModelRegistrationsChanged(object sender, EventArgs e)
        {
            UpdateRegistrations();
        }

        /// <summary>
        /// Applies only to a checklist page in Form mode whose location links to a room or zone
        /// layer with at least one checklist. Otherwise the page comes back unchanged.
        /// </summary>
        private async Task<Page> CheckForLinkedChecklistPage(Page page)
        {
            // Handle linked checklist cases which cannot be handled in RegistrationUtilities
            if (page is ComposeChecklistPage && ViewModel.RegistrationMode == RegistrationMode.Form)
            {
	            var (linkType, linkCount, checklist, title, cancel) = ViewModel.GetLinkedChecklistsDetails();
	            if (linkType == LocationLinkTypeEnum.Room || linkType == LocationLinkTypeEnum.ZoneLayer)
	            {
		            if (linkCount >= 1)
		            {
			            var editExisting =
				            new ActionSheetItem(L.T("Edit existing checklist"), "Pencil.png");
			            var createDifferentType =
				            new ActionSheetItem(L.T("Create a different type"), "Add.png");

			            // Edit existing is offered only when exactly one checklist is linked. For
			            // example, with three links the sheet shows only Create a different type
			            // and cancel.
			            var item = await ActionSheet.Show(
				            new List<ActionSheetItem>
				            {
					            linkCount == 1 ? editExisting : null,
					            createDifferentType
				            }, title, cancel: cancel);

			            if (item == createDifferentType)
			            {
				            page = RegistrationUtilities.GetEmptyRegistrationPage(
					            ViewModel.RegistrationMode, ViewModel.Selection);
			            }
			            else if (item == editExisting) // Edit checklist
			            {
				            page = ChecklistUtilities.GetChecklistPage(checklist.TypeID, checklist.ID,
					            checklist.Title);
			            }
			            else // null or Cancel
			            {
				            // A null page tells callers to push nothing.
				            page = null;
			            }
		            }
	            }
            }
            return page;
        }

        /// <summary>
        /// modeChanged is computed before RegistrationMode is overwritten; a full manager update
        /// runs only when the sent mode differs from the one used before.
        /// </summary>
        private async void RegistrationSent(RegistrationSentResult result)
        {
            await CloseBottomSheet2D();
            var modeChanged = result.Mode != ViewModel.RegistrationMode;
            ViewModel.RegistrationManager.UpdateAfterRegistrationSent(result);
            ViewModel.RegistrationMode = result.Mode;
            if (modeChanged)
                ViewModel.RegistrationManager.Update();
        }

        /// <summary>
        /// The sheet is closed before the photo capture starts.
        /// </summary>
        private async void ViewModel_CaptureAddClicked(
            object sender, CaptureDrawingCalloutItem item)
        {
            await CloseBottomSheet2D();
            Take360Photo(item);
        }
    }
}
