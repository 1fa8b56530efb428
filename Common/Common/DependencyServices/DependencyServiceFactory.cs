using Xamarin.Forms;

namespace Common.DependencyServices
{
	/// <summary>
	/// The platform services that the platform head (or the console host) registered with
	/// Xamarin.Forms' DependencyService.
	/// </summary>
	public static class DependencyServiceFactory
	{
		public static IAppUtils AppUtils => DependencyService.Get<IAppUtils>();

		public static IFileSystem FileSystem => DependencyService.Get<IFileSystem>();

		public static IPhotoUtil PhotoUtil => DependencyService.Get<IPhotoUtil>();

		public static IAppSettings AppSettings => DependencyService.Get<IAppSettings>();

		public static IDocumentPicker Document => DependencyService.Get<IDocumentPicker>();
	}
}
