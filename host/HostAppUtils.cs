using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common.DependencyServices;
using Stubs.Phone;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldHost
{
	/// <summary>
	/// The device's answers as the Android head gives them, for this machine: the network from the
	/// Connectivity stand-in, alerts on the host's screen, the clipboard and dialled numbers kept.
	/// </summary>
	public class HostAppUtils : IAppUtils
	{
		public static string Clipboard { get; private set; }

		public bool IsInternetAvailable() => Connectivity.NetworkAccess == NetworkAccess.Internet;

		public ConnectionType GetConnection() => !IsInternetAvailable() ? ConnectionType.None
			: Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) ? ConnectionType.Wifi
			: Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular) ? ConnectionType.Mobile : ConnectionType.Other;

		public Size GetDeviceDimensions() => Device.Info.ScaledScreenSize;
		public Thickness GetSafeAreaInset(bool includeStatusBar) => new Thickness(0, includeStatusBar ? GetDeviceStatusBarHeight() : 0, 0, 0);
		public double GetDeviceStatusBarHeight() => 24;
		public double GetUIScale() => Device.Info.ScalingFactor;

		public Size MeasureTextSize(string text, double fontSize, FontAttributes attributes, float width = float.MaxValue)
		{
			var size = PhoneNativeSizes.Measure(new Label { Text = text, FontSize = fontSize, FontAttributes = attributes }, width, double.PositiveInfinity).Request;
			return new Size(size.Width, size.Height);
		}

		/// <summary>
		/// An alert given no buttons gets an OK that closes it, as the phone's alert dialog does.
		/// </summary>
		public void DisplayAlert(string title, string message, params AlertButton[] buttons) =>
			Alerts.Show(title, message, buttons.Length == 0 ? new[] { ("OK", (Action)null) } : buttons.Select(b => (b.Text, b.Action)).ToArray());

		public void PerformHapticFeedback()
		{
		}

		public void DisableDeviceAutolock(bool disable)
		{
		}

		public void CopyToClipboard(string text) => Clipboard = text;
		public void OpenPhone(string phoneNumber) => PhoneOpenedUris.Record(new Uri("tel:" + phoneNumber));
		public string HashMD5(string text) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("x2")));
		public string GetDeviceID() => "host-" + HashMD5(Environment.MachineName).Substring(0, 12);
		public string GetDeviceModel() => "Console host";
		public string GetOSVersion() => "13";
		public bool IsAndroid11OrNewer() => true;
		public string GetDeviceLanguage() => "en";
		public string GetDeviceLanguageDisplayName() => "English";
		public string GetAppVersion() => "1.0.0";
		public string GetAppVersionCode() => "1";
	}
}
