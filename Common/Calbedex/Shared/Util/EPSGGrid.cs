using System.Collections.Generic;

namespace Calbedex.Shared.Util
{
	/// <summary>
	/// The projection definitions of EPSG codes, as the site's grid file gives them (see
	/// GisTransformHelper.ReadGridFile), with the common codes built in.
	/// </summary>
	public class EPSGGrid
	{
		readonly Dictionary<string, string> _definitions;

		public EPSGGrid(Dictionary<string, string> definitions)
		{
			_definitions = definitions;
		}

		/// <summary>
		/// The definition of a code ("25832" or "EPSG:25832"): from the grid, else a built-in
		/// one, else null.
		/// </summary>
		public static string GetDefinition(EPSGGrid grid, string code)
		{
			code = Normalize(code);
			if (grid != null && grid._definitions.TryGetValue(code, out var definition))
				return definition;
			if (!int.TryParse(code, out var n))
				return null;
			if (n == 4326)
				return "+proj=longlat +datum=WGS84";
			if (n == 4258)
				return "+proj=longlat +ellps=GRS80";
			if (n == 3857)
				return "+proj=merc +a=6378137 +b=6378137 +lat_ts=0 +lon_0=0 +x_0=0 +y_0=0 +k=1";
			if (n > 32600 && n <= 32660)
				return "+proj=utm +zone=" + (n - 32600) + " +datum=WGS84";
			if (n > 32700 && n <= 32760)
				return "+proj=utm +zone=" + (n - 32700) + " +south +datum=WGS84";
			if (n >= 25828 && n <= 25838)
				return "+proj=utm +zone=" + (n - 25800) + " +ellps=GRS80";
			return null;
		}

		public static string Normalize(string code)
		{
			code = (code ?? "").Trim();
			return code.StartsWith("EPSG:", System.StringComparison.OrdinalIgnoreCase) ? code.Substring(5).Trim() : code;
		}
	}
}
