using System;

namespace Common.Models
{
	/// <summary>
	/// What the app rater remembers, in the settings file AppRaterData.json.
	/// </summary>
	public class AppRaterData : SettingsBase
	{
		public AppRaterData() : base(typeof(AppRaterData))
		{
		}

		public int OpenedCount { get; set; }

		public int ActionsTaken { get; set; }

		public DateTime? LastAskedTime { get; set; }

		/// <summary>Set when the user chose to rate, or not to be asked again.</summary>
		public bool DoNotAskAgain { get; set; }
	}
}
