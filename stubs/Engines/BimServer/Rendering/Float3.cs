// Stand-in for the engine's render-space vector (positions the 3D renderer works in; not rebuilt
// here): three floats, turned into a model-space Double3 when the app stores them.
using Calbedex.Shared.Geometry3D;

namespace BimServer.Rendering
{
    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Double3 ToDouble3()
        {
            return new Double3(X, Y, Z);
        }
    }
}
