using System;
using System.Threading;
using Common.DependencyServices;
using Common.Utilities;
using Field;
using Field.DependencyServices;
using Field.Models;
using Stubs.Phone;
using Xamarin.Forms;

namespace FieldHost
{
	/// <summary>
	/// What the Android head does at start (FieldMainActivity.InCreate, FieldUtils_Droid): the phone
	/// installed, the dependency services registered, the app created and shown.
	/// </summary>
	public static class Host
	{
		const string LocalServer = "http://localhost:54799";

		public static Screen Start(string dataFolder, Product product, string appLink = null, int settleMilliseconds = 400)
		{
			if (!string.IsNullOrEmpty(dataFolder))
				PhoneStorage.DataFolder = dataFolder;
			PhoneSetup.Install();
			ServerRequests.Count();
			SynchronizationContext.SetSynchronizationContext(PhoneMainThread.Context);
			DependencyService.Register<IFieldUtils, HostFieldUtils>();
			DependencyService.Register<IAppUtils, HostAppUtils>();
			DependencyService.Register<IFileSystem, HostFileSystem>();
			DependencyService.Register<IPhotoUtil, HostPhotoUtil>();
			DependencyService.Register<IDocumentPicker, HostDocumentPicker>();
			DependencyService.Register<IAppSettings, HostAppSettings>();
			DependencyService.Register<ILocalNotificationService, HostLocalNotifications>();
			Alerts.Install();
			App.AppLinkURL = appLink;
			var app = new App(product);
			// The version list, like the "local" endpoint's services, comes from this machine's server.
			VersionCheckBase.Instance.VersionURL = LocalServer + new Uri(VersionCheckBase.Instance.VersionURL).AbsolutePath;
			PhoneScreen.Load(app);
			var screen = new Screen(TimeSpan.FromMilliseconds(settleMilliseconds));
			screen.Settle();
			return screen;
		}
	}
}
