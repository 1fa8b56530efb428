// Stand-in for the tile engine's street-map provider (the engine streams map tiles; not rebuilt
// here): map positions are latitude (X) and longitude (Y) in degrees, placed with the Web Mercator
// projection the street-map tiles use.
using System;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileDecoding.Coordinates;

namespace TileEngine.TileProvider
{
    public class OpenStreetMapTileProviderLatLong : TileProviderBase
    {
        public enum Type
        {
            Road,
            Satellite
        }

        const double MaxLatitude = 85.05112878;

        public Type MapType { get; private set; }

        public static OpenStreetMapTileProviderLatLong Create(Type type)
        {
            return new OpenStreetMapTileProviderLatLong
            {
                MapType = type,
                TileSize = 256,
                MaxZoomLevel = 19,
                PixelSizeLevel0 = 360.0 / 256,
                Min = new Double2(-MaxLatitude, -180),
                Max = new Double2(MaxLatitude, 180)
            };
        }

        public override Double2 MapToPixel(Double2 mapPosition, double zoomLevel)
        {
            double size = TileSize * Math.Pow(2, zoomLevel);
            double latitude = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, mapPosition.X)) * Math.PI / 180;
            double x = (mapPosition.Y + 180) / 360 * size;
            double y = (1 - Math.Log(Math.Tan(latitude) + 1 / Math.Cos(latitude)) / Math.PI) / 2 * size;
            return new Double2(x, y);
        }

        public override Double2 PixelToMap(Double2 pixel, double zoomLevel)
        {
            double size = TileSize * Math.Pow(2, zoomLevel);
            double longitude = pixel.X / size * 360 - 180;
            double latitude = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * pixel.Y / size))) * 180 / Math.PI;
            return new Double2(latitude, longitude);
        }

        public override string GetTileUrl(TileCoordinate tile)
        {
            return $"https://tile.openstreetmap.org/{tile.Zoom}/{tile.X}/{tile.Y}.png";
        }
    }
}
