using Common.Utilities;

namespace Common.DependencyServices
{
	public static class PhotoUtil
	{
		/// <summary>
		/// Whether photos taken in the app are also saved to the device's photo album.
		/// </summary>
		public static bool AutoSaveToAlbumEnabled
		{
			get => AppSettings.GetBoolean(nameof(AutoSaveToAlbumEnabled));
			set => AppSettings.SetBoolean(nameof(AutoSaveToAlbumEnabled), value);
		}
	}
}
