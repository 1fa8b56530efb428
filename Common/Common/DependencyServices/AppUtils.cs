using System;
using System.Linq;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.DependencyServices
{
	/// <summary>
	/// Shortcuts to the device service (DependencyServiceFactory.AppUtils) and the checks built on it.
	/// </summary>
	public static class AppUtils
	{
		const int MinimumAndroidVersion = 7;
		const int MinimumIOSVersion = 13;

		/// <summary>
		/// Set once the outdated-OS alert has been shown, so it shows once per app version.
		/// </summary>
		public static bool HasShownOutdatedOSWarning
		{
			get => AppSettings.GetBoolean(nameof(HasShownOutdatedOSWarning));
			set => AppSettings.SetBoolean(nameof(HasShownOutdatedOSWarning), value);
		}

		public static void DisplayAlert(string title, string message = null, params AlertButton[] buttons)
		{
			DependencyServiceFactory.AppUtils.DisplayAlert(title, message, buttons ?? new AlertButton[0]);
		}

		public static void PerformHapticFeedback()
		{
			DependencyServiceFactory.AppUtils.PerformHapticFeedback();
		}

		public static void DisableDeviceAutolock(bool disable)
		{
			DependencyServiceFactory.AppUtils.DisableDeviceAutolock(disable);
		}

		/// <summary>
		/// Warns once when the device's OS is older than the app supports.
		/// </summary>
		public static void CheckOSVersionCompability()
		{
			if (HasShownOutdatedOSWarning)
				return;

			var minimum = Device.RuntimePlatform == Device.iOS ? MinimumIOSVersion : MinimumAndroidVersion;
			var osVersion = DependencyServiceFactory.AppUtils.GetOSVersion() ?? "";
			var major = new string(osVersion.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
			if (!int.TryParse(major, out var version) || version >= minimum)
				return;

			HasShownOutdatedOSWarning = true;
			DisplayAlert(L.T("Outdated operating system"),
				string.Format(L.T("Your device runs version {0} of its operating system. The app needs version {1} or newer, and may not work as expected."), osVersion, minimum),
				new AlertButton(L.T("OK"), AlertButton.Type.Cancel, null));
		}
	}
}
