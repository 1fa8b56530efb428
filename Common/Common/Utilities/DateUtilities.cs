using System;
using System.Globalization;

namespace Common.Utilities
{
	/// <summary>
	/// Dates as the server and the photos' metadata write them.
	/// </summary>
	public static class DateUtilities
	{
		const string ExifDateTimeFormat = "yyyy:MM:dd HH:mm:ss";

		/// <summary>
		/// The date in CalbedexUtil.CalbedexDateTimeFormat, e.g. "2024-05-31 14:03:00".
		/// </summary>
		public static string ToCalbedexDateTimeString(this DateTime date)
		{
			return date.ToString(CalbedexUtil.CalbedexDateTimeFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads a date written by ToCalbedexDateTimeString; with isUtc the text is taken as UTC and
		/// the local time is returned. Null when the text is no such date.
		/// </summary>
		public static DateTime? ParseCalbedexDateTimeString(string text, bool isUtc)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			if (!DateTime.TryParseExact(text.Trim(), CalbedexUtil.CalbedexDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
			    !DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return null;
			return isUtc ? DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime() : date;
		}

		/// <summary>
		/// The UTC time of a photo's "DateTimeOriginal" (EXIF, local time of the device; or written
		/// by the app); default(DateTime) when there is none.
		/// </summary>
		public static DateTime ConvertExifDateTimeToDateTimeUTC(this string exifDateTime)
		{
			if (string.IsNullOrWhiteSpace(exifDateTime))
				return default;
			var text = exifDateTime.Trim().TrimEnd('\0');
			if (DateTime.TryParseExact(text, new[] { ExifDateTimeFormat, CalbedexUtil.CalbedexDateTimeFormat }, CultureInfo.InvariantCulture,
				    DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out var date))
				return date;
			return default;
		}
	}
}
