// Stand-in for the engine's bitmap-font text renderer (draws text with the GPU; not rebuilt here):
// measures text as a fixed-width font would, so layout code that sizes labels gets sizes.
using System;
using System.Linq;
using Common.DependencyServices;
using BimServer.Rendering.BitmapFont;

namespace Common.BitmapFont
{
    public class TextRenderer
    {
        /// <summary>
        /// Glyph height in pixels when no size is given.
        /// </summary>
        public const float DefaultTextSize = 14;

        /// <summary>
        /// Width of a glyph relative to its height.
        /// </summary>
        const float GlyphAspect = 0.6f;

        public IRenderer Renderer { get; }

        public TextRenderer(IRenderer renderer)
        {
            Renderer = renderer;
        }

        /// <summary>
        /// Size of the text in pixels: the longest line's glyphs wide, one glyph height per line.
        /// </summary>
        public Int2 MeasureText(string text, float textSize = DefaultTextSize)
        {
            var lines = (text ?? "").Split('\n');
            int longest = lines.Max(l => l.Length);
            return new Int2((int)Math.Ceiling(longest * textSize * GlyphAspect), (int)Math.Ceiling(lines.Length * textSize));
        }
    }
}
