/*
 * Checks a remote XML manifest to see whether the running app version is current, older but still
 * supported, or unsupported. Initialize installs the single shared instance with the manifest and
 * store URLs. A check downloads the manifest, and HandleResult reads its Current and Supported
 * version lists, records the newest store version sharing the app's prefix, and sets LatestResult.
 * It prompts for an update when the app is outdated. If the download fails and no result has been
 * recorded yet, it is retried once after a short delay.
 */
using System.IO;
using System.Net.Http;
using System.Xml.Linq;
using Common.Models;
using Common.Utilities;
using Field.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Xamarin.Forms;

namespace Field.Utilities
{
	public class VersionCheck : VersionCheckBase
	{
		private static readonly HttpClient Client = new HttpClient();

		public static void Initialize(Product product, Action logOut)
		{
			Instance = new VersionCheck
			{
				VersionURL = FieldUtilities.GetVersionURL,
				AppStoreURL = FieldUtilities.GetAppStoreURL(product),
				LogOut = logOut
			};
		}

		protected override void PerformCheck()
        {
            PerformCheck(HandleError);
        }

        /// <summary>
        /// Asynchronously performs the check if a newer version is available
        /// </summary>
        public async void PerformCheck(Action errorHandler)
		{
			try
			{
				// The stream is disposed after HandleResult returns. HandleResult catches its own
				// errors, so errorHandler only sees failures outside it, such as the download
				// itself.
				using (var response = await Client.GetStreamAsync(VersionURL))
				{
					HandleResult(response);
				}
			}
			catch (Exception)
			{
				errorHandler?.Invoke();
			}
		}

        private async void HandleError()
        {
            // Retries only while no check has ever succeeded; once LatestResult is set, a failure
            // is ignored.
            if (LatestResult == VersionCheckResult.Undefined)
            {
                await Task.Delay(100);

                // The retry passes a handler that does nothing, so a second failure ends the
                // attempts instead of looping.
                PerformCheck(() =>
                {
                    return;
                });
            }
        }

        /// <summary>
		/// Handles the result of the HTTP version check request and checks if a newer version is available
		/// </summary>
		private void HandleResult(Stream stream)
		{
			string xml = string.Empty;
			try
			{
				using (StreamReader sr = new StreamReader(stream))
					xml = sr.ReadToEnd();

				XElement root = XElement.Parse(xml);
				var current = root.Element("Current").Elements("Version").Select(Version.FromXML).ToList();
				var supported = root.Element("Supported").Elements("Version").Select(Version.FromXML).ToList();

				// Only entries marked appstore whose prefix matches this app's prefix can become
				// the newest version.
				var list = current
					.Where(x => x.Status == Version.VersionStatus.AppStore && x.VersionPrefix == VersionPrefix)
					.ToList();

				// Starts from the first match and keeps whichever is higher by
				// IsVersionV1LessThanV2; for example, 2.1 and 2.3 give 2.3. With no match,
				// NewestVersionNumber keeps its earlier value.
				Version newestCurrentVersion = list.FirstOrDefault();

				if (newestCurrentVersion != null)
				{
					foreach (var item in list)
					{
						if (IsVersionV1LessThanV2(newestCurrentVersion.VersionNumber, item.VersionNumber))
							newestCurrentVersion = item;
					}
					NewestVersionNumber = newestCurrentVersion.VersionNumber;
				}

				// Matching uses the full Number string and ignores Status, so an app listed under
				// Current counts as latest even if that entry is marked debug.
				if (ContainsAppVersion(current))
					LatestResult = VersionCheckResult.IsLatest;
				else if (ContainsAppVersion(supported))
				{
					LatestResult = VersionCheckResult.OlderSupported;
					if(ShowAvailableUpdates) {
                        ShowUpdateAvailable();
                    }
				}
				else
				{
					LatestResult = VersionCheckResult.OlderUnsupported;
					ShowUpdateRequired();
				}
			}
			catch (Exception ex)
			{
				// We don't want to send the "Could not resolve host" error, because this error is not an actual bug
				if (!CalbedexUtil.IsInternetConnectivityError(ex.Message) && !ex.Message.Contains("Java.Lang.RuntimeException"))
					CalbedexUtil.ReportError(ex, xml);
			}
		}

		private static bool ContainsAppVersion(IEnumerable<Version> list)
		{
			return list?.FirstOrDefault(x => x.Number == AppVersion) != null;
		}

		private class Version
		{
			public string Number { get; set; }
			public VersionStatus Status { get; set; }

			/// <summary>
			/// Number is split on '-', so "X-1.2.3" gives the prefix "X" and the version "1.2.3".
			/// </summary>
			public string VersionNumber => Number.Split('-')[1];
			public string VersionPrefix => Number.Split('-')[0];

			public enum VersionStatus
			{
				None = 0,
				Debug = 1,
				AppStore = 2
			}

			public static Version FromXML(XElement x)
			{
                var status = x.Attribute("Status");
                var statusResult = VersionStatus.None;
                // A missing or unrecognized Status attribute leaves the status as None, which the
                // AppStore filter then excludes.
                if(status?.Value == "debug") {
                    statusResult = VersionStatus.Debug;
                }

                if(status?.Value == "appstore") {
                    statusResult = VersionStatus.AppStore;
                }

				return new Version
				{
					Number = x.Attribute("Number").Value,
					Status = statusResult
				};
			}
		}
	}
}
