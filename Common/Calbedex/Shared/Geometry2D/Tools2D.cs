using System;
using System.Collections.Generic;

namespace Calbedex.Shared.Geometry2D
{
	public static class Tools2D
	{
		const double Epsilon = 1e-12;

		static double Cross(Double2 a, Double2 b) => a.X * b.Y - a.Y * b.X;

		static double Dot(Double2 a, Double2 b) => a.X * b.X + a.Y * b.Y;

		/// <summary>
		/// The signed area (shoelace): positive when the points run counter-clockwise.
		/// </summary>
		public static double Area2D(IList<Double2> polygon)
		{
			double sum = 0;
			for (int i = 0; i < polygon.Count; i++)
				sum += Cross(polygon[i], polygon[(i + 1) % polygon.Count]);
			return sum / 2;
		}

		public static bool IsCounterClockwise(IList<Double2> polygon) => Area2D(polygon) > 0;

		public static double DistanceToLineSegment(Double2 a, Double2 b, Double2 p)
		{
			var ab = b - a;
			var lengthSq = Dot(ab, ab);
			if (lengthSq < Epsilon)
				return p.Dist(a);
			var t = Math.Max(0, Math.Min(1, Dot(p - a, ab) / lengthSq));
			return p.Dist(a + ab * t);
		}

		/// <summary>
		/// Where the line through a1, a2 meets the line through b1, b2; null when they are
		/// parallel.
		/// </summary>
		public static Double2? LineLineIntersection(Double2 a1, Double2 a2, Double2 b1, Double2 b2)
		{
			var r = a2 - a1;
			var s = b2 - b1;
			var denominator = Cross(r, s);
			if (Math.Abs(denominator) < Epsilon)
				return null;
			return a1 + r * (Cross(b1 - a1, s) / denominator);
		}

		/// <summary>
		/// Where segment a1-a2 crosses segment b1-b2; null when they don't cross. Touching at an
		/// end point (as neighbouring edges of a polygon do) does not count as crossing.
		/// </summary>
		public static Double2? LineSegmentLineSegmentIntersection(Double2 a1, Double2 a2, Double2 b1, Double2 b2)
		{
			var r = a2 - a1;
			var s = b2 - b1;
			var denominator = Cross(r, s);
			if (Math.Abs(denominator) < Epsilon)
				return null;
			var t = Cross(b1 - a1, s) / denominator;
			var u = Cross(b1 - a1, r) / denominator;
			const double inside = 1e-9;
			if (t <= inside || t >= 1 - inside || u <= inside || u >= 1 - inside)
				return null;
			return a1 + r * t;
		}
	}
}
