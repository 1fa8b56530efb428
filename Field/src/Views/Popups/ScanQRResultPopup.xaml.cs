/*
 * Shows the outcome of a drawing QR scan: the file name, the latest upload date, and whether the
 * scanned drawing is up to date, with a green check or an orange warning to match. A "Show latest"
 * button is added only when the drawing is outdated. That button checks project access and project
 * membership before closing every popup and running the caller's action. Whenever the scroll view
 * resizes, its width is recomputed from the device size and orientation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Extensions;
using Common.Utilities;

using Common.Views.Popups;
using Field.Caching;
using Field.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanQRResultPopup : CalbedexPopup
	{
		readonly Action AcceptAction;
		readonly APP_DrawingQRInfo ScanQRResult;

		public ScanQRResultPopup (APP_DrawingQRInfo scanQrResult, Action acceptAction)
		{
			this.AcceptAction = acceptAction;
			ScanQRResult = scanQrResult;
			InitializeComponent ();

			CloseWhenBackgroundIsClicked = true;
			var isLatest = scanQrResult.IsLatest;

			ResultInfoName.Text = scanQrResult.FileName;
			ResultInfoDate.Text = scanQrResult.LatestUploadDate.ToString (L.T ("dateformat", "MMM d yyyy, h:mm tt"));
			TitleText = isLatest ? L.T ("Up-to-date") : L.T ("Expired");
			ResultInfoLabel.Text = isLatest ? L.T ("This drawing is up to date.") : L.T ("There is an update for this drawing.");
			ResultImage.Source = isLatest ? "ARCheckmark.png" : "ExclamationMarkLargeSelected.png";
			ResultImage.SetTintColor (isLatest ? CalbedexUtil.CalbedexGreenColor : Color.Orange);
			// The image is 70% of the device width, capped at 300. For example, a 360-wide device
			// gives 252, and a 500-wide device gives 300.
			ResultImage.WidthRequest = Math.Min (300, Common.DependencyServices.DependencyServiceFactory.AppUtils.GetDeviceDimensions ().Width * .7);

			// Only an outdated drawing gets the accept button. An up-to-date result offers just
			// Close.
			SetupButtons (!isLatest);
			ScrollView.SizeChanged += ScrollView_SizeChanged;
		}

		void SetupButtons (bool showAcceptButton)
		{
			var buttons = new List<PopupButton> {
				new PopupButton {
					Title = L.T ("Close"),
					ClickedCommand = new ClickCommand (async () => {
						await Navigation.PopAllPopupAsyncFixed (true);
					}),
				},
			};

			if (showAcceptButton) {
				buttons.Add (new PopupButton {
					IsPrimary = true,
					Title = L.T ("Show latest"),
					ClickedCommand = new ClickCommand (ShowLatestClicked)
				});
			}

			Buttons = buttons;
		}

		async void ShowLatestClicked ()
		{
			if (!ScanQRResult.HasProjectAccess) {
				await DisplayAlert (L.T ("This drawing is in a project that you do not have access to."), null, L.T ("OK"));
				return;
			}

			// A drawing from a project other than the cached current one needs confirmation.
			// Cancelling returns and leaves this popup open.
			if (ScanQRResult.ProjectID != ProjectCache.Instance.ProjectID) {
				var goToProject = await DisplayAlert (L.T ("This drawing is in another project"),
													  L.T ("Do you want to open the project in order to see the latest drawing?"),
													  L.T ("Open"),
													  L.T ("Cancel"));

				if (!goToProject)
					return;
			}

			// All popups are closed first, so the accept action runs after the popup stack is
			// gone.
			await Navigation.PopAllPopupAsyncFixed (true);
			AcceptAction?.Invoke ();
		}

		void ScrollView_SizeChanged (object sender, EventArgs e)
		{
			var deviceDimension = DependencyService.Get<Common.DependencyServices.IAppUtils> ().GetDeviceDimensions ();
			var isLandscape = deviceDimension.Width > deviceDimension.Height;

			// Tablets and landscape screens get a width capped at 400 with a 20-unit margin. For
			// example, a width of 1024 gives 400, and a width of 380 gives 360.
			if (Device.Idiom == TargetIdiom.Tablet || isLandscape) {
				ScrollView.WidthRequest = Math.Min (deviceDimension.Width - 20, 400);
			} else {
				// -1 clears the width request, so the scroll view falls back to its default
				// sizing.
				ScrollView.WidthRequest = -1;
			}
		}
	}
}
