using Xamarin.Forms;

namespace Common.DependencyServices
{
	/// <summary>
	/// The device as the platform knows it; each platform head (or the console host) registers one.
	/// </summary>
	public interface IAppUtils
	{
		bool IsInternetAvailable();

		ConnectionType GetConnection();

		/// <summary>The screen size in device-independent units.</summary>
		Size GetDeviceDimensions();

		Thickness GetSafeAreaInset(bool includeStatusBar);

		double GetDeviceStatusBarHeight();

		double GetUIScale();

		Size MeasureTextSize(string text, double fontSize, FontAttributes attributes, float width = float.MaxValue);

		/// <summary>
		/// Shows an alert with the buttons; with no buttons it has one that only closes it.
		/// </summary>
		void DisplayAlert(string title, string message, params AlertButton[] buttons);

		void PerformHapticFeedback();

		void DisableDeviceAutolock(bool disable);

		void CopyToClipboard(string text);

		void OpenPhone(string phoneNumber);

		string HashMD5(string text);

		string GetDeviceID();

		string GetDeviceModel();

		string GetOSVersion();

		bool IsAndroid11OrNewer();

		/// <summary>The device language as a culture name, e.g. "da-DK".</summary>
		string GetDeviceLanguage();

		string GetDeviceLanguageDisplayName();

		string GetAppVersion();

		string GetAppVersionCode();
	}
}
