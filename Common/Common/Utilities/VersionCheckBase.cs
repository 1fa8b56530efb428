using System;
using System.Linq;
using Common.DependencyServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// Checks, while started, whether the running app version is still the latest or at least
	/// supported, and asks the user to update when it is not. The app's subclass does the check.
	/// </summary>
	public abstract class VersionCheckBase
	{
		static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

		bool started;
		bool timerRunning;
		bool showingAlert;
		DateTime lastCheck = DateTime.MinValue;

		public static VersionCheckBase Instance { get; protected set; }

		/// <summary>The app's version number, e.g. "3.2.1".</summary>
		public static string VersionNumber => DependencyServiceFactory.AppUtils.GetAppVersion();

		/// <summary>The version as the version list names it: the platform prefix and the number, e.g. "android-3.2.1".</summary>
		public static string AppVersion => VersionPrefix + "-" + VersionNumber;

		protected static string VersionPrefix => (Device.RuntimePlatform ?? "").ToLowerInvariant();

		/// <summary>Where the list of current and supported versions is read.</summary>
		public string VersionURL { get; set; }

		public string AppStoreURL { get; set; }

		/// <summary>Logs the user out; offered when the version is no longer supported.</summary>
		public Action LogOut { get; set; }

		/// <summary>Whether to tell about a newer version while the running one is still supported.</summary>
		public bool ShowAvailableUpdates { get; set; }

		public VersionCheckResult LatestResult { get; protected set; } = VersionCheckResult.Undefined;

		public string NewestVersionNumber { get; protected set; }

		/// <summary>
		/// Checks now unless checked within the hour, and then every hour until Stop.
		/// </summary>
		public void Start()
		{
			started = true;
			if (DateTime.UtcNow - lastCheck >= CheckInterval)
				Check();

			if (timerRunning)
				return;
			timerRunning = true;
			Device.StartTimer(CheckInterval, () =>
			{
				if (!started)
				{
					timerRunning = false;
					return false;
				}
				Check();
				return true;
			});
		}

		public void Stop()
		{
			started = false;
		}

		void Check()
		{
			if (string.IsNullOrEmpty(VersionURL) || !(DependencyServiceFactory.AppUtils?.IsInternetAvailable() ?? false))
				return;
			lastCheck = DateTime.UtcNow;
			PerformCheck();
		}

		/// <summary>
		/// Reads the version list and sets LatestResult (and shows the update alerts).
		/// </summary>
		protected abstract void PerformCheck();

		/// <summary>
		/// Compares dotted version numbers part by part, e.g. "3.9" is less than "3.10".
		/// </summary>
		public static bool IsVersionV1LessThanV2(string v1, string v2)
		{
			int[] Parts(string v) => (v ?? "").Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
			var a = Parts(v1);
			var b = Parts(v2);
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				var x = i < a.Length ? a[i] : 0;
				var y = i < b.Length ? b[i] : 0;
				if (x != y)
					return x < y;
			}
			return false;
		}

		/// <summary>
		/// Tells that a newer version is available and offers to open the app store.
		/// </summary>
		public void ShowUpdateAvailable()
		{
			var message = string.IsNullOrEmpty(NewestVersionNumber)
				? L.T("A new version of the app is available.")
				: string.Format(L.T("Version {0} of the app is available."), NewestVersionNumber);
			ShowAlert(L.T("Update available"), message,
				new AlertButton(L.T("Later"), AlertButton.Type.Cancel, null),
				new AlertButton(L.T("Update"), AlertButton.Type.Primary, OpenAppStore));
		}

		/// <summary>
		/// Tells that this version can no longer be used and offers to update, or to log out.
		/// </summary>
		public void ShowUpdateRequired(string message = null)
		{
			var buttons = LogOut == null
				? new[] { new AlertButton(L.T("Update"), AlertButton.Type.Primary, OpenAppStore) }
				: new[]
				{
					new AlertButton(L.T("Log out"), AlertButton.Type.Destructive, () => LogOut?.Invoke()),
					new AlertButton(L.T("Update"), AlertButton.Type.Primary, OpenAppStore)
				};
			ShowAlert(L.T("Update required"),
				message ?? L.T("This version of the app is no longer supported. Please update to the newest version."),
				buttons);
		}

		void ShowAlert(string title, string message, params AlertButton[] buttons)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (showingAlert)
					return;
				showingAlert = true;
				AppUtils.DisplayAlert(title, message, buttons.Select(b => new AlertButton(b.Text, b.ButtonType, () =>
				{
					showingAlert = false;
					b.Action?.Invoke();
				})).ToArray());
			});
		}

		async void OpenAppStore()
		{
			if (string.IsNullOrEmpty(AppStoreURL))
				return;
			try
			{
				await Launcher.OpenAsync(new Uri(AppStoreURL));
			}
			catch (Exception e)
			{
				e.ReportError("Opening the app store: " + AppStoreURL);
			}
		}
	}
}
