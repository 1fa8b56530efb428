// Stand-in for the tile engine's tile address (the engine fetches and decodes tiles; not rebuilt
// here): which tile of a zoom level, as the providers name it in their tile URLs.
namespace TileEngine.TileDecoding.Coordinates
{
    public struct TileCoordinate
    {
        public int X;
        public int Y;
        public int Zoom;

        public TileCoordinate(int x, int y, int zoom)
        {
            X = x;
            Y = y;
            Zoom = zoom;
        }
    }
}
