// Stand-in for the AR camera (the phone's tracked pose; not rebuilt here): where the eye is in the
// model's render space and where it looks. Without tracking it stays where the AR view placed it.
using Calbedex.Shared.Geometry3D;

namespace Common.Ar.Model
{
    public class ARCamera
    {
        public Double3 EyePos { get; set; }
        public Double3 ViewDirection { get; set; } = new Double3(0, 0, 1);

        public Double3 GetViewDirection()
        {
            return ViewDirection;
        }
    }
}
