namespace Common.Models
{
	/// <summary>
	/// What the app keeps about itself across users, in the settings file AppData.json.
	/// </summary>
	public static class AppData
	{
		/// <summary>The app version that last ran, to find out when an update was installed.</summary>
		public static string VersionNumber { get; set; }

		public static string VersionCode { get; set; }

		public static void LoadSettings()
		{
			SettingsBase.LoadStatic(typeof(AppData));
		}

		public static void SaveSettings()
		{
			SettingsBase.SaveStatic(typeof(AppData));
		}
	}
}
