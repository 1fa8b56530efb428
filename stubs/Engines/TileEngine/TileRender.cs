// Stand-in for the tile engine's renderer state (streams and draws tiles and overlays; not rebuilt
// here): the map shown — provider, centre, zoom, view size — the overlay elements on it in the
// order they were added, and the conversion between map and canvas (view pixel) positions.
using System;
using System.Collections.Generic;
using System.Linq;
using Calbedex.Shared.Geometry2D;
using Common.Overlay;
using TileEngine.TileProvider;

namespace TileEngine
{
    public class TileRender
    {
        readonly List<OverlayElementBase> overlays = new List<OverlayElementBase>();

        public TileProviderBase TileProvider { get; set; }
        public Double2 Center { get; set; }
        public double ZoomLevel { get; set; }

        /// <summary>
        /// Size of the view in canvas pixels.
        /// </summary>
        public Double2 ViewSize { get; set; }

        public IReadOnlyList<OverlayElementBase> OverlayElements
        {
            get
            {
                lock (overlays)
                {
                    return overlays.ToList();
                }
            }
        }

        /// <summary>
        /// Adds the element on top; an element already shown stays where it is.
        /// </summary>
        public void AddOverlayElement(OverlayElementBase element)
        {
            if (element == null)
                return;
            lock (overlays)
            {
                if (!overlays.Contains(element))
                    overlays.Add(element);
            }
        }

        public void RemoveOverlayElement(OverlayElementBase element)
        {
            if (element == null)
                return;
            lock (overlays)
            {
                overlays.Remove(element);
            }
        }

        /// <param name="zoomLevel">The zoom the canvas is drawn at; -1 for the current one.</param>
        public Double2 MapToCanvasSpace(Double2 mapPosition, double zoomLevel = -1)
        {
            if (TileProvider == null)
                return mapPosition;
            double zoom = zoomLevel < 0 ? ZoomLevel : zoomLevel;
            var pixel = TileProvider.MapToPixel(mapPosition, zoom);
            var center = TileProvider.MapToPixel(Center, zoom);
            return new Double2(pixel.X - center.X + ViewSize.X / 2, pixel.Y - center.Y + ViewSize.Y / 2);
        }

        public Double2 CanvasToMapSpace(Double2 canvasPosition)
        {
            if (TileProvider == null)
                return canvasPosition;
            var center = TileProvider.MapToPixel(Center, ZoomLevel);
            return TileProvider.PixelToMap(new Double2(canvasPosition.X - ViewSize.X / 2 + center.X, canvasPosition.Y - ViewSize.Y / 2 + center.Y), ZoomLevel);
        }

        /// <summary>
        /// A frame: the visible bitmap overlays make their generated meshes.
        /// </summary>
        public void Render()
        {
            foreach (var bitmaps in OverlayElements.OfType<BitmapOverlayElement>().Where(e => e.Visible))
            {
                bitmaps.Render(ToClipSpace, ViewSize);
            }
        }

        Float2 ToClipSpace(Double2 mapPosition)
        {
            var canvas = MapToCanvasSpace(mapPosition);
            double width = Math.Max(ViewSize.X, 1), height = Math.Max(ViewSize.Y, 1);
            return new Float2((float)(canvas.X / width * 2 - 1), (float)(1 - canvas.Y / height * 2));
        }
    }
}
