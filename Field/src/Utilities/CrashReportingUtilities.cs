/*
 * Supplies crash reporting setup: a constant identifier string chosen by product and runtime
 * platform, and an AdditionalInfo text built from the current user data and the project.
 */
using Field.Models;
using Xamarin.Forms;
using Common.Models;
using Common.Utilities;

namespace Field.Utilities
{
	internal class CrashReportingUtilities
	{
		public static string GetAppSecret(Product product)
		{
			var isAndroid = Device.RuntimePlatform == Device.Android;

			switch (product)
			{
				case Product.QI:
					if (isAndroid)
					{
						return "APPCENTER_SECRET_QI_ANDROID";
					}

					return "APPCENTER_SECRET_QI_IOS";

				default:
					if (isAndroid)
					{
						return "APPCENTER_SECRET_DEFAULT_ANDROID";
					}

					return "APPCENTER_SECRET_DEFAULT_IOS";
			}
		}

		public static void UpdateInfo(string? projectName)
		{
			// When impersonating, the impersonator's email follows in parentheses. The project
			// goes on a second line, and a non-empty endpoint is appended in brackets.
			var email = UserData.Email + (UserData.IsImpersonator ? $" ({UserData.ImpersonatorEmail})" : "");
			var endPoint = UserData.EndPoint;

			var info = $"{email}\n{projectName}";

			if(!string.IsNullOrEmpty(endPoint))
			{
				info += $" [{endPoint}]";
			}

			CrashReporting.AdditionalInfo = info;
		}

	}
}
