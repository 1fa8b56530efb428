// Stand-in for the tile engine's map view (an OpenGL view that draws tiles and overlays; not
// rebuilt here): a Xamarin.Forms view that keeps the map's state — provider, centre, zoom, size and
// the overlay elements added — converts between screen and map positions, turns taps and pans on it
// into the events the app handles, and runs a frame (OnDisplay) when a refresh is requested; it
// draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BimServer.Rendering;
using Calbedex.Shared.Geometry2D;
using Common.BitmapFont;
using Common.DependencyServices;
using Common.Overlay;
using Common.Resources;
using TileEngine;
using TileEngine.TileProvider;
using Xamarin.Forms;

namespace Common.Controls
{
    public class TileMapView : ContentView, IDisposable
    {
        /// <summary>
        /// The surface the map is drawn on and touched through; also the lock for overlay changes.
        /// </summary>
        protected readonly MR.Gestures.ContentView rendererView;
        protected readonly IRenderer renderer;
        protected readonly TileRender tileRender;
        protected readonly TouchHandler touchHandler;
        protected readonly TextRenderer font;

        bool rendererVisible = true;
        bool frameMissed;
        bool disposed;

        /// <summary>
        /// Raised when a provider has been set and the map can take overlays.
        /// </summary>
        public event EventHandler TileRenderInitialized;

        /// <summary>
        /// Raised whenever the map's centre or zoom changed.
        /// </summary>
        public event EventHandler Animated;

        public event EventHandler<MR.Gestures.TapEventArgs> Tapped;

        /// <summary>
        /// Raised for pans, pinches and swipes on the map.
        /// </summary>
        public event EventHandler OtherThanTappedDetected;

        public TileMapView()
        {
            rendererView = new MR.Gestures.ContentView();
            renderer = new PlainRenderer(DrawFrame);
            font = new TextRenderer(renderer);
            tileRender = new TileRender();
            touchHandler = new TouchHandler(tileRender, rendererView, TileRenderPixelScale, MapMoved);
            Content = rendererView;

            rendererView.Tapped += (sender, e) => Tapped?.Invoke(this, e);
            rendererView.Panning += (sender, e) => OtherThanTappedDetected?.Invoke(this, EventArgs.Empty);
            rendererView.Pinching += (sender, e) => OtherThanTappedDetected?.Invoke(this, EventArgs.Empty);
            rendererView.Swiped += (sender, e) => OtherThanTappedDetected?.Invoke(this, EventArgs.Empty);
        }

        public TileProviderBase TileProvider
        {
            get => tileRender.TileProvider;
            set
            {
                lock (rendererView)
                {
                    bool first = tileRender.TileProvider == null;
                    tileRender.TileProvider = value;
                    // A first map opens on its middle until the app places it.
                    if (first && value != null)
                        tileRender.Center = new Double2((value.Min.X + value.Max.X) / 2, (value.Min.Y + value.Max.Y) / 2);
                }
                if (value != null)
                    TileRenderInitialized?.Invoke(this, EventArgs.Empty);
                RequestRefresh();
            }
        }

        /// <summary>
        /// The map position at the middle of the view.
        /// </summary>
        public Double2 Center
        {
            get => tileRender.Center;
            set
            {
                tileRender.Center = value;
                MapMoved();
            }
        }

        /// <summary>
        /// At zoom level z the whole map is TileSize * 2^z canvas pixels across.
        /// </summary>
        public double ZoomLevel
        {
            get => tileRender.ZoomLevel;
            set
            {
                tileRender.ZoomLevel = Math.Max(0, value);
                MapMoved();
            }
        }

        /// <summary>
        /// Whether the map renders at the screen's full pixel resolution (measuring) rather than
        /// a reduced one.
        /// </summary>
        public bool FullHardwarePixelResolution { get; set; }

        /// <summary>
        /// The overlay elements on the map, bottom first.
        /// </summary>
        public IReadOnlyList<OverlayElementBase> OverlayElements => tileRender.OverlayElements;

        /// <summary>
        /// Canvas pixels per view unit; the stand-in draws one pixel a unit.
        /// </summary>
        public double TileRenderPixelScale()
        {
            return 1.0;
        }

        public Double2 PixelToMapSpace(Point point)
        {
            double scale = TileRenderPixelScale();
            return tileRender.CanvasToMapSpace(new Double2(point.X * scale, point.Y * scale));
        }

        /// <summary>
        /// Where a map position is in the view, in view units.
        /// </summary>
        public Point MapToPixelSpace(Double2 mapPosition)
        {
            double scale = TileRenderPixelScale();
            var canvas = tileRender.MapToCanvasSpace(mapPosition);
            return new Point(canvas.X / scale, canvas.Y / scale);
        }

        /// <summary>
        /// A one-finger tap on the view where the map position is, as a user's tap would arrive.
        /// </summary>
        public void TapAt(Double2 mapPosition)
        {
            rendererView.RaiseTap(MapToPixelSpace(mapPosition));
        }

        /// <summary>
        /// A one-finger drag on the view from one map position to another, as a user's finger
        /// moves; held runs while the finger rests before it moves.
        /// </summary>
        public void DragAt(Double2 from, Double2 to, Action held = null)
        {
            rendererView.RaisePan(MapToPixelSpace(from), MapToPixelSpace(to), held);
        }

        public void AddOverlayElement(OverlayElementBase element)
        {
            tileRender.AddOverlayElement(element);
        }

        public void AddOverlayElement(IEnumerable<OverlayElementBase> elements)
        {
            foreach (var element in elements.ToList())
                tileRender.AddOverlayElement(element);
        }

        public void RemoveOverlayElement(OverlayElementBase element)
        {
            tileRender.RemoveOverlayElement(element);
        }

        public void RemoveOverlayElement(IEnumerable<OverlayElementBase> elements)
        {
            foreach (var element in elements.ToList())
                tileRender.RemoveOverlayElement(element);
        }

        /// <summary>
        /// Moves the map to the position; the stand-in arrives at once.
        /// </summary>
        /// <param name="keepZoom">Whether only the centre changes.</param>
        /// <param name="duration">Length of the animation in milliseconds.</param>
        public void AnimateTo(MapPosition position, bool keepZoom, uint duration)
        {
            tileRender.Center = position.Center;
            if (!keepZoom)
                tileRender.ZoomLevel = Math.Max(0, position.ZoomLevel);
            MapMoved();
        }

        /// <summary>
        /// Shows the spot icon of that type at the position: on a drawing map view, where the
        /// page's selection is when no position is given.
        /// </summary>
        public void ShowSpot(Double2? position, ResourceManager.Type type)
        {
            var at = SpotPosition(position);
            if (at == null)
                return;
            // The drawing map view draws its own icons (it holds textures for the Icon* types only).
            if (this is Field.Controls.DrawingTileMapView drawing && type.ToString().StartsWith("Icon"))
            {
                drawing.ShowSpot(at.Value, type);
                return;
            }
            lock (rendererView)
            {
                var spots = OverlayElements.OfType<BitmapOverlayElement>().FirstOrDefault();
                if (spots == null)
                {
                    spots = new BitmapOverlayElement(TileProvider, renderer);
                    AddOverlayElement(spots);
                }
                int size = ResourceManager.GetTextureSize(type);
                spots.RemoveBitmap((int)type);
                spots.AddBitmap(at.Value, ResourceManager.CreateTexture(renderer, type), new Double2(size, size), (int)type);
            }
            RequestRefresh();
        }

        /// <summary>
        /// Shows the spot as above, moves the map by mapOffset when given (so a moving spot keeps
        /// its place on screen), and when the spot then lies outside the part of the view not
        /// covered (the view less the inset), centres it there, shifted right by offsetX.
        /// </summary>
        public Task ShowSpot(Double2? position, ResourceManager.Type type, Thickness inset, Double2? mapOffset, double offsetX)
        {
            ShowSpot(position, type);
            if (mapOffset.HasValue)
                Center = new Double2(Center.X + mapOffset.Value.X, Center.Y + mapOffset.Value.Y);

            var at = SpotPosition(position);
            if (at == null || Width <= 0 || Height <= 0)
                return Task.CompletedTask;
            var spot = MapToPixelSpace(at.Value);
            double left = inset.Left, top = inset.Top, right = Width - inset.Right, bottom = Height - inset.Bottom;
            if (spot.X < left || spot.X > right || spot.Y < top || spot.Y > bottom)
            {
                // The map centre goes where the spot should move from.
                var target = new Point((left + right) / 2 + offsetX, (top + bottom) / 2);
                var centerOnScreen = new Point(Width / 2 + spot.X - target.X, Height / 2 + spot.Y - target.Y);
                Center = PixelToMapSpace(centerOnScreen);
            }
            return Task.CompletedTask;
        }

        Double2? SpotPosition(Double2? position)
        {
            return position ?? (this as Field.Controls.DrawingTileMapView)?.Selection?.MapPosition;
        }

        /// <summary>
        /// Asks for a frame, which runs OnDisplay on the main thread.
        /// </summary>
        public void RequestRefresh()
        {
            if (!disposed)
                renderer.RequestRefresh();
        }

        /// <summary>
        /// Whether the renderer draws; frames asked for while hidden run when it shows again.
        /// </summary>
        public void SetRendererVisibility(bool visible)
        {
            rendererVisible = visible;
            if (visible && frameMissed)
            {
                frameMissed = false;
                RequestRefresh();
            }
        }

        /// <summary>
        /// A frame. The stand-in draws nothing; the overlays make their generated meshes.
        /// </summary>
        protected virtual void OnDisplay(IRenderer renderer, Rectangle rect)
        {
            tileRender.Render();
        }

        public virtual void Dispose()
        {
            disposed = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            double scale = TileRenderPixelScale();
            tileRender.ViewSize = new Double2(Math.Max(width, 0) * scale, Math.Max(height, 0) * scale);
        }

        void DrawFrame()
        {
            if (disposed)
                return;
            if (!rendererVisible)
            {
                frameMissed = true;
                return;
            }
            var size = tileRender.ViewSize;
            OnDisplay(renderer, new Rectangle(0, 0, size.X, size.Y));
        }

        void MapMoved()
        {
            Animated?.Invoke(this, EventArgs.Empty);
            RequestRefresh();
        }
    }
}
