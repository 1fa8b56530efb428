// Stand-in for the engine's bitmap-font integer size (part of the text renderer; not rebuilt here):
// a width and height in pixels.
namespace BimServer.Rendering.BitmapFont
{
    public struct Int2
    {
        public int X;
        public int Y;

        public Int2(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
