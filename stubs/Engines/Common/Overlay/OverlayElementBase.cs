// Stand-in for the map engine's overlay element (drawn over the tiles by the renderer; not rebuilt
// here): what every element placed on a map keeps — the map it belongs to and whether it shows.
using TileEngine.TileProvider;

namespace Common.Overlay
{
    public abstract class OverlayElementBase
    {
        /// <summary>
        /// The map space the element's positions are in.
        /// </summary>
        public TileProviderBase provider;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Whether the element grows with the zoom (map-sized) instead of keeping its pixel size.
        /// </summary>
        public bool ScaleWithZoom { get; set; }

        protected OverlayElementBase(TileProviderBase provider)
        {
            this.provider = provider;
        }
    }
}
