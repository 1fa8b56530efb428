using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;

namespace Calbedex.Shared.Util
{
	/// <summary>
	/// Converts between site coordinates and WGS84 latitude/longitude through a building's GIS
	/// transform, a string of key=value pairs separated by ';':
	/// epsg (the projected system, e.g. 25832), origin (the easting,northing of the site
	/// origin), rotation (degrees counter-clockwise from east to the site X axis, default 0) and
	/// scale (projected units per site metre, default 1). The site plane is (X, -Z): Y is up
	/// and -Z points the way the site's north does.
	/// </summary>
	public class GisTransformHelper
	{
		const string Wgs84 = "+proj=longlat +datum=WGS84";

		readonly Action<double[], string, string> _reproject;
		readonly Func<string, EPSGGrid> _getGrid;
		readonly string _epsg;
		readonly double _originEast, _originNorth, _cos, _sin, _scale = 1;

		/// <param name="reproject">Reprojects interleaved x,y pairs in place from one definition
		/// to another (geographic ones as longitude,latitude in degrees).</param>
		/// <param name="getGrid">The EPSG grid to look the code up in, or null.</param>
		public GisTransformHelper(string gisTransform, Action<double[], string, string> reproject, Func<string, EPSGGrid> getGrid)
		{
			_reproject = reproject;
			_getGrid = getGrid;
			double rotation = 0;
			foreach (var part in gisTransform.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				var pair = part.Split('=', 2);
				var key = pair[0].Trim().ToLowerInvariant();
				var value = pair.Length > 1 ? pair[1].Trim() : "";
				switch (key)
				{
					case "epsg":
						_epsg = EPSGGrid.Normalize(value);
						break;
					case "origin":
						var xy = value.Split(',');
						_originEast = Number(xy[0]);
						_originNorth = Number(xy[1]);
						break;
					case "rotation":
						rotation = Number(value) * Math.PI / 180;
						break;
					case "scale":
						_scale = Number(value);
						break;
				}
			}
			if (string.IsNullOrEmpty(_epsg))
				throw new FormatException("The GIS transform names no EPSG code: " + gisTransform);
			_cos = Math.Cos(rotation);
			_sin = Math.Sin(rotation);
		}

		static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

		string Definition => EPSGGrid.GetDefinition(_getGrid?.Invoke(_epsg), _epsg)
			?? throw new InvalidOperationException("Unknown EPSG code " + _epsg);

		/// <summary>
		/// Latitude in X, longitude in Y, in degrees.
		/// </summary>
		public Double2 WorldToLatLong(Double3 world)
		{
			double x = world.X, y = -world.Z;
			var point = new[]
			{
				_originEast + _scale * (x * _cos - y * _sin),
				_originNorth + _scale * (x * _sin + y * _cos)
			};
			_reproject(point, Definition, Wgs84);
			return new Double2(point[1], point[0]);
		}

		public Double3 LatLongToWorld(Double2 latitudeLongitude) => LatLongToWorld(latitudeLongitude.X, latitudeLongitude.Y);

		/// <summary>
		/// The site point at ground level (Y = 0) under the latitude and longitude.
		/// </summary>
		public Double3 LatLongToWorld(double latitude, double longitude)
		{
			var point = new[] { longitude, latitude };
			_reproject(point, Wgs84, Definition);
			double east = (point[0] - _originEast) / _scale, north = (point[1] - _originNorth) / _scale;
			double x = east * _cos + north * _sin, y = -east * _sin + north * _cos;
			return new Double3(x, 0, -y);
		}

		/// <summary>
		/// Reads the site's grid file: one EPSG code a line, then ';' or a tab, then its
		/// projection definition ("25832;+proj=utm +zone=32 +ellps=GRS80"). Blank lines and lines
		/// starting with '#' are skipped.
		/// </summary>
		public static EPSGGrid ReadGridFile(byte[] bytes)
		{
			var definitions = new Dictionary<string, string>();
			using (var reader = new StreamReader(new MemoryStream(bytes)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
						continue;
					var split = line.IndexOfAny(new[] { ';', '\t' });
					if (split > 0)
						definitions[EPSGGrid.Normalize(line.Substring(0, split))] = line.Substring(split + 1).Trim();
				}
			}
			return new EPSGGrid(definitions);
		}
	}
}
