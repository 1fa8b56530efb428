// Stand-in for the map engine's text-sign overlay (draws labels with the bitmap font; not rebuilt
// here): keeps the signs placed on the map — text, position, colour — and measures them.
using System.Collections.Generic;
using BimServer.Rendering.BitmapFont;
using Calbedex.Shared.Geometry2D;
using Common.BitmapFont;
using TileEngine.TileProvider;

namespace Common.Overlay
{
    public class TextSignOverlayElement : OverlayElementBase
    {
        /// <summary>
        /// Space in pixels around a sign's text.
        /// </summary>
        const int SignPadding = 4;

        readonly TextRenderer font;
        readonly List<TextSign> signs = new List<TextSign>();

        public TextDrawingMode DrawingMode { get; set; } = TextDrawingMode.Default;

        /// <summary>
        /// Size in pixels of the view the signs are drawn in.
        /// </summary>
        public Int2 ViewSize { get; set; } = new Int2(1, 1);

        /// <summary>
        /// Glyph height in pixels.
        /// </summary>
        public float TextSize { get; set; } = TextRenderer.DefaultTextSize;

        /// <summary>
        /// ARGB colour of the text; each sign's colour is its background.
        /// </summary>
        public uint TextColor { get; set; } = 0xff000000;

        public IReadOnlyList<TextSign> Signs => signs;

        public TextSignOverlayElement(TileProviderBase provider, TextRenderer font) : base(provider)
        {
            this.font = font;
        }

        public void AddSign(string text, Double2 position, uint color, bool center = false, float? rotation = null)
        {
            signs.Add(new TextSign { Text = text, Position = position, Color = color, Centered = center, Rotation = rotation });
        }

        /// <summary>
        /// Size in pixels of the text alone.
        /// </summary>
        public Int2 GetTextSize(string text)
        {
            return (font ?? new TextRenderer(null)).MeasureText(text, TextSize);
        }

        /// <summary>
        /// Size in pixels of a sign: its text with padding around it.
        /// </summary>
        public Int2 GetSignTextSize(string text)
        {
            var size = GetTextSize(text);
            return new Int2(size.X + 2 * SignPadding, size.Y + 2 * SignPadding);
        }
    }
}
