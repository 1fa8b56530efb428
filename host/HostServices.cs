using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;

namespace FieldHost
{
	/// <summary>
	/// The other device services the Android head registers, for this machine: the photo library
	/// (360 photos too) and document picker hand over the files the user names with the host's
	/// `pick` command, app settings are kept in memory, and local notifications are recorded.
	/// </summary>
	public class HostPhotoUtil : IPhotoUtil
	{
		public static readonly Queue<string> PickedFiles = new Queue<string>();

		public PhotoFile CreatePhotoFile(byte[] data, FileType type = FileType.JpgImage)
		{
			var path = Path.Combine(new HostFileSystem().CacheFolderPath, Guid.NewGuid() + ".jpg");
			File.WriteAllBytes(path, data);
			return new PhotoFile(path);
		}

		public PhotoFile CreateTransparentPhotoFile(int width, int height) => CreatePhotoFile(new byte[0]);

		public List<KeyValuePair<string, string>> GetMetadata(Stream imageStream) => new List<KeyValuePair<string, string>>();

		public bool IsCameraAvailableForDevice() => false;

		/// <summary>
		/// The picked photo comes with its metadata, as the phone's photo service hands it over (no EXIF here: an empty list).
		/// </summary>
		public void ShowPhotoPicker(Action<List<PhotoFile>> picked) => picked(PickedFiles.Count == 0 ? new List<PhotoFile>() : new List<PhotoFile> { new PhotoFile(PickedFiles.Dequeue()) { Metadata = GetMetadata(Stream.Null) } });

		public void Show360PhotoPicker(Action<List<Photo360>> picked) => picked(PickedFiles.Count == 0 ? new List<Photo360>() : new List<Photo360> { new Photo360 { ImageFilePath = PickedFiles.Dequeue(), CreatedUTC = DateTime.UtcNow } });
	}

	public class HostDocumentPicker : IDocumentPicker
	{
		public void ShowDocumentPicker(Action<string> picked) => picked(HostPhotoUtil.PickedFiles.Count == 0 ? null : HostPhotoUtil.PickedFiles.Dequeue());
	}

	public class HostAppSettings : IAppSettings
	{
		readonly Dictionary<string, bool> _values = new Dictionary<string, bool>();

		public bool GetBool(string key) => _values.TryGetValue(key, out var value) && value;

		public void SetBool(string key, bool value) => _values[key] = value;
	}

	public class HostLocalNotifications : ILocalNotificationService
	{
		public static readonly List<int> Cleared = new List<int>();

		public void ClearScheduledOrDeliveredNotification(int notificationID)
		{
			Cleared.Add(notificationID);
			lock (Common.Models.Notification.Scheduled)
				Common.Models.Notification.Scheduled.Remove(notificationID);
		}
	}
}
