using System;
using Common.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// Asks a user who uses the app to rate it in the app store: after enough reports opened and
	/// actions taken, when the app's score reaches MinimumScore, at most once a month.
	/// </summary>
	public abstract class AppRater<T> where T : AppRaterData
	{
		const int MinimumOpened = 3;
		const int MinimumActions = 10;
		static readonly TimeSpan AskInterval = TimeSpan.FromDays(30);

		bool asking;

		protected AppRater(T data)
		{
			Data = data;
			Data.Load();
		}

		protected T Data { get; }

		protected abstract int MinimumScore { get; }

		/// <summary>How well the user is doing with the app now, 0 to 100.</summary>
		protected abstract int ComputeScore();

		public void ReportOpened()
		{
			Data.OpenedCount++;
			Data.Save();
		}

		public void ReportActionTaken()
		{
			Data.ActionsTaken++;
			Data.Save();
			AskIfTime();
		}

		void AskIfTime()
		{
			if (asking || Data.DoNotAskAgain || Data.OpenedCount < MinimumOpened || Data.ActionsTaken < MinimumActions)
				return;
			if (Data.LastAskedTime.HasValue && DateTime.UtcNow - Data.LastAskedTime.Value < AskInterval)
				return;
			if (ComputeScore() < MinimumScore)
				return;
			var storeUrl = VersionCheckBase.Instance?.AppStoreURL;
			if (string.IsNullOrEmpty(storeUrl))
				return;

			asking = true;
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var page = CalbedexUtil.GetCurrentPage();
					if (page == null)
						return;
					Data.LastAskedTime = DateTime.UtcNow;
					Data.Save();
					var rate = await page.DisplayAlert(L.T("Rate the app"),
						L.T("If you like the app, please take a moment to rate it. Thank you for your support!"),
						L.T("Rate now"), L.T("Not now"));
					if (rate)
					{
						Data.DoNotAskAgain = true;
						Data.Save();
						await Launcher.OpenAsync(new Uri(storeUrl));
					}
				}
				catch (Exception e)
				{
					e.ReportError("AppRater");
				}
				finally
				{
					asking = false;
				}
			});
		}
	}
}
