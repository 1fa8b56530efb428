using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileProvider;

namespace Common.Utilities.Snapping
{
	/// <summary>
	/// The points of a drawing that a measuring cursor snaps to (line ends, corners). The snap
	/// file is gzip-compressed text holding the points' drawing coordinates as numbers in x y
	/// order, separated by white space or commas.
	/// </summary>
	public class SnapLookup
	{
		readonly List<Double2> _points;
		float _pixelRadius = 0.5f;
		double _mapRadius;

		SnapLookup(List<Double2> points)
		{
			_points = points;
		}

		/// <summary>
		/// Reads a snap file; null when there is none.
		/// </summary>
		public static SnapLookup GetSnapLookup(Stream snapFile)
		{
			if (snapFile == null)
				return null;
			string text;
			using (var gzip = new GZipStream(snapFile, CompressionMode.Decompress))
			using (var reader = new StreamReader(gzip))
				text = reader.ReadToEnd();
			var numbers = Regex.Split(text.Trim(), @"[\s,]+");
			var points = new List<Double2>();
			for (int i = 0; i + 1 < numbers.Length; i += 2)
				points.Add(new Double2(double.Parse(numbers[i], CultureInfo.InvariantCulture), double.Parse(numbers[i + 1], CultureInfo.InvariantCulture)));
			return new SnapLookup(points);
		}

		/// <summary>
		/// How near, in pixels of the tile grid at the current zoom level, the cursor must come
		/// to snap.
		/// </summary>
		public void SetSnapPixelRadius(float pixels)
		{
			_pixelRadius = pixels;
		}

		/// <summary>
		/// Turns the pixel radius into drawing units for the zoom level shown.
		/// </summary>
		public void UpdateSnapMapRadius(TileProviderBase provider, double zoomLevel)
		{
			_mapRadius = provider.PixelOffsetMapSpace(Double2.Zero, new Double2(_pixelRadius, 0), (int)zoomLevel).X;
		}

		/// <summary>
		/// The nearest snap point or extra point within the radius of the point; null when none
		/// is that near.
		/// </summary>
		public Double2? GetSnappingPoint(Double2 point, List<Double2> extraPoints)
		{
			Double2? best = null;
			var bestDistance = System.Math.Abs(_mapRadius);
			foreach (var list in new[] { _points, extraPoints ?? new List<Double2>() })
				foreach (var candidate in list)
				{
					var distance = candidate.Dist(point);
					if (distance <= bestDistance)
					{
						best = candidate;
						bestDistance = distance;
					}
				}
			return best;
		}
	}
}
