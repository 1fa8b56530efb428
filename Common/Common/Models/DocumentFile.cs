using System.Collections.Generic;
using System.IO;
using Common.DependencyServices;
using Common.Utilities;

namespace Common.Models
{
	/// <summary>
	/// A file attached to a registration: a local file about to be sent, or one already on the
	/// server (OriginalPath is then its URL, and Data holds its file store upload ID).
	/// </summary>
	public class DocumentFile
	{
		byte[] fileBytes;
		bool fileBytesSet;

		/// <summary>
		/// Where local files made from downloaded or picked bytes are written; the folder is made
		/// when asked for.
		/// </summary>
		public static string DocumentFileTempDirectoryPath
		{
			get
			{
				var path = Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "DocumentFiles");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public string Guid { get; set; } = System.Guid.NewGuid().ToString();

		public string Caption { get; set; }

		/// <summary>
		/// The file itself: a local path or a URL.
		/// </summary>
		public string OriginalPath { get; set; }

		public string ThumbnailPath { get; set; }

		/// <summary>
		/// An icon shown over the thumbnail (e.g. for file store files).
		/// </summary>
		public string OverlayImage { get; set; }

		public bool IsDeletable { get; set; }

		public bool IsEditable { get; set; }

		/// <summary>
		/// The file store upload ID (int) of a file already on the server.
		/// </summary>
		public object Data { get; set; }

		/// <summary>
		/// E.g. "DateTimeOriginal" of a photo.
		/// </summary>
		public List<KeyValuePair<string, string>> Metadata { get; set; }

		/// <summary>
		/// The content. Unless set, it is read from the local file; a remote file gives null.
		/// </summary>
		public byte[] FileBytes
		{
			get
			{
				if (fileBytesSet)
				{
					return fileBytes;
				}
				var path = LocalFilePath;
				return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
			}
			set
			{
				fileBytes = value;
				fileBytesSet = true;
			}
		}

		/// <summary>
		/// The local file the content is read from.
		/// </summary>
		protected virtual string LocalFilePath => IsRemoteFile ? null : OriginalPath;

		public bool IsRemoteFile => IsUrl(OriginalPath);

		public virtual bool IsImage => FileUtilities.GetFileClass(Caption) == FileClass.Image || FileUtilities.GetFileClass(OriginalPath) == FileClass.Image;

		/// <summary>
		/// With the dot, e.g. ".jpg"; empty when there is none.
		/// </summary>
		public virtual string FileExtension
		{
			get
			{
				var extension = GetExtension(OriginalPath);
				return string.IsNullOrEmpty(extension) ? GetExtension(Caption) : extension;
			}
		}

		public string FileExtensionWithoutDot => FileExtension.TrimStart('.');

		protected static bool IsUrl(string path)
		{
			return path != null && (path.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase));
		}

		protected static string GetExtension(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return "";
			}
			return Path.GetExtension(path.Split('?', '#')[0]) ?? "";
		}
	}
}
