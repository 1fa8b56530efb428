// Stand-in for the map engine's polygon overlay (fills and strokes shapes with the renderer; not
// rebuilt here): keeps the shape's vertices, stroke segments and colours, and answers whether a map
// position lies inside it.
using System.Collections.Generic;
using System.Linq;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileProvider;

namespace Common.Overlay
{
    public class PolygonOverlayElement : OverlayElementBase
    {
        /// <summary>
        /// The fill: a closed outline when IsOutline, otherwise a flat triangle list (three
        /// vertices a triangle).
        /// </summary>
        public IReadOnlyList<Double2> Vertices { get; }

        public bool IsOutline { get; }

        /// <summary>
        /// Line segments as start/end pairs.
        /// </summary>
        public IReadOnlyList<Double2> StrokeVertices { get; }

        /// <summary>
        /// ARGB fill colour, or null for no fill.
        /// </summary>
        public uint? Color { get; set; }

        /// <summary>
        /// ARGB stroke colour, or null for no stroke.
        /// </summary>
        public uint? StrokeColor { get; set; }

        /// <summary>
        /// Stroke width in pixels.
        /// </summary>
        public float StrokeWidth { get; set; } = 1;

        public AABS MapSpaceBoundingBox { get; }

        /// <param name="vertices">Triangles, or an outline when triangulate is set.</param>
        /// <param name="triangulate">Whether the vertices are an outline to be filled.</param>
        /// <param name="strokeVertices">Line segments as start/end pairs.</param>
        public PolygonOverlayElement(TileProviderBase provider, List<Double2> vertices, bool triangulate = false, List<Double2> strokeVertices = null)
            : base(provider)
        {
            Vertices = (vertices ?? new List<Double2>()).ToList();
            IsOutline = triangulate;
            StrokeVertices = (strokeVertices ?? new List<Double2>()).ToList();

            var all = Vertices.Concat(StrokeVertices).ToList();
            var min = all.Count == 0 ? new Double2(0, 0) : new Double2(all.Min(v => v.X), all.Min(v => v.Y));
            var max = all.Count == 0 ? new Double2(0, 0) : new Double2(all.Max(v => v.X), all.Max(v => v.Y));
            MapSpaceBoundingBox = new AABS(min, max);
        }

        /// <summary>
        /// Whether the map position lies in the fill. The pixel scale matters only for hits on
        /// strokes, which the app does not test.
        /// </summary>
        public bool ContainsPoint(Double2 point, double pixelScale)
        {
            if (IsOutline)
                return Vertices.Count >= 3 && InOutline(point);
            for (int i = 0; i + 2 < Vertices.Count; i += 3)
            {
                if (InTriangle(point, Vertices[i], Vertices[i + 1], Vertices[i + 2]))
                    return true;
            }
            return false;
        }

        bool InOutline(Double2 p)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                Double2 a = Vertices[i], b = Vertices[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        static bool InTriangle(Double2 p, Double2 a, Double2 b, Double2 c)
        {
            // A triangle without area holds no point.
            if (Cross(a, b, c) == 0)
                return false;
            double d1 = Cross(p, a, b), d2 = Cross(p, b, c), d3 = Cross(p, c, a);
            bool negative = d1 < 0 || d2 < 0 || d3 < 0;
            bool positive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(negative && positive);
        }

        static double Cross(Double2 p, Double2 a, Double2 b)
        {
            return (p.X - b.X) * (a.Y - b.Y) - (a.X - b.X) * (p.Y - b.Y);
        }
    }
}
