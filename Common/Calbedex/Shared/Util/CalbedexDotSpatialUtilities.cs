/*
 * Converts arrays of planar or geographic coordinates between two systems given as proj-style
 * text. Each definition is parsed into a case-insensitive key/value map, and UTM is rewritten into
 * its transverse Mercator parameters. Every point then passes through longitude/latitude: Inverse
 * takes it out of the source system and Forward puts it into the target. The formulas read all
 * their parameters, the ellipsoid included, from that map each time they run. Nothing else is
 * kept, so calls share no state and need no order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calbedex.Shared.Util
{
	/// <summary>
	/// Reprojection between coordinate systems given as proj-style definitions
	/// ("+proj=utm +zone=32 +ellps=GRS80"). Handles longlat, tmerc, utm and merc on the WGS84,
	/// GRS80, intl and bessel ellipsoids (or +a with +b or +rf); datum shifts are not applied.
	/// </summary>
	public static class CalbedexDotSpatialUtilities
	{
		const double Deg = Math.PI / 180;

		/// <summary>
		/// Reprojects interleaved x,y pairs in place; geographic systems hold longitude,latitude
		/// in degrees.
		/// </summary>
		public static void ReprojectPoints(double[] xy, string from, string to)
		{
			// Both definitions are parsed before any point is touched. A bad definition, a bad
			// number in one, or an unsupported projection throws before the first pair is written
			// back. The loop steps over pairs, so with an odd length the last lone value is left
			// as it was.
			var source = Parse(from);
			var target = Parse(to);
			for (int i = 0; i + 1 < xy.Length; i += 2)
			{
				var (lon, lat) = Inverse(source, xy[i], xy[i + 1]);
				(xy[i], xy[i + 1]) = Forward(target, lon, lat);
			}
		}

		/// <summary>
		/// Splits on spaces, drops a leading plus and cuts each token at its first equals sign. A
		/// bare flag such as "+south" is stored with an empty value, and a key given twice keeps
		/// its last value. Keys match in any case but values do not, so "proj" is compared exactly
		/// later on. A null definition counts as empty and fails the proj check.
		/// </summary>
		static Dictionary<string, string> Parse(string definition)
		{
			var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var token in (definition ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				var pair = token.TrimStart('+').Split('=', 2);
				p[pair[0]] = pair.Length > 1 ? pair[1] : "";
			}
			if (!p.ContainsKey("proj"))
				throw new ArgumentException("Not a projection definition: " + definition);
			// Overwrites any lon_0, k_0, x_0 or y_0 given. For zone 32, lon_0 = 32 · 6 − 183 = 9,
			// and +south adds a false northing of 10000000. A missing or non-numeric zone throws.
			if (p["proj"] == "utm")
			{
				var zone = int.Parse(p["zone"], CultureInfo.InvariantCulture);
				p["proj"] = "tmerc";
				p["lon_0"] = (zone * 6 - 183).ToString(CultureInfo.InvariantCulture);
				p["k_0"] = "0.9996";
				p["x_0"] = "500000";
				p["y_0"] = p.ContainsKey("south") ? "10000000" : "0";
			}
			return p;
		}

		/// <summary>
		/// A missing key gives the fallback. A present one is parsed with the invariant culture, so
		/// a non-number, an empty flag value included, throws.
		/// </summary>
		static double Get(Dictionary<string, string> p, string key, double fallback = 0) =>
			p.TryGetValue(key, out var s) ? double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : fallback;

		/// <summary>
		/// Semi-major axis and first eccentricity squared.
		/// </summary>
		static (double a, double es) Ellipsoid(Dictionary<string, string> p)
		{
			// An explicit a overrides any ellps or datum name. With b, es = 1 − b²/a². With rf, es
			// = f(2 − f) where f = 1/rf. With neither, rf falls back to infinity, so f and es are
			// 0 and the shape is a sphere of radius a.
			if (p.ContainsKey("a"))
			{
				var a = Get(p, "a");
				if (p.ContainsKey("b"))
				{
					var b = Get(p, "b");
					return (a, 1 - b * b / (a * a));
				}
				var f = 1 / Get(p, "rf", double.PositiveInfinity);
				return (a, f * (2 - f));
			}
			// An ellps name wins over a datum name. No name, or one not listed, gives WGS84.
			p.TryGetValue("ellps", out var name);
			if (name == null)
				p.TryGetValue("datum", out name);
			switch ((name ?? "WGS84").ToUpperInvariant())
			{
				case "GRS80": return (6378137, Flattening(298.257222101));
				case "INTL": return (6378388, Flattening(297));
				case "BESSEL": return (6377397.155, Flattening(299.1528128));
				default: return (6378137, Flattening(298.257223563));
			}
		}

		/// <summary>
		/// Takes the inverse flattening and returns es = f(2 − f) with f = 1/rf.
		/// </summary>
		static double Flattening(double rf) => (2 - 1 / rf) / rf;

		/// <summary>
		/// Uses k_0 first, then k, then 1.
		/// </summary>
		static double K0(Dictionary<string, string> p) => Get(p, "k_0", Get(p, "k", 1));

		static (double lon, double lat) Inverse(Dictionary<string, string> p, double x, double y)
		{
			switch (p["proj"])
			{
				case "longlat":
				case "latlong":
					return (x, y);
				case "tmerc":
					return TransverseMercatorInverse(p, x, y);
				case "merc":
					return MercatorInverse(p, x, y);
				default:
					throw new NotSupportedException("Projection " + p["proj"]);
			}
		}

		static (double x, double y) Forward(Dictionary<string, string> p, double lon, double lat)
		{
			switch (p["proj"])
			{
				case "longlat":
				case "latlong":
					return (lon, lat);
				case "tmerc":
					return TransverseMercatorForward(p, lon, lat);
				case "merc":
					return MercatorForward(p, lon, lat);
				default:
					throw new NotSupportedException("Projection " + p["proj"]);
			}
		}

		/// <summary>
		/// Meridian arc length from the equator to latitude phi.
		/// </summary>
		static double Meridian(double a, double es, double phi)
		{
			double e4 = es * es, e6 = e4 * es;
			return a * ((1 - es / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
				- (3 * es / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
				+ (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
				- 35 * e6 / 3072 * Math.Sin(6 * phi));
		}

		/// <summary>
		/// The longitude is taken from lon_0 and the meridian arc is measured from lat_0; x_0 and
		/// y_0 are added last. For a point on the central meridian, lam and A are 0, leaving x =
		/// x_0 and y = k0 · m + y_0. In UTM zone 32 at longitude 9, latitude 0, this gives (500000,
		/// 0).
		/// </summary>
		static (double x, double y) TransverseMercatorForward(Dictionary<string, string> p, double lon, double lat)
		{
			var (a, es) = Ellipsoid(p);
			double k0 = K0(p), eps = es / (1 - es);
			double phi = lat * Deg, lam = (lon - Get(p, "lon_0")) * Deg;
			double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
			double n = a / Math.Sqrt(1 - es * sin * sin);
			double t = tan * tan, c = eps * cos * cos, A = lam * cos;
			double m = Meridian(a, es, phi) - Meridian(a, es, Get(p, "lat_0") * Deg);
			double x = k0 * n * (A + (1 - t + c) * Math.Pow(A, 3) / 6
				+ (5 - 18 * t + t * t + 72 * c - 58 * eps) * Math.Pow(A, 5) / 120);
			double y = k0 * (m + n * tan * (A * A / 2 + (5 - t + 9 * c + 4 * c * c) * Math.Pow(A, 4) / 24
				+ (61 - 58 * t + t * t + 600 * c - 330 * eps) * Math.Pow(A, 6) / 720));
			return (x + Get(p, "x_0"), y + Get(p, "y_0"));
		}

		static (double lon, double lat) TransverseMercatorInverse(Dictionary<string, string> p, double x, double y)
		{
			var (a, es) = Ellipsoid(p);
			double k0 = K0(p), eps = es / (1 - es);
			// Undoes Forward's northing: removes y_0 and the scale, then adds back the arc up to
			// lat_0, giving the arc from the equator.
			double m = Meridian(a, es, Get(p, "lat_0") * Deg) + (y - Get(p, "y_0")) / k0;
			double mu = m / (a * (1 - es / 4 - 3 * es * es / 64 - 5 * es * es * es / 256));
			double e1 = (1 - Math.Sqrt(1 - es)) / (1 + Math.Sqrt(1 - es));
			// phi1 is the latitude whose meridian arc equals m, found by a series in e1 from mu.
			// The terms in d, the scaled distance from the central meridian, then correct it into
			// latitude and longitude.
			double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
				+ (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
				+ 151 * Math.Pow(e1, 3) / 96 * Math.Sin(6 * mu)
				+ 1097 * Math.Pow(e1, 4) / 512 * Math.Sin(8 * mu);
			double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
			double c = eps * cos * cos, t = tan * tan;
			double n = a / Math.Sqrt(1 - es * sin * sin);
			double r = a * (1 - es) / Math.Pow(1 - es * sin * sin, 1.5);
			double d = (x - Get(p, "x_0")) / (n * k0);
			double phi = phi1 - n * tan / r * (d * d / 2
				- (5 + 3 * t + 10 * c - 4 * c * c - 9 * eps) * Math.Pow(d, 4) / 24
				+ (61 + 90 * t + 298 * c + 45 * t * t - 252 * eps - 3 * c * c) * Math.Pow(d, 6) / 720);
			double lam = (d - (1 + 2 * t + c) * Math.Pow(d, 3) / 6
				+ (5 - 2 * c + 28 * t - 3 * c * c + 8 * eps + 24 * t * t) * Math.Pow(d, 5) / 120) / cos;
			return (Get(p, "lon_0") + lam / Deg, phi / Deg);
		}

		/// <summary>
		/// With lat_ts, the scale is cos φ over √(1 − es sin²φ) at that latitude, which is 1 for
		/// lat_ts = 0. Without it, k_0 or k is used, defaulting to 1.
		/// </summary>
		static double MercatorScale(Dictionary<string, string> p, double es)
		{
			if (!p.ContainsKey("lat_ts"))
				return K0(p);
			var phi = Get(p, "lat_ts") * Deg;
			return Math.Cos(phi) / Math.Sqrt(1 - es * Math.Sin(phi) * Math.Sin(phi));
		}

		static (double x, double y) MercatorForward(Dictionary<string, string> p, double lon, double lat)
		{
			var (a, es) = Ellipsoid(p);
			double e = Math.Sqrt(es), k = MercatorScale(p, es), phi = lat * Deg, sin = Math.Sin(phi);
			double x = a * k * (lon - Get(p, "lon_0")) * Deg;
			// With es = 0 the correction factor is 1, and y reduces to a · k · ln tan(π/4 + φ/2).
			double y = a * k * Math.Log(Math.Tan(Math.PI / 4 + phi / 2) * Math.Pow((1 - e * sin) / (1 + e * sin), e / 2));
			return (x + Get(p, "x_0"), y + Get(p, "y_0"));
		}

		static (double lon, double lat) MercatorInverse(Dictionary<string, string> p, double x, double y)
		{
			var (a, es) = Ellipsoid(p);
			double e = Math.Sqrt(es), k = MercatorScale(p, es);
			// Recovers t from y and starts from the spherical latitude. It refines until two
			// passes differ by less than 1e-12 rad or 15 passes are done. With es = 0 the first
			// pass already matches.
			double t = Math.Exp(-(y - Get(p, "y_0")) / (a * k));
			double phi = Math.PI / 2 - 2 * Math.Atan(t);
			for (int i = 0; i < 15; i++)
			{
				var sin = Math.Sin(phi);
				var next = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - e * sin) / (1 + e * sin), e / 2));
				if (Math.Abs(next - phi) < 1e-12)
				{
					phi = next;
					break;
				}
				phi = next;
			}
			// Longitude is linear in x, so it needs no iteration.
			return (Get(p, "lon_0") + (x - Get(p, "x_0")) / (a * k) / Deg, phi / Deg);
		}
	}
}
