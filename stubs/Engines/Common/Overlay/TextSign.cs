// Stand-in for one sign of the map engine's text overlay (not rebuilt here): its text, where it
// points, its colour, and how it is laid out.
using Calbedex.Shared.Geometry2D;

namespace Common.Overlay
{
    public class TextSign
    {
        public string Text { get; set; }
        public Double2 Position { get; set; }

        /// <summary>
        /// ARGB colour.
        /// </summary>
        public uint Color { get; set; }

        /// <summary>
        /// Whether the text is centred on the position instead of pointing at it.
        /// </summary>
        public bool Centered { get; set; }

        /// <summary>
        /// Angle of the text in radians, or null for level text.
        /// </summary>
        public float? Rotation { get; set; }
    }
}
