using System.Globalization;

namespace Calbedex.Shared.Util
{
	public static class UnitConversions
	{
		const double FeetPerMetre = 3.280839895;

		/// <summary>
		/// A distance in metres as text, in metres or (not metric) in feet, e.g. "12.35 m" or
		/// "40.52 ft".
		/// </summary>
		public static string FormatDistance(bool metric, double metres, string format)
		{
			return metric
				? metres.ToString(format, CultureInfo.CurrentCulture) + " m"
				: (metres * FeetPerMetre).ToString(format, CultureInfo.CurrentCulture) + " ft";
		}
	}
}
