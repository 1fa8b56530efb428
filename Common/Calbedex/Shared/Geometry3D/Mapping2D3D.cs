using System;
using BIMProxy;
using Calbedex.Shared.Geometry2D;

namespace Calbedex.Shared.Geometry3D
{
	/// <summary>
	/// Maps between 2D drawing (u, v) coordinates and 3D site coordinates through a plane:
	/// p = Origin + u * UVec + v * VVec. A 3D point off the plane maps to its projection.
	/// </summary>
	public class Mapping2D3D
	{
		public Double3 Origin { get; }
		public Double3 UVec { get; }
		public Double3 VVec { get; }

		public Mapping2D3D(ViewUVTransformation transformation)
		{
			Origin = ToDouble3(transformation.Origin);
			UVec = ToDouble3(transformation.UVec);
			VVec = ToDouble3(transformation.VVec);
		}

		static Double3 ToDouble3(ViewUVTransformationVec3 v) => v == null ? default(Double3) : new Double3(v.X, v.Y, v.Z);

		public Double3 To3D(Double2 p) => Origin + UVec * p.X + VVec * p.Y;

		public Double2 To2D(Double3 p) => InPlane(p - Origin);

		/// <summary>
		/// The direction's angle in the drawing, in radians counter-clockwise from the U axis.
		/// </summary>
		public double To2DHeading(Double3 direction)
		{
			var d = InPlane(direction);
			return Math.Atan2(d.Y, d.X);
		}

		/// <summary>
		/// The (u, v) whose u * UVec + v * VVec is nearest to d (least squares, so the axes need
		/// not be unit length or at right angles).
		/// </summary>
		Double2 InPlane(Double3 d)
		{
			double uu = Double3.Dot(UVec, UVec), uv = Double3.Dot(UVec, VVec), vv = Double3.Dot(VVec, VVec);
			double du = Double3.Dot(d, UVec), dv = Double3.Dot(d, VVec);
			double det = uu * vv - uv * uv;
			if (Math.Abs(det) < 1e-18)
				return new Double2(uu > 0 ? du / uu : 0, vv > 0 ? dv / vv : 0);
			return new Double2((du * vv - dv * uv) / det, (dv * uu - du * uv) / det);
		}
	}
}
