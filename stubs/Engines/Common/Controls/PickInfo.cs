// Stand-in for the 3D engine's pick result (a ray hit in the model; not rebuilt here): where the
// ray hit, in render space, and the element hit (0 for none).
using BimServer.Rendering;

namespace Common.Controls
{
    public class PickInfo
    {
        public Float3 Position { get; set; }
        public int ElementID { get; set; }
    }
}
