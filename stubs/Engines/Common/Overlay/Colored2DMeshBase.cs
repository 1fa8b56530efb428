// Stand-in for the engine's 2D mesh (drawn by the renderer; not rebuilt here): the data of a mesh
// that generated overlay bitmaps hand back, kept as given.
namespace Common.Overlay
{
    public abstract class Colored2DMeshBase
    {
        public enum PrimitiveTopology
        {
            TriangleList,
            LineList
        }

        public PrimitiveTopology Topology { get; set; }

        /// <summary>
        /// ARGB colour the mesh is tinted with.
        /// </summary>
        public uint Color { get; set; }
    }
}
