using System.Collections.ObjectModel;
using System.IO;

namespace Common.Models
{
	/// <summary>
	/// A photo taken or picked on the device, which the image editor can draw on. The editor
	/// writes to the Temp paths; the finished image is EditedImagePath.
	/// </summary>
	public class PhotoFile : DocumentFile
	{
		public PhotoFile()
		{
		}

		/// <summary>
		/// A photo whose original, edited image and thumbnail are all the given file.
		/// </summary>
		public PhotoFile(string imagePath)
		{
			OriginalPath = imagePath;
			EditedImagePath = imagePath;
			ThumbnailPath = imagePath;
			IsDeletable = true;
			IsEditable = true;
		}

		public string EditedImagePath { get; set; }

		public string EditedImagePathTemp { get; set; }

		public string ThumbnailImagePathTemp { get; set; }

		/// <summary>
		/// What the user drew on the photo, in the editor's own shape objects.
		/// </summary>
		public ObservableCollection<object> PhotoShapes { get; set; } = new ObservableCollection<object>();

		/// <summary>
		/// The editor's decoded image, kept while editing; null makes it read the file again.
		/// </summary>
		public object LoadedBitmap { get; set; }

		/// <summary>
		/// Drawn on since the last save.
		/// </summary>
		public bool IsEdited { get; set; }

		/// <summary>
		/// Changed since it was attached.
		/// </summary>
		public bool IsChanged { get; set; }

		public override bool IsImage => true;

		public override string FileExtension
		{
			get
			{
				var extension = GetExtension(EditedImagePath);
				return string.IsNullOrEmpty(extension) ? base.FileExtension : extension;
			}
		}

		protected override string LocalFilePath
		{
			get
			{
				if (!string.IsNullOrEmpty(EditedImagePath) && File.Exists(EditedImagePath))
				{
					return EditedImagePath;
				}
				return base.LocalFilePath;
			}
		}

		/// <summary>
		/// A copy; withShapes also copies the drawn shapes into a list of its own.
		/// </summary>
		public PhotoFile Clone(bool withShapes)
		{
			var clone = (PhotoFile)MemberwiseClone();
			clone.PhotoShapes = withShapes ? new ObservableCollection<object>(PhotoShapes ?? new ObservableCollection<object>()) : new ObservableCollection<object>();
			clone.Metadata = Metadata == null ? null : new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(Metadata);
			return clone;
		}
	}
}
