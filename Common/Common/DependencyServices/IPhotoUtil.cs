using System;
using System.Collections.Generic;
using System.IO;
using Common.Models;
using Common.Utilities;

namespace Common.DependencyServices
{
	/// <summary>
	/// Photos on the platform: files made from image bytes, the photo album and the camera.
	/// </summary>
	public interface IPhotoUtil
	{
		/// <summary>
		/// Stores the image bytes as a new local photo file of the given type.
		/// </summary>
		PhotoFile CreatePhotoFile(byte[] data, FileType type = FileType.JpgImage);

		/// <summary>
		/// A new transparent image of that size in pixels, to draw on (signatures).
		/// </summary>
		PhotoFile CreateTransparentPhotoFile(int width, int height);

		/// <summary>
		/// The image's metadata (EXIF), e.g. "DateTimeOriginal".
		/// </summary>
		List<KeyValuePair<string, string>> GetMetadata(Stream imageStream);

		bool IsCameraAvailableForDevice();

		void ShowPhotoPicker(Action<List<PhotoFile>> picked);

		void Show360PhotoPicker(Action<List<Photo360>> picked);
	}
}
