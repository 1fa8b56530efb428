using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Common.Models;

namespace Common.Utilities
{
	public static class FileUtilities
	{
		static readonly Dictionary<string, FileType> Extensions = new Dictionary<string, FileType>(StringComparer.OrdinalIgnoreCase)
		{
			{ "jpg", FileType.JPEG }, { "jpeg", FileType.JPEG }, { "png", FileType.PNG }, { "bmp", FileType.Image },
			{ "heic", FileType.Image }, { "heif", FileType.Image }, { "tif", FileType.Image }, { "tiff", FileType.Image },
			{ "webp", FileType.Image }, { "gif", FileType.GIF },
			{ "mp4", FileType.Video }, { "mov", FileType.Video }, { "m4v", FileType.Video }, { "avi", FileType.Video },
			{ "3gp", FileType.Video }, { "wmv", FileType.Video }, { "mkv", FileType.Video },
			{ "pdf", FileType.PDF },
			{ "ifc", FileType.Image3D }, { "ifczip", FileType.Image3D }, { "b3d", FileType.Image3D }, { "obj", FileType.Image3D },
			{ "e57", FileType.Point3D }, { "las", FileType.Point3D }, { "laz", FileType.Point3D }, { "pts", FileType.Point3D },
			{ "xyz", FileType.Point3D }
		};

		/// <summary>
		/// The type of a file by the extension of its name, path or URL (a query is ignored).
		/// </summary>
		public static FileType GetFileType(string fileName)
		{
			if (string.IsNullOrWhiteSpace(fileName))
				return FileType.None;
			var path = fileName.Split('?', '#')[0];
			return GetFileTypeFromExtension(Path.GetExtension(path));
		}

		/// <summary>
		/// The type for an extension, given with or without the dot.
		/// </summary>
		public static FileType GetFileTypeFromExtension(string extension)
		{
			var key = (extension ?? "").Trim().TrimStart('.');
			return Extensions.TryGetValue(key, out var type) ? type : FileType.None;
		}

		public static FileClass GetFileClass(FileType type)
		{
			switch (type)
			{
				case FileType.Image:
				case FileType.GIF:
					return FileClass.Image;
				case FileType.Video:
					return FileClass.Video;
				case FileType.PDF:
					return FileClass.Document;
				default:
					return FileClass.Unknown;
			}
		}

		public static FileClass GetFileClass(string fileName)
		{
			return GetFileClass(GetFileType(fileName));
		}

		/// <summary>
		/// The file name of the icon shown for the type.
		/// </summary>
		public static string GetFileIcon(FileType type)
		{
			switch (type)
			{
				case FileType.Image:
				case FileType.GIF:
				case FileType.Signature:
				case FileType.ControlPlanRegistrationJpg:
					return "FileTypeImage.png";
				case FileType.Video:
					return "FileTypeVideo.png";
				case FileType.PDF:
					return "FileTypePDF.png";
				case FileType.Image3D:
				case FileType.Point3D:
					return "FileType3D.png";
				default:
					return "FileStoreDocument.png";
			}
		}

		/// <summary>
		/// Lets the user pick photos from the device's album and hands them on as files.
		/// </summary>
		public static void PickPhoto(Action<List<DocumentFile>> picked)
		{
			DependencyServiceFactory.PhotoUtil.ShowPhotoPicker(photos => picked?.Invoke(photos?.Cast<DocumentFile>().ToList() ?? new List<DocumentFile>()));
		}
	}
}
