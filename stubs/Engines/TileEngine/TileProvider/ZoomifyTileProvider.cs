// Stand-in for the tile engine's Zoomify provider (the engine streams the drawing's tiles; not
// rebuilt here): reads the drawing's ImageProperties.xml and MapProperties.xml into its map space.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileDecoding.Coordinates;

namespace TileEngine.TileProvider
{
    public class ZoomifyTileProvider : TileProviderBase
    {
        public string BaseUrl { get; private set; }
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }

        /// <summary>
        /// The image is the Zoomify IMAGE_PROPERTIES (WIDTH, HEIGHT, TILESIZE). By default one map
        /// unit is the whole image at zoom level 0 (one tile); MinX, MinY, MaxX and MaxY found in
        /// the map properties, as attributes or elements, set the map bounds instead.
        /// </summary>
        public static ZoomifyTileProvider CreateFromProperties(string baseUrl, XElement mapXML, XElement imageXML)
        {
            var provider = new ZoomifyTileProvider { BaseUrl = baseUrl?.TrimEnd('/') };
            provider.ImageWidth = (int)(Read(imageXML, "WIDTH") ?? throw new FormatException("ImageProperties has no WIDTH"));
            provider.ImageHeight = (int)(Read(imageXML, "HEIGHT") ?? throw new FormatException("ImageProperties has no HEIGHT"));
            provider.TileSize = (int)(Read(imageXML, "TILESIZE") ?? 256);
            if (provider.ImageWidth <= 0 || provider.ImageHeight <= 0 || provider.TileSize <= 0)
                throw new FormatException("ImageProperties has an empty size");

            int longest = Math.Max(provider.ImageWidth, provider.ImageHeight);
            provider.MaxZoomLevel = Math.Max(0, (int)Math.Ceiling(Math.Log(longest / (double)provider.TileSize, 2)));
            double fullSize = provider.TileSize * Math.Pow(2, provider.MaxZoomLevel);

            double? minX = Read(mapXML, "MinX"), minY = Read(mapXML, "MinY"), maxX = Read(mapXML, "MaxX"), maxY = Read(mapXML, "MaxY");
            if (minX.HasValue && minY.HasValue && maxX.HasValue && maxY.HasValue && maxX > minX && maxY > minY)
            {
                provider.Min = new Double2(minX.Value, minY.Value);
                provider.Max = new Double2(maxX.Value, maxY.Value);
                // The image spans the bounds at the most detailed level.
                provider.PixelSizeLevel0 = (maxX.Value - minX.Value) / provider.ImageWidth * Math.Pow(2, provider.MaxZoomLevel);
            }
            else
            {
                provider.Min = new Double2(0, 0);
                provider.Max = new Double2(provider.ImageWidth / fullSize, provider.ImageHeight / fullSize);
                provider.PixelSizeLevel0 = 1.0 / provider.TileSize;
            }
            return provider;
        }

        /// <summary>
        /// A number held by an attribute or element of that name (any case) anywhere in the XML.
        /// </summary>
        static double? Read(XElement xml, string name)
        {
            if (xml == null)
                return null;
            var elements = new[] { xml }.Concat(xml.Descendants());
            string text = elements.SelectMany(e => e.Attributes()).FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value
                ?? elements.FirstOrDefault(e => !e.HasElements && string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : (double?)null;
        }

        /// <summary>
        /// Zoomify numbers tiles from the least detailed level and stores 256 per TileGroup folder.
        /// </summary>
        public override string GetTileUrl(TileCoordinate tile)
        {
            long index = 0;
            for (int level = 0; level < tile.Zoom; level++)
            {
                index += TilesAcross(ImageWidth, level) * TilesAcross(ImageHeight, level);
            }
            index += (long)tile.Y * TilesAcross(ImageWidth, tile.Zoom) + tile.X;
            return $"{BaseUrl}/TileGroup{index / 256}/{tile.Zoom}-{tile.X}-{tile.Y}.jpg";
        }

        long TilesAcross(int imageSize, int level)
        {
            double size = imageSize / Math.Pow(2, MaxZoomLevel - level);
            return (long)Math.Ceiling(size / TileSize);
        }
    }
}
