using System;

namespace Calbedex.Shared.Geometry2D
{
	/// <summary>
	/// An axis-aligned bounding square (rectangle) that grows to hold the points given to it.
	/// </summary>
	public class AABS
	{
		public Double2 Min { get; private set; }
		public Double2 Max { get; private set; }
		public Double2 Size => Max - Min;

		public AABS(Double2 a, Double2 b)
		{
			Min = new Double2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
			Max = new Double2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		public void Update(Double2 p)
		{
			Min = new Double2(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y));
			Max = new Double2(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y));
		}

		public bool Contains(Double2 p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y;
	}
}
