// Stand-in for the AR view model (drives the AR view of the building model; not rebuilt here): what
// the AR page works from — the location, the loaded model, its view filter, the floor picked below
// the 3D camera — and the command that closes the AR page.
using System;
using System.Windows.Input;
using Common.BimEngine;
using Common.Controls;
using Common.Models;
using Xamarin.Forms;

namespace Common.ViewModels
{
    public class ARViewModelBase : ViewModelBase
    {
        public BimSelectionBase Selection { get; }
        public Loader.LoadedModelData FreeModelData { get; }
        public int ViewFilterID { get; }

        /// <summary>
        /// The 3D view's element filter, so AR shows what 3D showed; may be null.
        /// </summary>
        public ElementFilter ElementFilter { get; }

        /// <summary>
        /// The floor below the 3D camera, in render space; may be null.
        /// </summary>
        public PickInfo PickInfo { get; }

        /// <summary>
        /// Height in metres added above the floor.
        /// </summary>
        public double FloorOffset { get; }

        /// <summary>
        /// How far the AR camera may get from where it started, or null for no limit.
        /// </summary>
        public double? MaxDistanceToArCamera { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// Raised by CloseCommand; the page closes itself.
        /// </summary>
        public event EventHandler CloseRequested;

        public ARViewModelBase(BimSelectionBase selection, Loader.LoadedModelData freeModelData, int viewFilterID, ElementFilter elementFilter = null,
            PickInfo pickInfo = null, double floorOffset = 0, double? maxDistanceToArCamera = null)
        {
            Selection = selection;
            FreeModelData = freeModelData;
            ViewFilterID = viewFilterID;
            ElementFilter = elementFilter;
            PickInfo = pickInfo;
            FloorOffset = floorOffset;
            MaxDistanceToArCamera = maxDistanceToArCamera;
            CloseCommand = new Command(() => CloseRequested?.Invoke(this, EventArgs.Empty));
        }
    }
}
