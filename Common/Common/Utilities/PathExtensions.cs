using System;
using System.IO;
using System.Linq;

namespace Common.Utilities
{
	public static class PathExtensions
	{
		/// <summary>
		/// The name with the characters a file name may not hold replaced by '_'.
		/// </summary>
		public static string SanitizePath(this string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
			return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
		}

		/// <summary>
		/// A "file://" URL as a plain path; other texts stay as they are.
		/// </summary>
		public static string RemoveFileProtocol(this string url)
		{
			const string protocol = "file://";
			if (url != null && url.StartsWith(protocol, StringComparison.OrdinalIgnoreCase))
				return Uri.UnescapeDataString(url.Substring(protocol.Length));
			return url;
		}

		/// <summary>
		/// Whether the text is a path on this device rather than a web address.
		/// </summary>
		public static bool IsLocalPath(this string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return false;
			if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return true;
			if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && !uri.IsFile)
				return false;
			return Path.IsPathRooted(path);
		}
	
		/// <summary>
		/// Whether the link is a file on this device (e.g. a file shared to the app) rather than a web address.
		/// </summary>
		public static bool IsFile(this string url)
		{
			return IsLocalPath(url);
		}
	}
}
