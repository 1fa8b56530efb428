using System;
using System.IO;
using Common.DependencyServices;

namespace Common.Models
{
	/// <summary>
	/// A 360 photo on the device: the image file and when it was taken.
	/// </summary>
	public class Photo360
	{
		public string ImageFilePath { get; set; }
		public DateTime CreatedUTC { get; set; }

		/// <summary>
		/// Writes the image to a new .jpg file in the cache folder and returns its path, so
		/// viewers that go by extension can open it.
		/// </summary>
		public static string CreateTemporary360PhotoFile(byte[] imageBytes)
		{
			var path = NewTemporaryPath();
			DependencyServiceFactory.FileSystem.WriteAllBytes(path, imageBytes ?? new byte[0]);
			return path;
		}

		/// <summary>
		/// Copies the image at sourcePath to a new .jpg file in the cache folder and returns its path.
		/// </summary>
		public static string CreateTemporary360PhotoFile(string sourcePath)
		{
			var path = NewTemporaryPath();
			DependencyServiceFactory.FileSystem.CopyFile(sourcePath, path, true);
			return path;
		}

		private static string NewTemporaryPath()
		{
			var fs = DependencyServiceFactory.FileSystem;
			var folder = Path.Combine(fs.CacheFolderPath, "Photo360");
			if (!fs.DirectoryExists(folder))
				fs.CreateDirectory(folder);
			return Path.Combine(folder, Guid.NewGuid().ToString("N") + ".jpg");
		}
	}
}
