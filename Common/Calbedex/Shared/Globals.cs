using System.Globalization;

namespace Calbedex.Shared
{
	public static class Globals
	{
		/// <summary>
		/// The number format of stored and transferred text (invariant: '.' decimals).
		/// </summary>
		public static readonly NumberFormatInfo nfi = CultureInfo.InvariantCulture.NumberFormat;
	}
}
