/*
 * Migrates a signed-in session: it loads the user from the ID endpoint with the given auth, stores
 * the user and cache data, fetches the project and its language data, then selects the project.
 * Any failure, including a timeout, is tracked and reported, and the caches are cleared. Finished
 * is raised on the main thread in every case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Controls;
using Common.Utilities;
using CalbedexID.ClientLib.Portable.Login;
using Field.Caching;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MigrationPage : ExtendedContentPage
	{
		private readonly MigrationData MigrationData;
		public event EventHandler Finished;

		public MigrationPage(MigrationData migrationData)
		{
			MigrationData = migrationData;
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This runs on every appearance, so returning to this page starts the migration again.
			Start(MigrationData.FieldEndPoint, MigrationData.Auth, MigrationData.ProjectID);
		}

		async void Start(string endPoint, string auth, int projectID)
		{
			try
			{
				// The token is checked only between steps, so a slow request is not interrupted. A
				// run past 15 seconds throws OperationCanceledException at the next check, which
				// the catch below handles.
				var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
				var cancellationToken = cancellationTokenSource.Token;
				await Task.Run(async () =>
				{
					WS.SetEndPoint(endPoint);
					var idUser = await Common.ViewModels.LoginViewModelBase.GetUserAsync(WS.IDEndpoint, auth);

					cancellationToken.ThrowIfCancellationRequested();

					Common.Models.UserData.SetUser(idUser);
					UserCache.SetUser(idUser.Auth, idUser.EMail, endPoint);

					var project2rs = await WS.GetFieldService(idUser.Auth, projectID).GetProject3Async();

					cancellationToken.ThrowIfCancellationRequested();

					UserCache.Instance.ProjectListCache.Update(project2rs.Project);

					FieldLanguageUtilities.UpdateUserLanguageData(project2rs);

					Common.Models.UserData.SetProject(projectID);

					Analytics.TrackEvent("AppUpdateMigration", "Successful", VersionCheckBase.VersionNumber);
				}, cancellationToken);
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("AppUpdateMigration", "Failed", VersionCheckBase.VersionNumber);
				ex.ReportError("MigrationPage.Start failed somehow");
				try
				{
					// Cleanup errors are reported separately so they cannot escape this async void
					// method and skip OnFinished.
					VersionMigration.ClearCaches();
				}
				catch (Exception badsex)
				{
					badsex.ReportError("MigrationPage cleanup-on-failed failed somehow");
				}
			}
			OnFinished();
		}

		void OnFinished()
		{
			// Handlers always run on the main thread, whichever thread calls this.
			Device.BeginInvokeOnMainThread(() =>
			{
				Finished?.Invoke(this, EventArgs.Empty);
			});
		}
	}
}
