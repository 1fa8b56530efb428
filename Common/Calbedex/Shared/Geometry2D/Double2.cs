using System;

namespace Calbedex.Shared.Geometry2D
{
	/// <summary>
	/// A 2D point or vector of doubles.
	/// </summary>
	public struct Double2 : IEquatable<Double2>
	{
		public double X;
		public double Y;

		public static readonly Double2 Zero = new Double2(0, 0);

		public Double2(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double Length() => Math.Sqrt(X * X + Y * Y);

		public double Dist(Double2 other) => (this - other).Length();

		/// <summary>
		/// The direction's angle from the X axis, in radians (-π..π).
		/// </summary>
		public double Angle() => Math.Atan2(Y, X);

		/// <summary>
		/// Scales this vector to length 1; a zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			this = Normalize(this);
		}

		public static Double2 Normalize(Double2 v)
		{
			var length = v.Length();
			return length > 0 ? v / length : Zero;
		}

		/// <summary>
		/// Turns this vector counter-clockwise by the angle, in radians.
		/// </summary>
		public void Rotate(double angle)
		{
			var cos = Math.Cos(angle);
			var sin = Math.Sin(angle);
			this = new Double2(X * cos - Y * sin, X * sin + Y * cos);
		}

		public static Double2 operator +(Double2 a, Double2 b) => new Double2(a.X + b.X, a.Y + b.Y);
		public static Double2 operator -(Double2 a, Double2 b) => new Double2(a.X - b.X, a.Y - b.Y);
		public static Double2 operator *(Double2 a, double s) => new Double2(a.X * s, a.Y * s);
		public static Double2 operator /(Double2 a, double s) => new Double2(a.X / s, a.Y / s);
		public static bool operator ==(Double2 a, Double2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Double2 a, Double2 b) => !(a == b);

		public bool Equals(Double2 other) => this == other;
		public override bool Equals(object obj) => obj is Double2 other && this == other;
		public override int GetHashCode() => HashCode.Combine(X, Y);
		public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
	}
}
