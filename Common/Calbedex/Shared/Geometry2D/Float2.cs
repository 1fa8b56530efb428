using System;

namespace Calbedex.Shared.Geometry2D
{
	/// <summary>
	/// A 2D point or vector of floats, as the renderers take them.
	/// </summary>
	public struct Float2
	{
		public float X;
		public float Y;

		public Float2(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Turns this vector counter-clockwise by the angle, in radians.
		/// </summary>
		public void Rotate(float angle)
		{
			var cos = (float)Math.Cos(angle);
			var sin = (float)Math.Sin(angle);
			this = new Float2(X * cos - Y * sin, X * sin + Y * cos);
		}

		public static Float2 operator +(Float2 a, Float2 b) => new Float2(a.X + b.X, a.Y + b.Y);
		public static Float2 operator *(Float2 a, float s) => new Float2(a.X * s, a.Y * s);
	}
}
