// Stand-in for the tile engine's tile provider (the engine streams and draws the tiles; not rebuilt
// here): the map space of a drawing or street map — its bounds, zoom levels and the conversion
// between map positions and pixels at a zoom level, which the app's overlays and measuring use.
using System;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileDecoding.Coordinates;

namespace TileEngine.TileProvider
{
    public abstract class TileProviderBase
    {
        /// <summary>
        /// Tile edge in pixels.
        /// </summary>
        public int TileSize { get; protected set; } = 256;

        /// <summary>
        /// The most detailed zoom level that has tiles. At level z the map is TileSize * 2^z pixels
        /// across.
        /// </summary>
        public int MaxZoomLevel { get; protected set; }

        /// <summary>
        /// Map units per pixel at zoom level 0.
        /// </summary>
        public double PixelSizeLevel0 { get; protected set; }

        /// <summary>
        /// Lower corner of the map in map space.
        /// </summary>
        public Double2 Min { get; protected set; }

        /// <summary>
        /// Upper corner of the map in map space.
        /// </summary>
        public Double2 Max { get; protected set; }

        /// <summary>
        /// Where a map position lies in the pixels of the whole map at a zoom level.
        /// </summary>
        public virtual Double2 MapToPixel(Double2 mapPosition, double zoomLevel)
        {
            double scale = Math.Pow(2, zoomLevel) / PixelSizeLevel0;
            return new Double2((mapPosition.X - Min.X) * scale, (mapPosition.Y - Min.Y) * scale);
        }

        /// <summary>
        /// The map position at a pixel of the whole map at a zoom level.
        /// </summary>
        public virtual Double2 PixelToMap(Double2 pixel, double zoomLevel)
        {
            double scale = PixelSizeLevel0 / Math.Pow(2, zoomLevel);
            return new Double2(Min.X + pixel.X * scale, Min.Y + pixel.Y * scale);
        }

        /// <summary>
        /// The map-space offset that a pixel offset at the given map position spans at a zoom
        /// level.
        /// </summary>
        public Double2 PixelOffsetMapSpace(Double2 mapPosition, Double2 pixelOffset, int zoomLevel)
        {
            var pixel = MapToPixel(mapPosition, zoomLevel);
            var moved = PixelToMap(new Double2(pixel.X + pixelOffset.X, pixel.Y + pixelOffset.Y), zoomLevel);
            return new Double2(moved.X - mapPosition.X, moved.Y - mapPosition.Y);
        }

        /// <summary>
        /// The pixel offset that a map-space offset at the given map position spans at a zoom
        /// level; the inverse of PixelOffsetMapSpace.
        /// </summary>
        public Double2 GetPixelOffset(Double2 mapPosition, Double2 mapOffset, int zoomLevel)
        {
            var from = MapToPixel(mapPosition, zoomLevel);
            var to = MapToPixel(new Double2(mapPosition.X + mapOffset.X, mapPosition.Y + mapOffset.Y), zoomLevel);
            return new Double2(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Where the engine would fetch a tile.
        /// </summary>
        public abstract string GetTileUrl(TileCoordinate tile);
    }
}
