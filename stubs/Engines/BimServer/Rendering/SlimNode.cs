// Stand-in for the engine's scene node (a renderable part of a 3D model; not rebuilt here): one
// building element of a loaded model — its element ID (also its pick colour), unique ID and name.
namespace BimServer.Rendering
{
    public class SlimNode
    {
        public int ElementID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
    }
}
