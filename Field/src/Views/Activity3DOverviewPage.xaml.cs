/*
 * Shows a 3D view of one zone's activities next to a list of them, and picking an activity changes
 * what the 3D view draws. The constructor creates the view model, hooks its building events, sets
 * up the viewer handler and starts a background load. When that load ends, the list is filled and
 * the 3D view is added to the grid on the main thread. When the view's engine reports ready, the
 * viewer handler starts. The building-loaded event then sets the scene and camera, creates the
 * element filter and applies a zone filter. DisposePage disposes the view and unhooks the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using BIMProxy;
using Field.Caching;
using Field.Controls.Cells;
using Field.Models;
using Field.Utilities;
using Field.ViewModels;
using BimServer.Rendering;
using Common.BimEngine;
using Common.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Field.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Activity3DOverviewPage : ExtendedContentPage
    {
        private FreeViewerHandler FreeViewerHandler;
        private readonly Activity3DOverviewViewModel ViewModel;
        private ThreeDView CubeView;
        private ElementFilter ElementFilter;

        /// <summary>
        /// List rows map to these names by position: picking the row at index 2 looks up the filter
        /// named by the third entry. Rows past the end of this list are ignored.
        /// </summary>
        private List<string> FilterNames = new List<string>()
            {"ACT1_FLoor", "ACT2_Inner walls", "ACT3_MEP", "ACT4_Ceiling", "ACT5_Lights"};

        public Activity3DOverviewPage(int zoneID)
        {
            ViewModel = new Activity3DOverviewViewModel(zoneID);
            BindingContext = ViewModel;

            InitializeComponent();

            ViewModel.BuildingLoaded += ViewModel_BuildingLoaded;
            ViewModel.FailedLoadingBuilding += ViewModel_FailedLoadingBuilding;

            PageGrid.SizeChanged += PageGrid_SizeChanged;

            SetupFreeViewerHandler();
            FreeViewerHandler.Selection = ViewModel.Selection;

            LoadRemoteData();
        }

        private void LoadRemoteData()
        {
            // The load runs off the UI thread, and the list and view are only touched once
            // execution is back on the main thread. CubeView stays null until this continuation
            // runs.
            Task.Run(async () =>
            {
                await ViewModel.LoadActivityOverview();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.SetListData();
                    AddCubeView();
                });
            });
        }

        private void AddCubeView()
        {
            // UpdateLayout is the view's readiness callback; it receives whether the engine is
            // ready.
            CubeView = new ThreeDView(UpdateLayout);
            PageGrid.Children.Add(CubeView);
        }

        private void ActivitiesListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // An index of -1 means no row is selected, which happens when the last line of this
            // handler clears the selection.
            if (e.SelectedItemIndex != -1 && e.SelectedItemIndex < FilterNames.Count)
            {
                string filterName = FilterNames[e.SelectedItemIndex];

                // Filters with an ID of zero or less are skipped before matching by name. If no
                // match is found, the method returns without clearing the list selection.
                var filters = ViewModel.FreeModelData?.Filters?.Where(x => x.ID > 0).ToList();
                ViewElementFilter filter = filters?.FirstOrDefault(f => f.Name == filterName);
                if (filter == null) return;

                var xml = new List<System.Xml.Linq.XElement>();

                // Builds one zone descriptor from a single four-point outline with -0.5 and 3.8 as
                // its bounds, keeping elements that intersect it.
                xml.Add(ElementFilter.GetFilterDescriptorForZone(new List<Double2>[]
                {
                    new List<Double2>()
                    {
                        new Double2(-0.688, -49.745),
                        new Double2(-0.688, -46.737),
                        new Double2(-3.312, -46.737),
                        new Double2(-3.312, -49.745)
                    }
                }, -0.5, 3.8, ElementFilter.FilterKind.Intersection, ElementFilter.ContourCriteria.OneElement));

                // ElementFilter is created in CreateElementFilter during the building load, so
                // that load must have run before this step.
                ElementFilter.ApplyFilter(ViewModel.FreeModelData.ElementsDirName, ViewModel.FreeModelData.MaxID,
                    ProjectCache.Instance.Bim.Site.ElementIDProperty, "<root/>", filter.ID, filter.Descriptor, xml);

                CubeView.RequestRefresh(true);
            }

            // Clearing the selection lets the same row be picked again. This re-enters the handler
            // with index -1, which the check above skips.
            ActivitiesListView.SelectedItem = null;
        }

        private void UpdateLayout(bool engineReady)
        {
            if (!engineReady) return;

            FreeViewerHandler.Start();

            // Placing the view in the grid is posted to the main thread because this callback can
            // arrive on any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Grid.SetRow(CubeView, 0);
                Grid.SetColumn(CubeView, 0);
            });
        }

        #region Events

        private void ViewModel_BuildingLoaded(object sender, EventArgs e)
        {
            // The scene and camera are set before the filter is created, because that filter is
            // built from this view's engine.
            CubeView.SetScene(ViewModel.Selection.Building.ID, ViewModel.FreeModelData);
            CubeView.FreeMode = true;
            CubeView.SetPosition(new Double3(2.379, 1.898, -52.307));
            CubeView.CameraDirection = new Double3(-0.5, 0, 0.5);
            CreateElementFilter(ViewModel.ViewFilterID);

            var xml = new List<System.Xml.Linq.XElement>();

            xml.Add(ElementFilter.GetFilterDescriptorForZone(new List<Double2>[]
            {
                new List<Double2>()
                {
                    new Double2(-0.688, -49.745),
                    new Double2(-0.688, -46.737),
                    new Double2(-3.312, -46.737),
                    new Double2(-3.312, -49.745)
                }
            }, -0.5, 3.8, ElementFilter.FilterKind.Intersection, ElementFilter.ContourCriteria.OneElement));

            // Unlike the list handler, this call passes no filter ID and an empty descriptor
            // alongside the zone descriptor.
            ElementFilter.ApplyFilter(ViewModel.FreeModelData.ElementsDirName, ViewModel.FreeModelData.MaxID,
                ProjectCache.Instance.Bim.Site.ElementIDProperty, "<root/>", null, "", xml);

            CubeView.RequestRefresh(true);
        }

        private void ViewModel_FailedLoadingBuilding(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns early while the view or the model data is missing. The filter object is created
        /// once and reset to the model's highest element ID. Later calls reuse it and load the
        /// filter with the given ID from file, refreshing the view through the callback.
        /// </summary>
        private void CreateElementFilter(int filterid)
        {
            if (CubeView == null) return;
            if (ViewModel.FreeModelData == null) return;
            if (ElementFilter == null)
            {
                ElementFilter = new ElementFilter(CubeView.engine);
                ElementFilter.Reset(ViewModel.FreeModelData.MaxID);
                
            }
            

            ElementFilter.SetFromFile(ViewModel.Selection.BuildingBaseID, filterid,
                () => { CubeView.RequestRefresh(true); }, true);
        }

        private void SetupFreeViewerHandler()
        {
            FreeViewerHandler = new FreeViewerHandler
            {
                Page = this
            };

            // A ready model and a finished download both lead the view model to load the 3D
            // viewer.
            FreeViewerHandler.ModelReady += (sender, args) => { ViewModel.LoadThreeDViewer(true); };
            FreeViewerHandler.DownloadClosed += (sender, args) => { };
            FreeViewerHandler.DownloadSucceeded += (sender, args) => { ViewModel.LoadThreeDViewer(true); };
            FreeViewerHandler.DownloadDeclined += (sender, args) => { };
            // Before the model updates, the view gets an empty scene with ID -1 and no nodes.
            FreeViewerHandler.WillUpdateModel += (sender, args) =>
            {
                if (ViewModel.FreeModelData != null)
                {
                    var modelData = new Common.BimEngine.Loader.LoadedModelData()
                    {
                        Nodes = new List<SlimNode>()
                    };

                    CubeView.SetScene(-1, modelData);
                }
            };
        }

        private void PageGrid_SizeChanged(object sender, EventArgs e)
        {
            if (PageGrid.Height > 0)
            {
                // The first row gets the grid height minus 275. For example, a grid 900 high gives
                // a first row 625 high. A grid height of zero or less is skipped.
                PageGrid.RowDefinitions[0].Height = PageGrid.Height - 275;
            }
        }

        #endregion

        #region Cleanup

        public override void DisposePage()
        {
            base.DisposePage();

            // CubeView is null if the page is disposed before the background load has added the
            // view.
            CubeView?.Dispose();
            
            ViewModel.BuildingLoaded -= ViewModel_BuildingLoaded;
            ViewModel.FailedLoadingBuilding -= ViewModel_FailedLoadingBuilding;

            PageGrid.SizeChanged -= PageGrid_SizeChanged;
        }

        #endregion
    }
}
