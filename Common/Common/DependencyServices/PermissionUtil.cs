using System.Threading.Tasks;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.DependencyServices
{
	/// <summary>
	/// Checks and requests permissions through the registered IPermissionService; where none is
	/// registered the platform has no permissions to ask for, and all count as granted.
	/// </summary>
	public static class PermissionUtil
	{
		static IPermissionService Service => DependencyService.Get<IPermissionService>();

		public static async Task<bool> CheckPermission(Permission permission)
		{
			var service = Service;
			return service == null || await service.CheckStatusAsync(permission) == PermissionStatus.Granted;
		}

		public static async Task<bool> RequestPermission(Permission permission)
		{
			var service = Service;
			return service == null || await service.RequestAsync(permission) == PermissionStatus.Granted;
		}

		public static Task<bool> RequestCameraPermission() => RequestPermission(Permission.Camera);

		public static Task<bool> RequestPhotoGalleryPermission() =>
			RequestPermission(Device.RuntimePlatform == Device.Android ? Permission.Storage : Permission.Photos);

		/// <summary>
		/// Tells the user the permission is missing and where to give it.
		/// </summary>
		public static void ShowPermissionDeniedAlert(Permission permission, string message = null)
		{
			AppUtils.DisplayAlert(L.T("Permission denied"), message ?? GetDeniedMessage(permission),
				new AlertButton(L.T("OK"), AlertButton.Type.Cancel, null));
		}

		static string GetDeniedMessage(Permission permission)
		{
			switch (permission)
			{
				case Permission.Camera:
					return L.T("Allow the app to use the camera. Change permission in Settings and try again.");
				case Permission.Location:
					return L.T("Allow the app to use your location. Change permission in Settings and try again.");
				case Permission.Notification:
					return L.T("Allow the app to send notifications. Change permission in Settings and try again.");
				case Permission.Photos:
					return L.T("Allow the app to access your photos. Change permission in Settings and try again.");
				default:
					return L.T("Allow the app to access your storage. Change permission in Settings and try again.");
			}
		}
	}
}
