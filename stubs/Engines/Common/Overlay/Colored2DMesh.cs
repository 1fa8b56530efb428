// Stand-in for the engine's textured 2D mesh (drawn by the renderer; not rebuilt here): triangles in
// clip space with an optional texture and its coordinates.
using Calbedex.Shared.Geometry2D;
using Common.Resources;

namespace Common.Overlay
{
    public class Colored2DMesh : Colored2DMeshBase
    {
        public Float2[] TriangleVertices { get; set; }
        public Texture Texture { get; set; }
        public Float2[] TextureCoords { get; set; }
    }
}
