// Stand-in for the 3D engine's view (an OpenGL view of the building model; not rebuilt here): a
// plain view that lays out and keeps the 3D state — scene, camera, selected element, measuring and
// cutting — shows a line on what it holds, runs frames on request (screenshots come from them), and
// reports the engine ready once it is on the main thread. TapElement stands in for a user's tap.
using System;
using System.Linq;
using System.Threading.Tasks;
using BimServer.Rendering;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Common.BimEngine;
using Xamarin.Forms;

namespace Common.Controls
{
    public class ThreeDView : ContentView, IDisposable
    {
        /// <summary>
        /// Height of the eye above the floor in metres.
        /// </summary>
        const double EyeHeight = 1.6;

        public readonly Engine engine = new Engine();

        readonly PlainRenderer renderer;
        readonly Label status = new Label();
        bool screenshotRequested;
        bool rendererVisible = true;
        bool disposed;

        public event EventHandler<Point?> Tapped;
        public event EventHandler<int> ElementSelected;
        public event EventHandler<Double2> Rotated;
        public event EventHandler<Double3> Moved;
        public event EventHandler<byte[]> ScreenshotTaken;
        public event EventHandler GPUBuffersDisposed;

        /// <param name="engineReady">Told whether the engine could start.</param>
        public ThreeDView(Action<bool> engineReady)
        {
            renderer = new PlainRenderer(DrawFrame);
            Content = status;
            UpdateStatus();
            Device.BeginInvokeOnMainThread(() => engineReady?.Invoke(!disposed));
        }

        public bool CanFreeMode => true;
        public bool FreeMode { get; set; }
        public bool AllowElevationControl { get; set; }
        public bool DisplayMeasurementsAsMetric { get; set; } = true;

        /// <summary>
        /// The camera's place in the model.
        /// </summary>
        public Double3 Position { get; private set; }

        public Double3 CameraDirection { get; set; } = new Double3(0, 0, 1);
        public double FieldOfViewY { get; set; } = 60;

        /// <summary>
        /// Direction of the last tap's ray.
        /// </summary>
        public Double3 ClickDirection { get; private set; }

        /// <summary>
        /// Where the last tap hit the model.
        /// </summary>
        public Double3 ClickPosition { get; private set; }

        /// <summary>
        /// The element picked last; 0 for none.
        /// </summary>
        public int SelectedID { get; private set; }

        public bool IsMeasuring { get; private set; }
        public bool IsMeasuringAxes { get; private set; }
        public bool IsAxisCut { get; private set; }
        public bool IsCut { get; private set; }

        /// <summary>
        /// How far the axis cut plane was moved.
        /// </summary>
        public float ClipPlaneOffset { get; private set; }

        public void SetScene(int buildingID, Loader.LoadedModelData model)
        {
            engine.SetScene(buildingID, model);
            RequestRefresh(true);
        }

        public void SetPosition(Double3 position)
        {
            Position = position;
            RequestRefresh(true);
        }

        /// <summary>
        /// The middle of the model: its render-space origin.
        /// </summary>
        public Double3 GetModelCenterPoint()
        {
            return engine.Model?.RenderOffset ?? new Double3(0, 0, 0);
        }

        /// <summary>
        /// The floor below the camera, in render space; null without a model. The stand-in has no
        /// geometry and takes the floor to be an eye height below the camera.
        /// </summary>
        public Task<PickInfo> GetFloorYPos()
        {
            var model = engine.Model;
            if (model == null || engine.BuildingID < 0)
                return Task.FromResult<PickInfo>(null);
            var floor = new Float3((float)(Position.X - model.RenderOffset.X), (float)(Position.Y - EyeHeight - model.RenderOffset.Y), (float)(Position.Z - model.RenderOffset.Z));
            return Task.FromResult(new PickInfo { Position = floor });
        }

        /// <summary>
        /// A user's tap on an element of the scene: the tap, then the element's selection.
        /// </summary>
        public void TapElement(int elementID, Point? point = null)
        {
            SelectedID = engine.Model?.Nodes?.Any(n => n.ElementID == elementID) == true ? elementID : 0;
            ClickDirection = CameraDirection;
            ClickPosition = Position;
            Tapped?.Invoke(this, point);
            if (SelectedID > 0)
                ElementSelected?.Invoke(this, SelectedID);
            RequestRefresh(true);
        }

        public void DeselectElement(bool refresh)
        {
            SelectedID = 0;
            if (refresh)
                RequestRefresh(true);
        }

        public void StartMeasuring()
        {
            IsMeasuring = true;
            RequestRefresh(true);
        }

        public void StopMeasuring()
        {
            IsMeasuring = false;
            IsMeasuringAxes = false;
            IsAxisCut = false;
            RequestRefresh(true);
        }

        public void MeasureAxes(bool on)
        {
            IsMeasuringAxes = on;
            RequestRefresh(true);
        }

        public void AxisMeasureCut(bool on)
        {
            IsAxisCut = on;
            ClipPlaneOffset = 0;
            RequestRefresh(true);
        }

        public void AxisMeasureAdjustClipPlane(float change)
        {
            ClipPlaneOffset += change;
            RequestRefresh(true);
        }

        /// <summary>
        /// Cuts the model at the selected position, or removes the cut.
        /// </summary>
        public void CutAtSelection(bool cut)
        {
            IsCut = cut;
            RequestRefresh(true);
        }

        public void TakeScreenshot()
        {
            screenshotRequested = true;
            RequestRefresh(true);
        }

        /// <summary>
        /// Asks for a frame.
        /// </summary>
        /// <param name="force">Draw even if nothing seems changed.</param>
        public void RequestRefresh(bool force)
        {
            if (!disposed)
                renderer.RequestRefresh();
        }

        public void SetRendererVisibility(bool visible)
        {
            rendererVisible = visible;
            if (visible)
                RequestRefresh(true);
        }

        /// <summary>
        /// Frees the GPU buffers; the stand-in holds none and reports at once.
        /// </summary>
        public void DisposeGPUBuffers()
        {
            Device.BeginInvokeOnMainThread(() => GPUBuffersDisposed?.Invoke(this, EventArgs.Empty));
        }

        public void Dispose()
        {
            disposed = true;
        }

        void DrawFrame()
        {
            if (disposed || !rendererVisible)
                return;
            UpdateStatus();
            if (screenshotRequested)
            {
                screenshotRequested = false;
                ScreenshotTaken?.Invoke(this, renderer.BackbufferToJpeg());
            }
        }

        void UpdateStatus()
        {
            var model = engine.Model;
            if (model == null || engine.BuildingID < 0)
            {
                status.Text = "3D model: none loaded";
                return;
            }
            var text = $"3D model: {engine.VisibleNodes.Count} of {model.Nodes?.Count ?? 0} elements shown";
            if (SelectedID > 0)
                text += $", element {SelectedID} selected";
            status.Text = text;
        }
    }
}
