/*
 * Draws a building drawing as a tile map and layers overlays on it: room and zone polygons,
 * drawing-link markers, a viewport outline, markup shapes with labels, and an interactive distance
 * and area measuring tool. Each bindable property change goes through OnPropertyChanged to a Set*
 * method. That method removes the previous overlay elements under the rendererView lock and then
 * adds freshly built ones. Measuring runs through a Measure2DGizmo whose callback, UpdateGizmo,
 * commits points, draws a rubber-band line and updates the area. OnDisplay captures backbuffer
 * screenshots, as JPEG bytes for ScreenshotTaken or as a texture that the magnifier mesh samples.
 * StartMeasuring has to run before gizmo callbacks that need AreaMeasurement.
 */
using BimServer.Rendering.BitmapFont;
using Common.BitmapFont;
using Common.Extensions;
using Common.Resources;
using Common.Overlay;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Calbedex.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using TileEngine.TileProvider;
using Xamarin.Forms;
using Common.DependencyServices;
using static Field.Service.APP_DrawingLink;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using BIMProxy;
using static Field.Controls.DrawingTileMapView;
using static Common.Controls.TileMapView;
using static Field.Models.BIMExtensions;

namespace Field.Controls
{
    /// <summary>
    /// Rendering in OnDisplay and every overlay edit in this class take the rendererView lock.
    /// Overlay lists are therefore swapped as a whole and never while a frame is being drawn.
    /// </summary>
    public class DrawingTileMapView : Common.Controls.TileMapView
    {
        /// <summary>
        /// Replaced as a whole by SetTextSigns; OnDisplay updates its view size and switches its
        /// drawing mode with the zoom level.
        /// </summary>
        public TextSignOverlayElement signs;
        /// <summary>
        /// Overlay elements currently added for Rooms, Zones, DrawingLinks and DrawingMarkups. Each
        /// Set* method removes the old list before it builds a new one, so elements from an earlier
        /// value never pile up.
        /// </summary>
        List<OverlayElementBase> rooms;
        List<OverlayElementBase> zones;
        List<OverlayElementBase> drawingLinks;
        List<OverlayElementBase> drawingMarkups;
        PolygonOverlayElement viewport;
        public BimSelection Selection { get; set; }
        PolygonOverlayElement selectedRoom;
        List<PolygonOverlayElement> selectedZones = new List<PolygonOverlayElement>();
        bool debugShowAllRooms;
        bool debugShowAllZones;
        uint debugRoomColor = 0x7f000033u; // semi-transparent blue
        uint debugZoneColor = 0x7f330000u; // semi-transparent red
        /// <summary>
        /// Line-list element with a segment between each pair of consecutive committed measure
        /// points; it is rebuilt by RedrawLines.
        /// </summary>
        PolygonOverlayElement measureLines;
        /// <summary>
        /// Rubber-band segment from the last committed point to the current gizmo position; it is
        /// drawn with lower alpha than measureLines.
        /// </summary>
        PolygonOverlayElement measureCurrentLine;
        /// <summary>
        /// Distance labels at the segment midpoints; it is created again on every RedrawLines call.
        /// </summary>
        TextSignOverlayElement measureSigns;
        /// <summary>
        /// Committed measure points in map space, in the order they were added. Consecutive points
        /// form the measured polyline, and three or more of them form the measured area.
        /// </summary>
        List<Double2> measurePoints = new List<Double2>();
        Measure2DGizmo measureGizmo;
        DrawingAreaMeasurement AreaMeasurement;

        const float MagnifierZoomFactor = 0.5f;
        BitmapOverlayElement BitmapOverlay;
        /// <summary>
        /// Icon textures created once in SetupBitmapOverlay and disposed in Dispose. GetTexture and
        /// GenerateCamera index this dictionary directly, so SetupBitmapOverlay has to run before
        /// them.
        /// </summary>
        Dictionary<ResourceManager.Type, Texture> textures = new Dictionary<ResourceManager.Type, Texture>();
        /// <summary>
        /// Backbuffer capture that the magnifier mesh samples. The previous texture is disposed
        /// each time a new one is captured.
        /// </summary>
        Texture ScreenshotTexture;
        /// <summary>
        /// Request flag read and cleared by the next OnDisplay, which then raises ScreenshotTaken.
        /// </summary>
        bool takeScreenshot;

        /// <summary>
        /// Becomes true once OnDisplay has captured the measure screenshot; gizmo Move events are
        /// ignored until then.
        /// </summary>
        bool measureScreenshotReady;
        /// <summary>
        /// Asks OnDisplay to capture ScreenshotTexture without text overlays.
        /// </summary>
        bool takeMeasureScreenshot;
        /// <summary>
        /// Shared between ShowSpot and GenerateCamera. ShowSpot stores the angle, and the camera
        /// mesh reads it when the bitmap overlay generates the mesh.
        /// </summary>
        float CameraAngle;

        /// <summary>
        /// Raised from OnDisplay, inside the render lock, with the JPEG bytes of the frame drawn
        /// without text signs.
        /// </summary>
        public event EventHandler<byte[]> ScreenshotTaken;

        /// <summary>
        /// Each bindable property only stores its value; OnPropertyChanged turns a change into a
        /// rebuild of the matching overlay.
        /// </summary>
        public static readonly BindableProperty DrawingLinksProperty = BindableProperty.Create(nameof(DrawingLinks),
            typeof(List<APP_DrawingLink>), typeof(DrawingTileMapView));

        public static readonly BindableProperty DrawingMarkupsProperty = BindableProperty.Create(nameof(DrawingMarkups),
            typeof(List<APP_DrawingMarkup>), typeof(DrawingTileMapView));

        public static readonly BindableProperty ViewportMinProperty = BindableProperty.Create(nameof(ViewportMin),
            typeof(Double2?), typeof(DrawingTileMapView));

        public static readonly BindableProperty ViewportMaxProperty = BindableProperty.Create(nameof(ViewportMax),
            typeof(Double2?), typeof(DrawingTileMapView));

        public static readonly BindableProperty ZonesProperty = BindableProperty.Create(nameof(Zones),
            typeof(List<ZoneDrawingPolygon>), typeof(DrawingTileMapView));

        public static readonly BindableProperty RoomsProperty = BindableProperty.Create(nameof(Rooms),
            typeof(List<RoomDrawingPolygon>), typeof(DrawingTileMapView));

        public List<APP_DrawingLink> DrawingLinks { get => (List<APP_DrawingLink>)GetValue(DrawingLinksProperty); set => SetValue(DrawingLinksProperty, value); }
        public List<APP_DrawingMarkup> DrawingMarkups { get => (List<APP_DrawingMarkup>)GetValue(DrawingMarkupsProperty); set => SetValue(DrawingMarkupsProperty, value); }
        public Double2? ViewportMin { get => (Double2?)GetValue(ViewportMinProperty); set => SetValue(ViewportMinProperty, value); }
        public Double2? ViewportMax { get => (Double2?)GetValue(ViewportMaxProperty); set => SetValue(ViewportMaxProperty, value); }
        public List<ZoneDrawingPolygon> Zones { get => (List<ZoneDrawingPolygon>)GetValue(ZonesProperty); set => SetValue(ZonesProperty, value); }
        public List<RoomDrawingPolygon> Rooms { get => (List<RoomDrawingPolygon>)GetValue(RoomsProperty); set => SetValue(RoomsProperty, value); }

        /// <summary>
        /// The gizmo reports touches back through UpdateGizmo. The handler re-adds the bitmap
        /// overlay whenever the tile renderer is initialized again.
        /// </summary>
        public DrawingTileMapView()
        {
            TileRenderInitialized += OnTileRenderInitialized;
            measureGizmo = new Measure2DGizmo(this, renderer, rendererView, UpdateGizmo);
        }

        /// <summary>
        /// Dispatches a property change to the method that rebuilds its overlay; a null list clears
        /// that overlay.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(DrawingLinks):
                    SetDrawingLinks(DrawingLinks);
                    break;
                case nameof(DrawingMarkups):
                    SetDrawingMarkups(DrawingMarkups);
                    break;
                case nameof(Zones):
                    SetZones(Zones);
                    break;
                // Both bounds are needed. Setting only one of them draws nothing, and setting the
                // second one then draws using the first one's current value.
                case nameof(ViewportMin):
                case nameof(ViewportMax):
                    if (ViewportMin.HasValue && ViewportMax.HasValue)
                        SetViewport(ViewportMin.Value, ViewportMax.Value);
                    break;
                case nameof(Rooms):
                    SetRooms(Rooms);
                    break;
            }
        }

        /// <summary>
        /// Only sets a request flag. The capture happens in the next OnDisplay that RequestRefresh
        /// triggers.
        /// </summary>
        public void TakeScreenshot()
        {
            takeScreenshot = true;
            RequestRefresh();
        }

        /// <summary>
        /// Releases the icon textures and the last screenshot texture before the base disposes the
        /// renderer state.
        /// </summary>
        public override void Dispose()
        {
            foreach (var texture in textures.Values)
            {
                texture.Dispose();
            }
            ScreenshotTexture?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A screenshot frame is rendered twice. The first pass hides the text signs, the
        /// backbuffer is captured, and a second pass redraws with the signs visible again so the
        /// screen itself still shows them.
        /// </summary>
        protected override void OnDisplay(IRenderer renderer, Rectangle rect)
        {
            lock (rendererView)
            {
                Int2 viewSize = new Int2((int)rendererView.Width, (int)rendererView.Height);
                if (signs != null)
                {
                    signs.ViewSize = viewSize;

                    // The limit between zoom level is bigger for streets, than it is for drawings
                    int limit = tileRender.TileProvider is OpenStreetMapTileProviderLatLong ? 18 : 3;
                    // Example: on a drawing with limit 3, zoom level 2 hides all sign text, while
                    // levels 3 and above draw it in full.
                    signs.DrawingMode = tileRender.ZoomLevel < limit ? TextDrawingMode.None : TextDrawingMode.Full;
                    if (takeScreenshot || takeMeasureScreenshot)
                    {
                        // Take screenshots without text overlays
                        signs.Visible = false;
                    }
                }
                base.OnDisplay(renderer, rect);

                // This stays false when signs is null, because then nothing was hidden and the
                // second render pass is skipped.
                bool textOverlaysDisabled = false;
                if (takeMeasureScreenshot || takeScreenshot)
                {
                    if (signs != null)
                    {
                        signs.Visible = true;
                        textOverlaysDisabled = true;
                    }
                }

                // The measure capture feeds the magnifier. Redrawing the lines without distance
                // labels and then updating the area puts the measure overlays back after StartMove
                // removed them for the capture.
                if (takeMeasureScreenshot)
                {
                    takeMeasureScreenshot = false;

                    ScreenshotTexture?.Dispose();
                    ScreenshotTexture = renderer.BackbufferToTexture();
                    measureScreenshotReady = true;
                    RedrawLines(drawSigns: false);
                    UpdateAreaMeasurement();
                }

                if (takeScreenshot)
                {
                    takeScreenshot = false;
                    var jpegBytes = renderer.BackbufferToJpeg();
                    ScreenshotTaken?.Invoke(this, jpegBytes);
                }
                // Second pass with the text signs visible again, so the frame that is shown has
                // its labels.
                if (textOverlaysDisabled)
                {
                    base.OnDisplay(renderer, rect);
                }
            }
        }

        /// <summary>
        /// Gives the zoom level at which tiles cover the shorter view side: log2 of the tile count,
        /// rounded up. Example: a 800x600 view with pixel scale 2 and tile size 256 gives
        /// ceil(1200/256) = 5 and a level of log2 5 ≈ 2.32. A negative size, as before layout,
        /// returns null, and a zero size gives negative infinity.
        /// </summary>
        public double? DefaultZoomLevel()
        {
            if (Width < 0 || Height < 0)
            {
                return null;
            }
            return Math.Log(Math.Ceiling(Math.Min(Width, Height) * TileRenderPixelScale() / TileProvider.TileSize)) / Math.Log(2);
        }

        /// <summary>
        /// The bitmap overlay outlives a renderer re-initialization. It is pointed at the current
        /// TileProvider and added again, so measure icons stay visible.
        /// </summary>
        void OnTileRenderInitialized(object sender, EventArgs eventArgs)
        {
            if (BitmapOverlay != null)
            {
                BitmapOverlay.provider = TileProvider;
                AddOverlayElement(BitmapOverlay);
            }
        }

        /// <summary>
        /// Replaces the whole sign set and keeps the previous zoom-driven DrawingMode. The 1x1
        /// ViewSize is a placeholder until the next OnDisplay sets the real size.
        /// </summary>
        public void SetTextSigns(List<(string text, Double2 pos, uint color)> textSigns)
        {
            lock (rendererView)
            {
                var mode = signs?.DrawingMode ?? TextDrawingMode.Full;
                if (signs != null)
                {
                    tileRender.RemoveOverlayElement(signs);
                    signs = null;
                }

                //draw room text
                if (signs == null)
                {
                    signs = new TextSignOverlayElement(TileProvider, font) { DrawingMode = mode, ViewSize = new Int2(1, 1) };
                }

                foreach (var sign in textSigns)
                {
                    signs.AddSign(sign.text, sign.pos, sign.color);
                }
                tileRender.AddOverlayElement(signs);
            }
        }

        /// <summary>
        /// Does nothing without a renderer. A point is committed only if it is more than 0.001 away
        /// from the last one, measured with GetDistance (scaled units, not raw map units). The
        /// lines are redrawn even when the point is rejected.
        /// </summary>
        void AddMeasurePoint(Double2 point)
        {
            if (renderer == null)
                return;
            if (measurePoints.Count == 0 || GetDistance(point, measurePoints.Last()) > 0.001)  // prevent same points from being added multiple times
                measurePoints.Add(point);
            RedrawLines();
        }

        /// <summary>
        /// Rebuilds the point icons, segment lines and distance labels from measurePoints. Every
        /// point icon shares one bitmap id, so a single RemoveBitmap clears them all. Example:
        /// points p0, p1, p2 give the line list [p0, p1, p1, p2] and two labels at the segment
        /// midpoints.
        /// </summary>
        void RedrawLines(bool drawSigns = true)
        {
            lock (rendererView)
            {
                SetupBitmapOverlay();

                //remove old bitmaps
                BitmapOverlay.RemoveBitmap((int)ResourceManager.Type.IconMeasurePoint);
                var texture = GetTexture(ResourceManager.Type.IconMeasurePoint);
                int textureSize = ResourceManager.GetTextureSize(ResourceManager.Type.IconMeasurePoint);

                //remove old lines
                Double2? prevPos = null;
                // measureSigns is removed together with measureLines, because both are created and
                // added as a pair.
                if (measureLines != null)
                {
                    tileRender.RemoveOverlayElement(measureLines);
                    tileRender.RemoveOverlayElement(measureSigns);
                }

                measureSigns = new TextSignOverlayElement(TileProvider, font);
                List<Double2> lines = new List<Double2>();
                for (int i = 0; i < measurePoints.Count; i++)
                {
                    Double2 point = measurePoints[i];

                    Double2 measurePointSize = new Double2(textureSize, textureSize);
                    BitmapOverlay.AddBitmap(point, texture, measurePointSize, (int)ResourceManager.Type.IconMeasurePoint);

                    if (prevPos != null)
                    {
                        lines.Add(prevPos.Value);
                        lines.Add(point);

                        if (drawSigns)
                        {
                            double distance = GetDistance(prevPos.Value, point);
                            Double2 centerPoint = (point + prevPos.Value) * 0.5;
                            measureSigns.AddSign(DistanceToString(distance), centerPoint, 0xffeff7fd);
                        }
                    }
                    prevPos = point;
                }

                // With fewer than two points no segment exists, so only the point icon is shown;
                // the old lines were already removed above.
                if (lines.Any())
                {
                    measureLines = new PolygonOverlayElement(TileProvider, new List<Double2>(), false, lines)
                    {
                        StrokeColor = 0xff000000 | CalbedexUtil.InfoColorUint,
                        StrokeWidth = 2,
                    };

                    if (drawSigns)
                        tileRender.AddOverlayElement(measureSigns);
                    tileRender.AddOverlayElement(measureLines);
                }
                RequestRefresh();
            }
        }

        /// <summary>
        /// Formats in metric units when the project has no site.
        /// </summary>
        string DistanceToString(double distance)
        {
            return UnitConversions.FormatDistance(ProjectCache.Instance.Bim.Site?.IsMetric ?? true, distance, "F2");
        }

        /// <summary>
        /// Returns the distance between two points on the current map. 
        /// Calculation uses the drawing scale at the current position.
        /// </summary>
        double GetDistance(Double2 point1, Double2 point2)
        {
            // Picks the best-known scale. An explicit drawing scale multiplies the map distance;
            // otherwise a placed drawing or level maps both points to 3D and measures there;
            // otherwise the raw map distance is returned. Example: scale 0.01 and points 100 map
            // units apart give 1.0.
            if (Selection?.BimDrawing?.Scale is double scale)
            {
                return (point2 - point1).Length() * scale;
            }
            if (Selection?.BimDrawing != null && (Selection.BimDrawing.Geometry != null || Selection.Level?.IsPlaced() == true))
            {
                var mapping = Selection.Mapping;
                var point3d = mapping.To3D(point1);
                var point3d2 = mapping.To3D(point2);
                return (point3d - point3d2).Length();
            }
            return (point2 - point1).Length();
        }

        /// <summary>
        /// Draws the rubber-band segment from the last committed point to p, replacing the previous
        /// one.
        /// </summary>
        void UpdateMeasureLine(Double2 p)
        {
            if (renderer == null)
                return;
            lock (rendererView)
            {
                // With no committed point there is nothing to anchor the segment to.
                if (!measurePoints?.Any() ?? true)
                    return;

                Double2 last = measurePoints.Last();
                if (measureCurrentLine != null)
                    tileRender.RemoveOverlayElement(measureCurrentLine);


                measureCurrentLine = new PolygonOverlayElement(TileProvider, new List<Double2>(), false,
                    new List<Double2>() { p, last })
                {
                    StrokeColor = 0x66000000 | CalbedexUtil.InfoColorUint,
                    StrokeWidth = 2
                };
                tileRender.AddOverlayElement(measureCurrentLine);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Ends a measuring session: hides every measuring icon and the gizmo, drops full hardware
        /// resolution, clears the measure points and overlays, and stops following map animation.
        /// </summary>
        public void StopMeasuring()
        {
            lock (rendererView)
            {
                // Overlay removal and the Animated unsubscribe run later on the main thread, after
                // the lock is released. The overlay removal takes the lock again there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    HideSpot(ResourceManager.Type.IconTarget, ResourceManager.Type.IconMeasurePoint,
                        ResourceManager.Type.IconStartPosition, ResourceManager.Type.IconMagnifier, ResourceManager.Type.IconArrowCloseup);
                    measureGizmo.IsVisible = false;

                    FullHardwarePixelResolution = false;
                    lock (rendererView)
                        RemoveMeasureOverlayElements();

                    Animated -= DrawingTileMapView_Animated;
                });
            }
        }

        /// <summary>
        /// Callers hold the rendererView lock. With clearMeasurePoints false the points survive, so
        /// RedrawLines can restore the lines after the screenshot.
        /// </summary>
        void RemoveMeasureOverlayElements(bool clearMeasurePoints = true)
        {
            if (clearMeasurePoints)
                measurePoints = new List<Double2>();

            if (measureCurrentLine != null)
                tileRender.RemoveOverlayElement(measureCurrentLine);

            if (measureLines != null)
                tileRender.RemoveOverlayElement(measureLines);

            if (measureSigns != null)
                tileRender.RemoveOverlayElement(measureSigns);

            // AreaMeasurement is null until StartMeasuring first runs.
            AreaMeasurement?.RemoveOverlays();
        }

        /// <summary>
        /// Selection must be set, since PrepareSnapping dereferences it. Each session gets a new
        /// AreaMeasurement; the gizmo setup and the Animated subscription run on the main thread.
        /// </summary>
        public void StartMeasuring(Double2? startPoint)
        {
            PrepareSnapping();
            AreaMeasurement = new DrawingAreaMeasurement(TileProvider, font, this, Selection);

            Device.BeginInvokeOnMainThread(() =>
            {
                Animated += DrawingTileMapView_Animated;

                // Without a start point the gizmo begins at the view center and no point is
                // committed.
                measureGizmo.Position = startPoint ?? Center;
                measureGizmo.IsVisible = true;

                FullHardwarePixelResolution = true;

                if (startPoint != null)
                    measurePoints.Add(startPoint.Value);

                ShowSpot(measureGizmo.HandlePosition, ResourceManager.Type.IconTarget);
                ShowSpot(measureGizmo.Position, ResourceManager.Type.IconStartPosition);
            });
        }

        /// <summary>
        /// Keeps the target and start icons on the gizmo while the map animates.
        /// </summary>
        void DrawingTileMapView_Animated(object sender, EventArgs e)
        {
            if (measureGizmo.IsVisible)
            {
                ShowSpot(measureGizmo.HandlePosition, ResourceManager.Type.IconTarget);
                ShowSpot(measureGizmo.Position, ResourceManager.Type.IconStartPosition);
            }
        }

        /// <summary>
        /// An area needs three vertices, counting the optional target point. Example: two points
        /// plus a target update the area, and two points alone return early.
        /// </summary>
        void UpdateAreaMeasurement(Double2? targetPoint = null)
        {
            if (measurePoints.Count + (targetPoint.HasValue ? 1 : 0) < 3)
                return;

            lock (rendererView)
            {
                AreaMeasurement.Update(measurePoints, targetPoint);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Disables map touch handling while the gizmo is being dragged, so the drag does not pan
        /// the map. Every action works on the snapped position when a snap point is found.
        /// </summary>
        void UpdateGizmo(Measure2DGizmo gizmo, Measure2DGizmo.GizmoAction touch)
        {
            touchHandler.Disabled = gizmo.ActiveTouchMovement;
            if (gizmo.IsVisible)
            {
                Double2 position = UpdateSnap(gizmo.Position) ?? gizmo.Position;
                ShowSpot(gizmo.HandlePosition, ResourceManager.Type.IconTarget);
                ShowSpot(position, ResourceManager.Type.IconStartPosition);
                switch (touch)
                {
                    // Add commits the snapped point, refreshes the area and hides the drag-only
                    // magnifier icons.
                    case Measure2DGizmo.GizmoAction.Add:
                        AddMeasurePoint(position);
                        UpdateAreaMeasurement();
                        HideSpot(ResourceManager.Type.IconMagnifier, ResourceManager.Type.IconArrowCloseup);
                        break;

                    // Move waits for the screenshot taken at StartMove, because the magnifier
                    // samples ScreenshotTexture.
                    case Measure2DGizmo.GizmoAction.Move:
                        if (!measureScreenshotReady)
                            break;
                        UpdateMeasureLine(position);
                        UpdateAreaMeasurement(position);
                        ShowSpot(position, ResourceManager.Type.IconMagnifier);
                        ShowSpot(position, ResourceManager.Type.IconArrowCloseup);
                        break;

                    // StartMove hides the icons and measure overlays and asks OnDisplay for a
                    // clean capture. OnDisplay then sets measureScreenshotReady and redraws the
                    // lines.
                    case Measure2DGizmo.GizmoAction.StartMove:
                        HideSpot(ResourceManager.Type.IconTarget, ResourceManager.Type.IconStartPosition,
                            ResourceManager.Type.IconMeasurePoint, ResourceManager.Type.IconMagnifier, ResourceManager.Type.IconArrowCloseup);

                        lock (rendererView)
                        {
                            // Hide lines while moving, because the area measurement can take a while to calculate
                            RemoveMeasureOverlayElements(clearMeasurePoints: false);

                            measureScreenshotReady = false;
                            takeMeasureScreenshot = true; // take screenshot without area measure
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called once per session before snapping is used.
        /// </summary>
        void PrepareSnapping()
        {
            Selection.SnapLookup?.SetSnapPixelRadius(0.5f);
        }

        /// <summary>
        /// Returns null when no snap lookup exists. The last committed point is left out of the
        /// candidates, so the gizmo cannot snap back onto it. Example: with three points, only the
        /// first two are candidates.
        /// </summary>
        Double2? UpdateSnap(Double2 point)
        {
            if (Selection?.SnapLookup == null)
                return null;

            Selection.SnapLookup.UpdateSnapMapRadius(TileProvider, ZoomLevel);
            var points = measurePoints.Take(Math.Max(measurePoints.Count - 1, 0)).ToList();
            return Selection.SnapLookup.GetSnappingPoint(point, points);
        }

        /// <summary>
        /// Builds a disc of 32 triangles at position, in clip space. Its UVs are taken from the
        /// same unit-circle vertices scaled by half clipsize and mapped from -1..1 to 0..1. This
        /// samples a disc of half the radius around the same point, so the screenshot shows at
        /// twice its size.
        /// </summary>
        void GenerateMagnifier(Float2 position, Float2 clipsize, List<Colored2DMeshBase> meshes)
        {
            int numSteps = 32;
            double angleStep = 2.0 * Math.PI / numSteps;

            // a circle fan, where each circle sector is rendered from 3 vertices
            Float2[] triangles = new Float2[3 * numSteps];
            Float2[] uvTriangles = new Float2[3 * numSteps];

            // vertex positions for fan (-1..1 in both x and y)
            var prevSectorEdge = new Float2(-1.0f, 0.0f);
            for (int step = 0; step < numSteps; step++)
            {
                // Each step advances by 2π/32 ≈ 0.196 rad. x uses -cos, so the first edge is (-1,
                // 0), matching prevSectorEdge.
                double sectorAngle = (step + 1) * angleStep;
                var currSectorEdge = new Float2((float)-Math.Cos(sectorAngle), (float)Math.Sin(sectorAngle));

                triangles[3 * step + 0] = new Float2();
                triangles[3 * step + 1] = prevSectorEdge;
                triangles[3 * step + 2] = currSectorEdge;

                // uv coordinates, moved into square texture pos
                for (int v = 0; v < 3; v++)
                {
                    var pos = triangles[3 * step + v];
                    pos.X *= clipsize.X * 0.5f;
                    pos.Y *= clipsize.Y * 0.5f;
                    uvTriangles[3 * step + v] = (pos + position + new Float2(1, 1)) * 0.5f;
                }

                prevSectorEdge = currSectorEdge;
            }

            // The vertices are scaled to screen only after the UV loop, because that loop needs
            // the unit-circle coordinates.
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = position + new Float2(triangles[i].X * clipsize.X, triangles[i].Y * clipsize.Y);
            }

            var magnifierMesh = new Colored2DMesh()
            {
                TriangleVertices = triangles,
                Texture = ScreenshotTexture,
                TextureCoords = uvTriangles,
                Topology = Colored2DMeshBase.PrimitiveTopology.TriangleList,
                Color = 0xffffffff
            };

            meshes.Add(magnifierMesh);
        }

        /// <summary>
        /// Each icon type has at most one spot, because the old one is removed first. The magnifier
        /// and camera are drawn through mesh generator callbacks, and other types through their
        /// texture. CameraAngle is stored here for GenerateCamera to read.
        /// </summary>
        public void ShowSpot(Double2 position, ResourceManager.Type type, float angle = 0)
        {
            if (renderer == null)
                return;

            lock (rendererView)
            {
                SetupBitmapOverlay();

                CameraAngle = angle;

                int textureSize = ResourceManager.GetTextureSize(type); //in pixels
                Texture mapTexture = GetTexture(type);

                //replace previous spot
                HideSpot(type);

                if (type == ResourceManager.Type.IconMagnifier)
                {
                    BitmapOverlay.AddBitmap(position, GenerateMagnifier, new Double2(textureSize, textureSize), (int)type);
                }
                else if (type == ResourceManager.Type.IconCamera)
                {
                    BitmapOverlay.AddBitmap(position, GenerateCamera, new Double2(textureSize, textureSize), (int)type);
                }
                else
                {
                    BitmapOverlay.AddBitmap(position, mapTexture, new Double2(textureSize, textureSize), (int)type);
                }
                RequestRefresh();
            }
        }

        /// <summary>
        /// A quad of two triangles in unit coordinates. It is rotated by CameraAngle - π/2, so an
        /// angle of π/2 leaves it unrotated, and then scaled to clipsize around position.
        /// </summary>
        void GenerateCamera(Float2 position, Float2 clipsize, List<Colored2DMeshBase> meshes)
        {
            Float2[] triangles = new Float2[6];

            triangles[0] = new Float2(-1, -1);
            triangles[1] = new Float2(1, 1);
            triangles[2] = new Float2(1, -1);

            triangles[3] = new Float2(-1, -1);
            triangles[4] = new Float2(-1, 1);
            triangles[5] = new Float2(1, 1);

            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i].Rotate(CameraAngle - (float)Math.PI / 2f);
                triangles[i] = position + new Float2(triangles[i].X * clipsize.X, triangles[i].Y * clipsize.Y);
            }
            // The UVs follow the quad corners, so the whole camera texture maps onto the rotated
            // quad.
            var UVs = new Float2[6];
            UVs[0] = new Float2(0, 0);
            UVs[1] = new Float2(1, 1);
            UVs[2] = new Float2(1, 0);

            UVs[3] = new Float2(0, 0);
            UVs[4] = new Float2(0, 1);
            UVs[5] = new Float2(1, 1);

            var cameraMesh = new Colored2DMesh()
            {
                TriangleVertices = triangles,
                Texture = textures[ResourceManager.Type.IconCamera],
                TextureCoords = UVs,
                Topology = Colored2DMeshBase.PrimitiveTopology.TriangleList,
                Color = 0xffffffff
            };

            meshes.Add(cameraMesh);
        }

        /// <summary>
        /// Does nothing until SetupBitmapOverlay has created the overlay.
        /// </summary>
        public void HideSpot(params ResourceManager.Type[] types)
        {
            lock (rendererView)
            {
                foreach (var type in types)
                {
                    BitmapOverlay?.RemoveBitmap((int)type);
                }
            }
        }

        /// <summary>
        /// Creates the overlay and every icon texture only once, and needs a live renderer.
        /// </summary>
        void SetupBitmapOverlay()
        {
            if (BitmapOverlay == null)
            {
                BitmapOverlay = new BitmapOverlayElement(TileProvider, renderer);
                AddOverlayElement(BitmapOverlay);

                textures[ResourceManager.Type.IconCameraImage] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconCameraImage);
                textures[ResourceManager.Type.IconCamera] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconCamera);
                textures[ResourceManager.Type.IconArrow] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconArrow);
                textures[ResourceManager.Type.IconMeasurePoint] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconMeasurePoint);
                textures[ResourceManager.Type.IconTarget] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconTarget);
                textures[ResourceManager.Type.IconStartPosition] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconStartPosition);
                textures[ResourceManager.Type.IconMagnifier] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconMagnifier);
                textures[ResourceManager.Type.IconArrowCloseup] = ResourceManager.CreateTexture(renderer, ResourceManager.Type.IconArrowCloseup);
            }
        }

        Texture GetTexture(ResourceManager.Type type)
        {
            return textures[type];
        }

        /// <summary>
        /// The spot size vector after conversion from pixels to map space.
        /// </summary>
        public Double2 SpotSizeInMapSpace(ResourceManager.Type type)
        {
            // Maps a texture-sized pixel square to map space and uses its diagonal length for both
            // axes. Example: a 32 px icon where one pixel spans 0.1 map units on each axis gives
            // about 4.53 for each component.
            int textureSize = ResourceManager.GetTextureSize(type); //in pixels
            var offset = (PixelToMapSpace(new Point(textureSize, textureSize)) - PixelToMapSpace(new Point(0, 0))).Length();
            return new Double2(offset, offset);
        }

        /// <summary>
        /// A null list removes the room overlay and leaves rooms null.
        /// </summary>
        void SetRooms(List<RoomDrawingPolygon> mapRooms)
        {
            lock (rendererView)
            {
                if (rooms != null)
                {
                    RemoveOverlayElement(rooms);
                }
                rooms = mapRooms?.Select(r => (OverlayElementBase)r.Polygon).ToList();
                if (rooms == null)
                    return;
                AddOverlayElement(rooms);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Among rooms containing the point, returns the one with the smallest bounding-box area,
        /// so a nested room wins over its enclosing room. Returns null when none matches or Rooms
        /// is null.
        /// </summary>
        public RoomDrawingPolygon GetRoom(Double2 mapPosition)
        {
            return Rooms?.Where(room => room.Polygon.ContainsPoint(mapPosition, TileRenderPixelScale()))
                .OrderBy(r => r.Polygon.MapSpaceBoundingBox.Size.X * r.Polygon.MapSpaceBoundingBox.Size.Y)
                .FirstOrDefault();
        }

        /// <summary>
        /// A null list removes the zone overlay and leaves zones null.
        /// </summary>
        void SetZones(List<ZoneDrawingPolygon> mapZones)
        {
            lock (rendererView)
            {
                if (zones != null)
                {
                    RemoveOverlayElement(zones);
                }
                zones = mapZones?.Select(z => (OverlayElementBase)z.Polygon).ToList();

                if (zones == null)
                    return;
                AddOverlayElement(zones);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Returns every zone containing the point, smallest bounding-box area first.
        /// </summary>
        public List<ZoneDrawingPolygon> GetZones(Double2 mapPosition)
        {
            return Zones?.Where(zone => zone.Polygon.ContainsPoint(mapPosition, TileRenderPixelScale()))
                .OrderBy(r => r.Polygon.MapSpaceBoundingBox.Size.X * r.Polygon.MapSpaceBoundingBox.Size.Y)
                .ToList();
        }
        /// <summary>
        /// Builds all markup overlays again. For each markup it turns the flat coordinates into
        /// points, skips it if any is NaN or infinite, and picks a text overlay shared by markups
        /// of the same font size. It then draws the shape by type and adds the optional label
        /// leader.
        /// </summary>
        private void SetDrawingMarkups(List<APP_DrawingMarkup> markups)
        {
            if (renderer == null)
                return;


            lock (rendererView)
            {
                if (drawingMarkups != null)
                {
                    RemoveOverlayElement(drawingMarkups);
                }
                drawingMarkups = new List<OverlayElementBase>();

                var signsDict = new Dictionary<double, TextSignOverlayElement>();

                TextSignOverlayElement dimLineOverlay = null;

                foreach (var markup in (markups ?? new List<APP_DrawingMarkup>()))
                {
                    var vertices = new List<Double2>();
                    List<double> coords = markup.Coordinates;
                    uint color = markup.Color;
                    double textSize = markup.FontSize ?? 2;
                    // The thickness scale depends only on the provider's Max.Y. Example: above
                    // 5.8, lines are 0.0039 and highlights 0.117 map units thick, otherwise 0.0001
                    // and 0.003.
                    int thicknessFactor = TileProvider.Max.Y > 5.8 ? 39 : 1;
                    double lineThickness = 0.0001 * thicknessFactor;
                    double highlightThickness = 0.003 * thicknessFactor;

                    // Converts the font size to a pixel length, used as the text size of this
                    // size's sign overlay.
                    var textWorldSize = TileProvider.GetPixelOffset(Double2.Zero, new Double2(textSize, 0), 0);
                    double textPixelSize = textWorldSize.Length();

                    // Convert coordinates to Double2 vertices
                    for (int i = 0; i < coords?.Count; i += 2)
                    {
                        vertices.Add(new Double2(coords[i], coords[i + 1]));
                    }

                    // One non-finite coordinate drops the whole markup.
                    if (vertices.Any(v => !HasValue(v.X) || !HasValue(v.Y)))
                    {
                        continue;
                    }

                    // Get or create text sign overlay for this text size
                    if (!signsDict.ContainsKey(textSize))
                    {
                        // The first markup of each font size creates the overlay and sets its text
                        // color; later markups of that size reuse it.
                        var textRender = new TextRenderer(renderer);
                        var sign = new TextSignOverlayElement(TileProvider, textRender)
                        {
                            DrawingMode = TextDrawingMode.FullCentered,
                            ScaleWithZoom = true,
                            TextSize = (float)textPixelSize,
                            TextColor = color | 0xff000000
                        };
                        drawingMarkups.Add(sign);
                        signsDict.Add(textSize, sign);
                    }

                    var signs = signsDict[textSize];

                    // An explicit LineThickness replaces both the line and highlight defaults.
                    lineThickness = markup.LineThickness ?? lineThickness;
                    highlightThickness = markup.LineThickness ?? highlightThickness;

                    switch (markup.ShapeType)
                    {
                        case Field.Service.BuildMarkupShapeTypeEnum.Line:
                            AddDrawingMarkupLines(vertices, color, lineThickness);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Rectangle:
                            AddDrawingMarkupLines(vertices, color, lineThickness, closePath: true);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Pen:
                            AddDrawingMarkupLines(vertices, color, lineThickness);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Highlight:
                            // The highlight is drawn with the translucent alpha.
                            AddDrawingMarkupLines(vertices, color, highlightThickness, true);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Arrow:
                            // Only the first two vertices are used; the second is the tip.
                            AddDrawingMarkupArrow(vertices[0], vertices[1], color, lineThickness, markup.ArrowHeadLength ?? 2);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Circle:
                            AddDrawingMarkupEllipse(vertices[0], vertices[1], vertices[2], vertices[3]);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Cloud:
                            // The cloud arc radius is 20 pixels at the provider's maximum zoom
                            // level, expressed in map units.
                            textWorldSize = TileProvider.PixelOffsetMapSpace(Double2.Zero, new Double2(20, 0), (int)TileProvider.MaxZoomLevel);
                            double pixelSize = textWorldSize.Length();
                            var cloudLines = PolygonToCloud(vertices, pixelSize);
                            AddDrawingMarkupLines(cloudLines, color, lineThickness, closePath: true);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.Text:
                            AddDrawingMarkupText(markup.Label, vertices[0], signs, false);
                            break;
                        case Field.Service.BuildMarkupShapeTypeEnum.LineMeasurement:
                            // All line measurements share one text overlay, created on first use
                            // through the ref argument.
                            AddDrawingMarkupLineMeasurement(vertices, markup, color, lineThickness, ref dimLineOverlay);
                            break;
                    }

                    // The leader runs from the attachment point (the last vertex by default) to
                    // the label point. A vertical bar there is as tall as the label's lines, and
                    // the text sits beside it.
                    if (!string.IsNullOrWhiteSpace(markup.Label))
                    {
                        if (markup.LabelPositionU != null)
                        {
                            Double2 labelPos1 = new Double2(markup.LabelPositionU.GetValueOrDefault(),
                                markup.LabelPositionV.GetValueOrDefault());
                            Double2 labelPos2 = markup.LabelAttachmentPositionU != null
                                ? new Double2(markup.LabelAttachmentPositionU.GetValueOrDefault(),
                                    markup.LabelAttachmentPositionV.GetValueOrDefault())
                                : vertices.Last();

                            // Example: the label "A\nB" with textSize 2 has 2 lines, so spaces is
                            // (0, 2) and the bar runs 4 units from y - 2 to y + 2.
                            int nSpaces = markup.Label.Count(s => s == '\n') + 1;
                            Double2 spaces = new Double2(0, textSize * nSpaces * 0.5);
                            double textOffset = textSize * 0.5;
                            // When the label is left of the attachment, the text moves left by its
                            // own width plus half a text size, so it ends at the bar instead of
                            // crossing the leader.
                            if (labelPos1.X < labelPos2.X)
                            {
                                int length = signs.GetTextSize(markup.Label).X;
                                textWorldSize = TileProvider.PixelOffsetMapSpace(Double2.Zero, new Double2(length, 0),
                                    (int)TileProvider.MaxZoomLevel);
                                double pixelSize = textWorldSize.Length();

                                textOffset += pixelSize;
                                textOffset *= -1;
                            }

                            Double2 textPos = new Double2(labelPos1.X + textOffset,
                                labelPos1.Y + spaces.Y + 0.3 * textSize);

                            AddDrawingMarkupLines(new List<Double2>() { labelPos2, labelPos1 }, color, lineThickness);

                            AddDrawingMarkupLines(new List<Double2>() { labelPos1 + spaces, labelPos1 - spaces }, color, lineThickness);
                            AddDrawingMarkupText(markup.Label, textPos, signs, false);
                        }
                    }
                }
                AddOverlayElement(drawingMarkups);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Returns steps points, both endpoints included, evenly spaced in angle. Example: 20 steps
        /// from 0 to π use a step of π/19.
        /// </summary>
        Double2[] Arc(Double2 center, double radius, double angleFrom, double angleTo, uint steps)
        {
            Double2[] ret = new Double2[steps];
            var angleStep = (angleTo - angleFrom) / (steps - 1);
            for (int i = 0; i < steps; i++)
            {
                double angle = angleFrom + (angleStep * i);
                ret[i] = center + new Double2(Math.Cos(angle) * radius, Math.Sin(angle) * radius);
            }
            return ret;
        }

        /// <summary>
        /// Generates vertices from the from 'from' to the 'to' point.
        /// This includes arcs at the both ends, and arcs spaced along the way.
        /// 
        /// 'prev' is the point that came before 'from', which is used to set the initial angle.
        /// </summary>
        void GenerateCloudSide(double arcRadius, Double2 prev, Double2 from, Double2 to, List<Double2> verts)
        {
            // Example: length 10 and radius 1 give avail 6, arcs 6, overlapDelta 0, angleDelta 0
            // and spacing 2. Length 9 gives avail 5.5, arcs 6, overlapDelta ≈ 0.083, angleDelta ≈
            // 0.41 rad and spacing 1.8.
            double segmentLength = (from - to).Length(); // length of line segment

            Double2 line = to - from;
            line.Normalize();

            double avail = (segmentLength / (2 * arcRadius)) + 1; // maximum number of arcs with the largest spacing we can use
            int arcs = (int)Math.Ceiling(avail); // number of arcs we present along the line segment

            // full angle for overlapping arcs
            // decimal between [0; 1[ indicating how much the current number of arcs overlap, 
            // where 0 means they overlap exactly, and the closer to 1 they are, the less they overlap
            double overlapDelta = (arcs - avail) / arcs;

            double angleDelta = Math.Acos(1 - overlapDelta);

            double arcSpacing = segmentLength / (arcs - 1);

            Double2 prevLine = from - prev;
            double initialAngle = Math.Atan2(prevLine.Y, prevLine.X) - Math.PI;

            double pointLineAngle = Math.Atan2(line.Y, line.X);
            // Moves the initial angle into the 2π below pointLineAngle, so the corner arc sweeps
            // upward to the line direction.
            if (initialAngle > pointLineAngle)
            {
                initialAngle -= 2 * Math.PI;
            }
            else if (initialAngle - pointLineAngle + 2 * Math.PI < 0)
            {
                initialAngle += 2 * Math.PI;
            }
            double neutralAngle = pointLineAngle - Math.PI;

            // The corner arc has 20 points and each inner arc 10, starting from the direction back
            // along the line. The arc at 'to' is left to the next side, which starts there.
            var points = Arc(from, arcRadius, initialAngle, pointLineAngle - angleDelta, 20);
            verts.AddRange(points);

            for (int i = 1; i < arcs - 1; i++)
            {
                var centerPoint = from + line * arcSpacing * i;
                points = Arc(centerPoint, arcRadius, neutralAngle, pointLineAngle - angleDelta, 10);
                verts.AddRange(points);
            }
        }

        /// <summary>
        /// Reverses the caller's list itself when needed. Each side gets its preceding vertex, with
        /// wrap-around, to orient its corner arc.
        /// </summary>
        List<Double2> PolygonToCloud(List<Double2> vertices, double arcRadius)
        {
            // Make sure counter-clockwise, for the rest of the method
            if (!Tools2D.IsCounterClockwise(vertices))
            {
                vertices.Reverse();
            }

            var ret = new List<Double2>();

            for (int i = 0; i < vertices.Count; i++)
            {
                int next = (i + 1) % vertices.Count;
                int prev = (i - 1 + vertices.Count) % vertices.Count;
                GenerateCloudSide(arcRadius, vertices[prev], vertices[i], vertices[next], ret);
            }
            return ret;
        }

        private void AddDrawingMarkupText(string text, Double2 p, TextSignOverlayElement overlayElement, bool center = false,
            float? rotation = null)
        {
            overlayElement.AddSign(text, p, 0xffff1010, center, rotation);
        }

        private void AddDrawingMarkupEllipse(Double2 x1, Double2 x2, Double2 x3, Double2 x4)
        {
        }

        /// <summary>
        /// The head sides come from the tip-to-tail vector rotated by ±30°, normalized and scaled
        /// by arrowHeadLength. The shaft ends at the centroid of the head triangle. Example: from
        /// (0,0) to (10,0) with length 2, the head points are (8.27, ∓1) and the shaft ends at
        /// (8.85, 0).
        /// </summary>
        private void AddDrawingMarkupArrow(Double2 x1, Double2 x2, uint color, double lineWidth, double arrowHeadLength)
        {
            // Arrow created from x1 to x2
            // x2 is the tip of the arrow

            Double2 line = x1 - x2;
            double theta = Math.PI / 6.0;
            var vector1 = new Double2(Math.Cos(theta) * line.X - Math.Sin(theta) * line.Y,
                Math.Sin(theta) * line.X + Math.Cos(theta) * line.Y);
            var vector2 = new Double2(Math.Cos(-theta) * line.X - Math.Sin(-theta) * line.Y,
                Math.Sin(-theta) * line.X + Math.Cos(-theta) * line.Y);

            Double2 tip = x2;
            Double2 arrowHead1 = x2 + Double2.Normalize(vector1) * arrowHeadLength;
            Double2 arrowHead2 = x2 + Double2.Normalize(vector2) * arrowHeadLength;

            x2 = (arrowHead1 + arrowHead2 + x2) / 3;
            AddDrawingMarkupLines(new List<Double2>() { x1, x2 }, color, lineWidth);
            drawingMarkups.Add(new PolygonOverlayElement(TileProvider,
                new List<Double2>() { arrowHead1, tip, arrowHead2 }, false)
            {
                Color = color | 0xff000000
            });
        }

        /// <summary>
        /// Rotates v by 90° counterclockwise and scales it to size.
        /// </summary>
        Double2 GetNormalVector(Double2 v, double size)
        {
            return Double2.Normalize(new Double2(-v.Y, v.X)) * size;
        }

        /// <summary>
        /// Turns a polyline into filled triangles, offsetting each side by strokeWidth, so the
        /// total width is twice strokeWidth. Joints are mitered through the intersection of the
        /// offset lines. Above the miter limit a joint gets two extra triangles instead.
        /// </summary>
        void AddDrawingMarkupLines(List<Double2> vertices, uint color, double strokeWidth, bool transparent = false, bool closePath = false)
        {
            // Drops consecutive duplicate vertices. Because prev starts at the zero vector, a
            // first vertex at exactly (0,0) is dropped too.
            var cleanedVertices = new List<Double2>();
            var prev = new Double2();
            foreach (var v in vertices)
            {
                if (v == prev)
                    continue;
                cleanedVertices.Add(v);
                prev = v;
            }
            vertices = cleanedVertices;

            // Gemotry holder
            var shapeTriangles = new List<Double2>();
            Double2 prevLineA, prevLineB;
            prevLineA = prevLineB = new Double2();
            Double2 origLineA, origLineB;
            origLineA = origLineB = new Double2();

            for (int i = 0; i < vertices.Count; i++)
            {
                bool first = i == 0, last = i == vertices.Count - 1;

                Double2 prevLine, currLine, nextLine; // Points
                prevLine = currLine = nextLine = new Double2();

                currLine = vertices[i];
                // The wrapped neighbours only matter when closePath is set; open ends are handled
                // below.
                prevLine = first ? vertices[vertices.Count - 1] : vertices[i - 1];
                nextLine = last ? vertices[0] : vertices[i + 1];

                var startEndPerp = GetNormalVector(currLine - prevLine, strokeWidth);
                var nextPerp = GetNormalVector(nextLine - currLine, strokeWidth);

                Double2 nextLineA, nextLineB;
                var isCurveOffLine = false;

                // Open ends are cut square, perpendicular to their only segment.
                if (first && !closePath)
                {
                    nextLineA = currLine + nextPerp;
                    nextLineB = currLine - nextPerp;
                }
                else if (last && !closePath)
                {
                    nextLineA = currLine + startEndPerp;
                    nextLineB = currLine - startEndPerp;
                }
                else
                {
                    // The A edge sits where the two offset lines meet; the B edge mirrors that
                    // point through the vertex.
                    var lineIntersection = Tools2D.LineLineIntersection(prevLine + startEndPerp, currLine + startEndPerp,
                        nextLine + nextPerp, currLine + nextPerp);

                    if (lineIntersection != null)
                    {
                        // Miter limit: the corner point may lie at most 2×strokeWidth from the
                        // vertex. Example: with width 1, a right-angle turn gives √2 ≈ 1.41 and is
                        // mitered, while a 20° wedge gives 1/sin 10° ≈ 5.76 and is capped.
                        if ((lineIntersection.Value - currLine).Length() > strokeWidth * 2)
                        {
                            isCurveOffLine = true;
                        }
                    }

                    if (lineIntersection != null && !isCurveOffLine)
                    {
                        nextLineA = lineIntersection.Value;
                        Double2 nextUnitPerp = lineIntersection.Value - currLine;
                        nextLineB = currLine - nextUnitPerp;
                    }
                    else
                    {
                        nextLineA = currLine + startEndPerp;
                        nextLineB = currLine - startEndPerp;
                    }
                }

                // The first vertex only records its edge. Each later vertex closes the segment
                // with two triangles between the previous edge and this one.
                if (first)
                {
                    origLineA = nextLineA;
                    origLineB = nextLineB;
                }
                else
                {
                    // Create triangle points for polygon
                    shapeTriangles.Add(prevLineA);
                    shapeTriangles.Add(nextLineA);
                    shapeTriangles.Add(nextLineB); // Fill entire width with triangles

                    shapeTriangles.Add(prevLineA);
                    shapeTriangles.Add(prevLineB);
                    shapeTriangles.Add(nextLineB);
                }

                // The capped joint is filled with two triangles spanning the perpendiculars of
                // both segments.
                if (isCurveOffLine)
                {
                    shapeTriangles.Add(currLine + startEndPerp);
                    shapeTriangles.Add(currLine - startEndPerp);
                    shapeTriangles.Add(currLine + nextPerp);

                    shapeTriangles.Add(currLine - startEndPerp);
                    shapeTriangles.Add(currLine + startEndPerp);
                    shapeTriangles.Add(currLine - nextPerp);
                }

                // A closed path adds a last quad back to the first vertex's edge.
                if (last && closePath)
                {
                    shapeTriangles.Add(origLineA);
                    shapeTriangles.Add(nextLineA);
                    shapeTriangles.Add(nextLineB);

                    shapeTriangles.Add(origLineA);
                    shapeTriangles.Add(origLineB);
                    shapeTriangles.Add(nextLineB);
                }

                // After a cap the next segment starts from this vertex's perpendicular to the next
                // segment, not from the capped edge.
                if (isCurveOffLine)
                {
                    prevLineA = currLine + nextPerp;
                    prevLineB = currLine - nextPerp;
                }
                else
                {
                    prevLineA = nextLineA;
                    prevLineB = nextLineB;
                }
            }

            // Opaque, or alpha 0x4c (about 30 %) for highlights.
            drawingMarkups.Add(new PolygonOverlayElement(TileProvider, shapeTriangles, false)
            {
                Color = color | (!transparent ? 0xff000000 : 0x4c000000)
            });
        }

        /// <summary>
        /// Draws a dimension: extension lines from v2 and v3 (the points shifted by the offset
        /// vector) to the measured points v0 and v1, with v0 to v1 between them. Stubs extend past
        /// each end, and 45° ticks mark the ends. The scaled length is the centered, rotated label.
        /// Markups without an offset vector draw nothing.
        /// </summary>
        void AddDrawingMarkupLineMeasurement(List<Double2> vertices, APP_DrawingMarkup markup, uint color,
            double markupLineWidth, ref TextSignOverlayElement textOverlay)
        {
            if (markup.MeasurementOffsetVecX == null || markup.MeasurementOffsetVecY == null)
            {
                return;
            }

            if (textOverlay == null)
            {
                textOverlay = new TextSignOverlayElement(TileProvider, new TextRenderer(renderer))
                {
                    DrawingMode = TextDrawingMode.FullCentered,
                    ScaleWithZoom = true,
                    TextSize = 4,
                    TextColor = color | 0xff000000
                };
                drawingMarkups.Add(textOverlay);
            }

            Double2 v0 = vertices[0];
            Double2 v1 = vertices[1];

            Double2 offsetVec = new Double2(markup.MeasurementOffsetVecX.Value, markup.MeasurementOffsetVecY.Value);
            Double2 v2 = v0 + offsetVec;
            Double2 v3 = v1 + offsetVec;
            var dimLines = new List<Double2>() { v2, v0, v1, v3 };
            AddDrawingMarkupLines(dimLines, color, markupLineWidth);

            double arrowHeadLength = markup.ArrowHeadLength ?? 2;
            var measureNormal = new Double2(markup.MeasurementOffsetVecX.Value, markup.MeasurementOffsetVecY.Value);
            measureNormal.Normalize();

            var lineDir = v1 - v0;
            lineDir.Normalize();

            Double2 lineArrowOffset = lineDir * arrowHeadLength;

            Double2 arrowOffsetNormal = measureNormal * arrowHeadLength;

            var horiz0 = new List<Double2>() { v0, v0 - lineArrowOffset };
            var horiz1 = new List<Double2>() { v1, v1 + lineArrowOffset };

            AddDrawingMarkupLines(horiz0, color, markupLineWidth);
            AddDrawingMarkupLines(horiz1, color, markupLineWidth);

            var vert0 = new List<Double2>() { v0, v0 - arrowOffsetNormal };
            var vert1 = new List<Double2>() { v1, v1 - arrowOffsetNormal };

            AddDrawingMarkupLines(vert0, color, markupLineWidth);
            AddDrawingMarkupLines(vert1, color, markupLineWidth);

            // (0, h/2) rotated by the line angle minus π/4 points 45° off the line, so each tick
            // is h long and centered on its end point.
            var rotationArrowOffset = new Double2(0, arrowHeadLength * 0.5);
            rotationArrowOffset.Rotate(lineDir.Angle() - (Math.PI / 4));

            var rot0 = new List<Double2>() { v0 - rotationArrowOffset, v0 + rotationArrowOffset };
            var rot1 = new List<Double2>() { v1 - rotationArrowOffset, v1 + rotationArrowOffset };

            AddDrawingMarkupLines(rot0, color, markupLineWidth * 1.5);
            AddDrawingMarkupLines(rot1, color, markupLineWidth * 1.5);

            Double2 textPos = (v0 + v1) * 0.5;
            // Uses only the drawing scale, defaulting to 1, and not the 3D fallback that
            // GetDistance has.
            var distance = (Selection.BimDrawing?.Scale ?? 1) * v0.Dist(v1);
            var distanceStr = DistanceToString(distance);
            // Text offset from center of line
            double textOffset = TileProvider.PixelOffsetMapSpace(Double2.Zero, new Double2(7, 0), (int)ZoomLevel).X;

            // Places the label 7 pixels at the current zoom away from the line, on the side
            // opposite the offset vector.
            textPos = textPos - (measureNormal * textOffset);

            // Turns angles in (π/2, 3π/2] by π, so text on a leftward line does not render upside
            // down. Example: 3π/4 becomes 7π/4.
            float angle = (float)lineDir.Angle();
            if (angle <= Math.PI && angle > Math.PI / 2)
            {
                angle += (float)Math.PI;
            }
            else if (angle > Math.PI && angle <= 3 * Math.PI / 2)
            {
                angle -= (float)Math.PI;
            }
            AddDrawingMarkupText(distanceStr, textPos, textOverlay, true, angle);
        }

        void AddDrawingMarkupLinesDebug(List<Double2> vertices, uint color = 0xa6dd, int strokeWidth = 3)
        {
            // Gemotry holder
            var shapeTrianglesDebug = new List<Double2>();

            var initial = vertices.First();
            foreach (var currLine in vertices.Skip(1))
            {
                // Debug lines
                shapeTrianglesDebug.Add(initial);
                shapeTrianglesDebug.Add(currLine);

                initial = currLine;
            }

            drawingMarkups.Add(new PolygonOverlayElement(TileProvider, new List<Double2>(), false, shapeTrianglesDebug)
            {
                StrokeColor = color | 0xaa000000,
                StrokeWidth = strokeWidth
            });
        }


        /// <summary>
        /// True only for finite numbers.
        /// </summary>
        public bool HasValue(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Links with a zero width or height become a 24-segment filled circle at (U, V). The
        /// others become a filled W×H rectangle centered on (U, V). All use one translucent color.
        /// </summary>
        void SetDrawingLinks(List<APP_DrawingLink> links)
        {
            if (renderer == null)
                return;

            lock (rendererView)
            {
                const uint color = 0xaa00a6dd;
                if (drawingLinks != null)
                {
                    RemoveOverlayElement(drawingLinks);
                }
                drawingLinks = new List<OverlayElementBase>();
                foreach (var link in (links ?? new List<APP_DrawingLink>()))
                {
                    if (link.W == 0 || link.H == 0)
                    {
                        // The radius is 15 level-0 pixel sizes halved MaxZoomLevel - 1 times.
                        // Example: PixelSizeLevel0 1 and MaxZoomLevel 5 give 15/16 = 0.9375.
                        double radius = 15 * (TileProvider.PixelSizeLevel0 / Math.Pow(2, TileProvider.MaxZoomLevel - 1));
                        int numSeg = 24;
                        double angleStep = 2.0 * Math.PI / numSeg;

                        // a circle fan, where each circle sector is rendered from 3 vertices
                        Double2[] triangles = new Double2[3 * numSeg];

                        // vertex positions for zero-point circle segment, where angle = 0
                        var prevSegEdge = new Double2(-1, 0);

                        // start index of circle segments
                        for (int seg = 0; seg < numSeg; seg++)
                        {
                            double segAngle = (seg + 1) * angleStep;
                            var currSegEdge = new Double2(-Math.Cos(segAngle), Math.Sin(segAngle));
                            var position = new Double2(link.U, link.V);

                            // vertex for each triangle-vertex
                            triangles[3 * seg] = position;
                            triangles[3 * seg + 1] = prevSegEdge * radius + position;
                            triangles[3 * seg + 2] = currSegEdge * radius + position;

                            prevSegEdge = currSegEdge;
                        }

                        drawingLinks.Add(new PolygonOverlayElement(TileProvider, triangles.ToList(), false, null)
                        {
                            Color = color
                        });
                        continue;
                    }
                    double x = link.U;
                    double y = link.V;
                    double hw = 0.5 * link.W;
                    double hh = 0.5 * link.H;
                    var point1 = new Double2(x - hw, y - hh);
                    var point2 = new Double2(x - hw, y + hh);
                    var point3 = new Double2(x + hw, y + hh);
                    var point4 = new Double2(x + hw, y - hh);
                    // The rectangle is two triangles, (p1, p2, p3) and (p3, p4, p1).
                    drawingLinks.Add(new PolygonOverlayElement(TileProvider,
                        new List<Double2>() { point1, point2, point3, point3, point4, point1 }, false)
                    {
                        Color = color
                    });
                }
                AddOverlayElement(drawingLinks);
                RequestRefresh();
            }
        }

        /// <summary>
        /// The outline is a line list: the eight vertices form four pairs, one per side of the
        /// min/max box.
        /// </summary>
        void SetViewport(Double2 min, Double2 max)
        {
            if (renderer == null)
                return;

            lock (rendererView)
            {
                if (viewport != null)
                    RemoveOverlayElement(viewport);

                List<Double2> vertices = new List<Double2>()
                {
                    min, new Double2(min.X, max.Y),
                    new Double2(min.X, max.Y), max,
                    max, new Double2(max.X, min.Y),
                    new Double2(max.X, min.Y), min
                };
                viewport = new PolygonOverlayElement(TileProvider, new List<Double2>(),
                    false, vertices)
                {
                    StrokeColor = 0xaa00a6dd,
                    StrokeWidth = 2
                };
                AddOverlayElement(viewport);
                RequestRefresh();
            }
        }

        /// <summary>
        /// Thin wrappers that convert between map space and canvas space through the tile renderer.
        /// </summary>
        public Double2 MapToCanvasSpace(Double2 p)
        {
            return tileRender.MapToCanvasSpace(p, -1);
        }

        public Double2 CanvasToMapSpace(Double2 p)
        {
            return tileRender.CanvasToMapSpace(p);
        }
    }
}
