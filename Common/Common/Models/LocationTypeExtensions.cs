namespace Common.Models
{
	public static class LocationTypeExtensions
	{
		/// <summary>
		/// The server's location type code: 2, 3, 4 or 5, or 0 for any other type.
		/// </summary>
		public static int ToLocationType(this LocationType type) => IsServerType((int)type) ? (int)type : 0;

		/// <summary>
		/// The type of a server location type code; a missing or unknown code gives None.
		/// </summary>
		public static LocationType ToLocationType(this int? code) => code.HasValue && IsServerType(code.Value) ? (LocationType)code.Value : LocationType.None;

		static bool IsServerType(int code) => code >= 2 && code <= 5;
	}
}
