using System.IO;

namespace Common.Caching
{
	/// <summary>
	/// A file held by the DataCache: where it came from, where it lies on disk, and its content.
	/// </summary>
	public class CacheEntry
	{
		public string Url { get; }
		public string LocalPath { get; }

		public CacheEntry(string url, string localFilePath)
		{
			Url = url;
			LocalPath = localFilePath;
		}

		/// <summary>
		/// A new stream over the file, or null when the file is missing.
		/// </summary>
		public MemoryStream Stream => LocalPath != null && File.Exists(LocalPath) ? new MemoryStream(File.ReadAllBytes(LocalPath)) : null;

		public byte[] GetBytes()
		{
			return LocalPath != null && File.Exists(LocalPath) ? File.ReadAllBytes(LocalPath) : null;
		}
	}
}
