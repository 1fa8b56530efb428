using System;
using System.Linq;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace Common.Utilities
{
	/// <summary>
	/// Crash and error reports through App Center's Crashes, with AdditionalInfo (the user and
	/// project) attached to each.
	/// </summary>
	public static class CrashReporting
	{
		const string CrashedKey = "CrashReporting.CrashedInLastSession";
		static bool started;

		/// <summary>The user and project the reports are about.</summary>
		public static string AdditionalInfo { get; set; }

		/// <summary>
		/// Starts crash reporting; returns whether the app crashed the last time it ran.
		/// </summary>
		public static bool Start(string appSecret)
		{
			var crashedLastSession = AppSettings.GetBoolean(CrashedKey);
			if (crashedLastSession)
				AppSettings.SetBoolean(CrashedKey, false);

			if (!started)
			{
				started = true;
				AppCenter.Start(appSecret, typeof(Crashes));
				AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
				{
					try
					{
						AppSettings.SetBoolean(CrashedKey, true);
						if (e.ExceptionObject is Exception exception)
							Crashes.TrackError(exception, null, GetErrorAttachments());
					}
					catch
					{
					}
				};
			}
			return crashedLastSession;
		}

		/// <summary>
		/// One text attachment with AdditionalInfo and the given lines ("key: value", or only the
		/// value when the key is empty).
		/// </summary>
		public static ErrorAttachmentLog[] GetErrorAttachments(params (string Key, string Value)[] additionalInfo)
		{
			var lines = (additionalInfo ?? new (string, string)[0])
				.Select(i => string.IsNullOrEmpty(i.Key) ? i.Value : i.Key + ": " + i.Value);
			var text = string.Join("\n", new[] { AdditionalInfo, BreadcrumbUtilities.Breadcrumb }.Concat(lines).Where(l => !string.IsNullOrEmpty(l)));
			return new[] { ErrorAttachmentLog.AttachmentWithText(text, "AdditionalInfo.txt") };
		}
	}
}
