using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common.Models;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// The app's colours and small shared helpers: error reporting, text joining and searching,
	/// number and date texts, the page on top and per-platform values.
	/// </summary>
	public static class CalbedexUtil
	{
		#region Colours
		public const uint CalbedexGreenUint = 0x24A05B;
		public const uint InfoColorUint = 0x00A6DD;

		public static readonly Color CalbedexGreenColor = UIntToColor(CalbedexGreenUint);
		public static readonly Color CalbedexDarkGreenColor = Color.FromHex("#1B7A45");
		public static readonly Color InfoColor = UIntToColor(InfoColorUint);
		public static readonly Color WarningColor = Color.FromHex("#F5A623");
		public static readonly Color TitleColor = Color.FromHex("#222222");
		public static readonly Color MessageTextColor = Color.FromHex("#4A4A4A");
		public static readonly Color LightGray = Color.FromHex("#EFEFF4");
		public static readonly Color ListSelectionBackgroundColor = Color.FromHex("#D9D9D9");
		public static readonly Color ListHeaderCellBackgroundColor = Color.FromHex("#F7F7F7");

		static Color UIntToColor(uint rgb) =>
			Color.FromRgb((int)((rgb >> 16) & 0xFF), (int)((rgb >> 8) & 0xFF), (int)(rgb & 0xFF));
		#endregion

		/// <summary>
		/// Date and time as the server and the app's stored data write them.
		/// </summary>
		public const string CalbedexDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

		public static AppRater<AppRaterData> AppRater { get; set; }

		/// <summary>
		/// Sends an error report with its extra lines; set by the app at start.
		/// </summary>
		public static Action<Exception, string> ReportExceptionFunction { get; set; }

		#region Errors
		public static void ReportError(this Exception exception)
		{
			ReportError(exception, new string[0]);
		}

		public static void ReportError(this Exception exception, params string[] additionalInfo)
		{
			if (exception == null)
				return;
			var info = additionalInfo == null ? "" : string.Join("\n", additionalInfo.Where(x => x != null));
			Debug.WriteLine("Error: " + exception + (info.Length > 0 ? "\n" + info : ""));
			try
			{
				ReportExceptionFunction?.Invoke(exception, info);
			}
			catch (Exception e)
			{
				Debug.WriteLine("Reporting the error failed: " + e);
			}
		}

		public static void ReportError(string message)
		{
			ReportError(new Exception(message));
		}

		/// <summary>
		/// Reports the error of a faulted task, for ContinueWith(ReportError, OnlyOnFaulted).
		/// </summary>
		public static void ReportError(Task task)
		{
			var exception = task?.Exception;
			if (exception != null)
				ReportError(exception.InnerExceptions.Count == 1 ? exception.InnerException : exception);
		}

		static readonly string[] ConnectivityErrors =
		{
			"could not resolve host", "unable to resolve host", "no such host", "name or service not known",
			"nameresolutionfailure", "no address associated with hostname", "network is unreachable",
			"connection refused", "connectfailure", "connection reset", "failed to connect", "timed out",
			"timeout", "internet connection appears to be offline", "network connection was lost",
			"no connection", "socket closed", "host is down"
		};

		/// <summary>
		/// Whether the error message says the device could not reach the server.
		/// </summary>
		public static bool IsInternetConnectivityError(string message)
		{
			if (string.IsNullOrEmpty(message))
				return false;
			var lower = message.ToLowerInvariant();
			return ConnectivityErrors.Any(lower.Contains);
		}

		/// <summary>
		/// The text shown where data could not be loaded.
		/// </summary>
		public static string GetErrorText(string message = null)
		{
			var connectivity = !(Xamarin.Forms.DependencyService.Get<DependencyServices.IAppUtils>()?.IsInternetAvailable() ?? true)
			                   || IsInternetConnectivityError(message);
			return connectivity
				? L.T("No connection")
				: L.T("An error occurred") + (string.IsNullOrWhiteSpace(message) ? "" : "\n" + message);
		}
		#endregion

		#region Texts
		/// <summary>
		/// Joins the values that are not empty, e.g. Join(", ", "A", null, "B") gives "A, B".
		/// </summary>
		public static string Join(string separator, params string[] values)
		{
			return Join(separator, (IEnumerable<string>)values);
		}

		public static string Join(string separator, IEnumerable<string> values)
		{
			return values == null ? string.Empty : string.Join(separator, values.Where(v => !string.IsNullOrWhiteSpace(v)));
		}

		/// <summary>
		/// True when each word of the search is found (ignoring case) in at least one of the texts;
		/// an empty search matches everything.
		/// </summary>
		public static bool ContainsWords(string search, params string[] texts)
		{
			if (string.IsNullOrWhiteSpace(search))
				return true;
			var words = search.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var compare = CultureInfo.CurrentCulture.CompareInfo;
			return words.All(word => texts != null && texts.Any(text =>
				text != null && compare.IndexOf(text, word, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0));
		}

		/// <summary>
		/// Equal texts, where null and empty count as the same.
		/// </summary>
		public static bool IsEqual(this string a, string b)
		{
			return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
		}

		static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

		public static bool IsValidEmailAddress(string email)
		{
			return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
		}

		/// <summary>
		/// The value in the normal text colour, or a grey "None" when it is empty.
		/// </summary>
		public static FormattedString GetDefaultValueFormattedString(this string value)
		{
			var formatted = new FormattedString();
			if (string.IsNullOrWhiteSpace(value))
				formatted.Spans.Add(new Span { Text = L.T("None"), ForegroundColor = Color.FromHex("#9B9B9B") });
			else
				formatted.Spans.Add(new Span { Text = value });
			return formatted;
		}

		/// <summary>
		/// The footer text of a list: updating, when it was last updated, or never.
		/// </summary>
		public static string GetUpdatedText(bool updating, DateTime? lastUpdated)
		{
			return updating ? L.T("Updating...") : GetUpdatedText(lastUpdated);
		}

		public static string GetUpdatedText(DateTime? lastUpdated)
		{
			if (!lastUpdated.HasValue)
				return L.T("Not updated");
			var local = lastUpdated.Value.Kind == DateTimeKind.Utc ? lastUpdated.Value.ToLocalTime() : lastUpdated.Value;
			return string.Format(L.T("Updated {0}"), FormatDate(local, true));
		}

		/// <summary>
		/// The date (and time) in the user's format; empty for no date.
		/// </summary>
		public static string FormatDate(this DateTime? date, bool includeTime = false)
		{
			if (!date.HasValue)
				return string.Empty;
			return date.Value.ToString(includeTime ? "g" : "d", CultureInfo.CurrentCulture);
		}
		#endregion

		#region Numbers
		/// <summary>
		/// The whole number typed, or null when the text is not one.
		/// </summary>
		public static int? ParseInteger(this string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out var value) ||
			       int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
				? value
				: (int?)null;
		}

		/// <summary>
		/// The number typed, with either '.' or ',' as decimal separator; null when it is not a number.
		/// </summary>
		public static double? ParseDouble(this string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			text = text.Trim();
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ||
			    double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return value;
			return null;
		}

		/// <summary>
		/// Whether the text is only a minus sign, the start of a negative number.
		/// </summary>
		public static bool IsMinusCharacter(string text)
		{
			return text == "-" || text == "\u2212";
		}

		/// <summary>
		/// Whether the text is only the start of a decimal number: a minus sign and/or a decimal separator.
		/// </summary>
		public static bool IsMinusOrDecimalSeparator(string text)
		{
			return IsMinusCharacter(text) || text == "." || text == "," || text == "-." || text == "-,"
			       || text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		}
		#endregion

		#region Pages and platforms
		/// <summary>
		/// The page the user sees: the top modal page, or the main page, through navigation and tab pages.
		/// </summary>
		public static Page GetCurrentPage()
		{
			var main = Application.Current?.MainPage;
			var page = main?.Navigation?.ModalStack?.LastOrDefault() ?? main;
			while (true)
			{
				switch (page)
				{
					case NavigationPage navigationPage when navigationPage.CurrentPage != null:
						page = navigationPage.CurrentPage;
						continue;
					case TabbedPage tabbedPage when tabbedPage.CurrentPage != null:
						page = tabbedPage.CurrentPage;
						continue;
					case CarouselPage carouselPage when carouselPage.CurrentPage != null:
						page = carouselPage.CurrentPage;
						continue;
					case FlyoutPage flyoutPage when flyoutPage.Detail != null:
						page = flyoutPage.Detail;
						continue;
				}
				return page;
			}
		}

		/// <summary>
		/// The iOS value on iOS, else the Android one.
		/// </summary>
		public static T OnPlatform<T>(T iOS, T Android)
		{
			return Device.RuntimePlatform == Device.iOS ? iOS : Android;
		}

		/// <summary>
		/// The value for the platform: iOS, Android, or other for any other platform.
		/// </summary>
		public static T OnPlatform<T>(T ios, T android, T other = default)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					return ios;
				case Device.Android:
					return android;
				default:
					return other;
			}
		}
		#endregion

		#region Tasks
		/// <summary>
		/// Runs the action on the items in batches of batchSize, one batch after the other, while
		/// shouldContinue says so.
		/// </summary>
		public static async Task BatchForEachAsync<T>(IEnumerable<T> items, int batchSize, Func<bool> shouldContinue, Func<List<T>, Task> action)
		{
			var list = items?.ToList() ?? new List<T>();
			for (int i = 0; i < list.Count; i += batchSize)
			{
				if (shouldContinue != null && !shouldContinue())
					return;
				await action(list.Skip(i).Take(batchSize).ToList());
			}
		}

		const int MaxConcurrency = 4;

		/// <summary>
		/// Starts the tasks, at most four at a time, and waits for all; a failure is thrown after
		/// the others are done.
		/// </summary>
		public static async Task RunConcurrently(IEnumerable<Func<Task>> tasks)
		{
			using (var gate = new SemaphoreSlim(MaxConcurrency))
			{
				await Task.WhenAll(tasks.Select(async start =>
				{
					await gate.WaitAsync().ConfigureAwait(false);
					try
					{
						await start().ConfigureAwait(false);
					}
					finally
					{
						gate.Release();
					}
				}));
			}
		}
		#endregion
	}
}
