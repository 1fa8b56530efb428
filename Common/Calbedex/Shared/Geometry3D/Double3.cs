/*
 * Keeps a point or vector as three public mutable doubles and builds sum, difference, scaling and
 * dot product from them. Length is the root of the dot product with itself, so (3, 4, 0) gives 5.
 */
using System;

namespace Calbedex.Shared.Geometry3D
{
	/// <summary>
	/// A 3D point or vector of doubles. In site coordinates Y is up.
	/// </summary>
	public struct Double3 : IEquatable<Double3>
	{
		public double X;
		public double Y;
		public double Z;

		public Double3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double Length() => Math.Sqrt(Dot(this, this));

		public static double Dot(Double3 a, Double3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

		public static Double3 operator +(Double3 a, Double3 b) => new Double3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Double3 operator -(Double3 a, Double3 b) => new Double3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Double3 operator *(Double3 a, double s) => new Double3(a.X * s, a.Y * s, a.Z * s);
		/// <summary>
		/// Compares each component exactly, so values that differ only by rounding are unequal. A
		/// NaN component makes a value unequal to itself.
		/// </summary>
		public static bool operator ==(Double3 a, Double3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Double3 a, Double3 b) => !(a == b);

		public bool Equals(Double3 other) => this == other;
		public override bool Equals(object obj) => obj is Double3 other && this == other;
		public override int GetHashCode() => HashCode.Combine(X, Y, Z);
		public override string ToString() => FormattableString.Invariant($"({X}, {Y}, {Z})");
	}
}
