using System.Diagnostics;

namespace Common.Utilities
{
	/// <summary>
	/// Usage events of the app (category, action, label, value). They are written to the debug
	/// output, with the app and user named at Initialize and SetUserID; nothing is sent.
	/// </summary>
	public static class Analytics
	{
		static string trackingID;
		static string appName;
		static string appVersion;
		static string userID;

		public static void Initialize(string trackingID, string bundleIdentifier, string appName, string appVersion, string userID)
		{
			Analytics.trackingID = trackingID;
			Analytics.appName = appName ?? bundleIdentifier;
			Analytics.appVersion = appVersion;
			Analytics.userID = userID;
		}

		public static void SetUserID(string userID)
		{
			Analytics.userID = userID;
		}

		public static void TrackEvent(string category, string action, string label = null, long value = 0)
		{
			if (trackingID == null)
				return;
			Debug.WriteLine($"Analytics [{appName} {appVersion}, user {userID}]: {category} / {action}" +
			                (label == null ? "" : " / " + label) + (value == 0 ? "" : " = " + value));
		}
	}
}
