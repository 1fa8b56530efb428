/*
 * Builds the "more" tab as a table of form sections: project switcher, outbox count, navigation
 * options, user profile and log out. The constructor creates the view model, sets an expiry
 * message in the top status bar and subscribes to four singleton outboxes, whose Changed handlers
 * all refresh the outbox count; DisposePage removes those subscriptions. A notification permission
 * card can sit in the table header; OnAppearing and the card's own buttons remove it using the
 * same unsubscribe, dispose and clear-header steps. QR scanning pushes a modal scanner and routes
 * each parsed code either to a drawing lookup with a result popup or to a room, zone or element
 * landing page. Sending diagnostics writes a text file, zips the outbox binary folder and uploads
 * the collected files in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Common.Views.Popups;
using static CalbedexShared.RPC.BaseClient;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Controls.Form;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.Views.Popups;
using Xamarin.Forms;
using Field.Services;
using Field.ModuleFileStore.Views;
using Device = Xamarin.Forms.Device;

namespace Field.Views
{
	/// <summary>
	/// Display options, user profile and settings
	/// </summary>
	internal class MorePage : TablePage
	{
		/// <summary>
		/// Created once from the current project and used for bindings, the free-BIM flag, the
		/// outbox count and the profile data.
		/// </summary>
		readonly MoreViewModel ViewModel;
		/// <summary>
		/// Set only when a card is created; the removal code reads Table.Header instead of this
		/// field.
		/// </summary>
		private NotificationPermissionCard NotificationCard;

		public MorePage(ProjectItem currentProject)
		{
			ViewModel = new MoreViewModel(currentProject);
			BindingContext = ViewModel;

			EnablePullToRefresh = true;

			// Status bar
			TopStatusBarEnabled = true;
			SetTopStatusBarMessage(currentProject);

			// The outboxes are singletons, so these handlers keep this page reachable and keep
			// refreshing its view model until DisposePage removes them.
			Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;
			Outbox<ChecklistAction>.Instance.Changed += ChecklistOutbox_Changed;
			Outbox<ControlPlanRegistrationAction>.Instance.Changed += ControlPlanRegistrationOutbox_Changed;
			Outbox<CaptureAction>.Instance.Changed += CaptureOutbox_Changed;

			// Free-BIM projects never get the notification card.
			if (!ViewModel.IsFreeBimProject)
			{
				TryAddingNotificationCard();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Refreshes the profile entry and outbox count each time the page shows, so changes
			// made while it was hidden are reflected.
			ViewModel.UpdateUserProfileEntryData();
			ViewModel.UpdateOutbox();
			UpdateAnnouncementBadgeNumber();

			// In case there is a notification permission card already being displayed
			if (Table.Header is NotificationPermissionCard currentCard &&
			    FieldPushNotifications.NotificationsEnabled)
			{
				// If notifications became enabled while the page was hidden, the card is removed
				// with the same steps as TryDisposingNotificationPermissionCard, but the dismissed
				// flag is left unchanged.
				currentCard.TurnOnClicked -= NotificationCard_TurnOnClicked;
				currentCard.LaterClicked -= NotificationCard_LaterClicked;
				currentCard.Dispose();
				Table.Header = null;
			}
		}

		public override void DisposePage()
		{
			base.DisposePage();
			Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;
			Outbox<ChecklistAction>.Instance.Changed -= ChecklistOutbox_Changed;
			Outbox<ControlPlanRegistrationAction>.Instance.Changed -= ControlPlanRegistrationOutbox_Changed;
			Outbox<CaptureAction>.Instance.Changed -= CaptureOutbox_Changed;
		}

		/// <summary>
		/// Builds four sections in display order: project, outbox, options, then profile and log
		/// out. Entry visibility is fixed when the list is built, from IsFreeBimProject,
		/// UserData.IsSuperAdmin and UserData.IsDemoUser.
		/// </summary>
		protected override List<FormSection> GetListItems()
		{
			var sections = new List<FormSection>();

			// Project
			sections.Add(new FormSection
			{
				Children = new List<FormEntry>
				{
					new NavigateFormEntry
					{
						// Shows the cached project name and opens the project list when tapped.
						Label = L.T("Project"),
						Value = ProjectCache.Instance.ProjectConfiguration.ProjectName,
						Clicked = () => ModulesTabbedPage.ShowProjectListPage(this),
						CellAccessory = AccessoryType.DetailDisclosure
					}
				}
			});

			// Outbox
			sections.Add(new FormSection
			{
				Children = new List<FormEntry>
				{
					new NavigateFormEntry(ViewModel, nameof(MoreViewModel.OutboxNumber), nameof(MoreViewModel.ShowOutbox))
					{
						// The view model and the names of OutboxNumber and ShowOutbox are passed
						// to the entry, linking it to the count that UpdateOutbox refreshes.
						Label = L.T("Outbox"),
						Image = "Outbox.png",
						Clicked = ShowOutbox,
						CellAccessory = AccessoryType.DetailDisclosure
					}
				}
			});

			// Options list
			sections.Add(new FormSection
			{
				Children = new List<FormEntry>
				{
					// Contacts
					new NavigateFormEntry
					{
						// Contacts, Groups and QR scanning are hidden on free-BIM projects; the
						// Super Admin entry appears only for super admins.
						Label = L.T("Contacts"),
						Image = "ModuleAddressBook.png",
						Clicked = ShowAddressBookPage,
						Visible = !ViewModel.IsFreeBimProject
					},
					// Groups
					new NavigateFormEntry
					{
						Label = L.T("Groups"),
						Image = "ModuleGroups.png",
						Clicked = ShowGroupsPage,
						Visible = !ViewModel.IsFreeBimProject
					},
					// Offline
					new NavigateFormEntry
					{
						Label = L.T("Prepare for offline"),
						Image = "ModuleCloudDownload.png",
						Clicked = PrepareForOffline,
						CellAccessory = AccessoryType.None
					},
					// Qr Code
					new NavigateFormEntry
					{
						Label = L.T("Scan QR code"),
						Image = "ModuleQR.png",
						Clicked = ScanQRClick,
						CellAccessory = AccessoryType.None,
						Visible = !ViewModel.IsFreeBimProject
					},
					// Help
					new NavigateFormEntry
					{
						Label = L.T("Help"),
						Image = "ModuleHelp.png",
						Clicked = OpenHelp,
						CellAccessory = AccessoryType.None
					},
					// About
					new NavigateFormEntry
					{
						Label = L.T("About"),
						Image = "ModuleInfo.png",
						Clicked = AboutApp,
						CellAccessory = AccessoryType.None
					},
					new NavigateFormEntry
					{
						Label = "Super Admin",
						Image = "ModuleSuperAdmin.png",
						Clicked = OpenSuperAdminUtilities,
						CellAccessory = AccessoryType.None,
						Visible = UserData.IsSuperAdmin
					}
				}
			});

			// Log out
			sections.Add(new FormSection
			{
				Children = new List<FormEntry>
				{
					new UserProfileEntry(ViewModel, nameof(MoreViewModel.UserProfileData), "")
					{
						// Hidden for demo users; a tap edits the profile, and a long press offers
						// editing or sending diagnostic data.
						CellAccessory = AccessoryType.DetailDisclosure,
						Clicked = EditUserProfile,
						LongPressed = UserLongPressed,
						Visible = !UserData.IsDemoUser
					},
					new ButtonFormEntry
					{
						Value = L.T("Log out"),
						TextColor = Color.Red,
						Clicked = LogOut
					}
				}
			});

			return sections;
		}

		/// <summary>
		/// A card is added only when the user has not dismissed it before and notifications are
		/// still off.
		/// </summary>
		private void TryAddingNotificationCard()
		{
			if (!FieldPushNotifications.UserDismissedNotificationCard &&
			    !FieldPushNotifications.NotificationsEnabled)
			{
				NotificationCard = new NotificationPermissionCard(
					L.T("Get notified of new tasks and unsent items in your outbox"));
				Table.Header = NotificationCard;
				NotificationCard.TurnOnClicked += NotificationCard_TurnOnClicked;
				NotificationCard.LaterClicked += NotificationCard_LaterClicked;
			}
		}

		/// <summary>
		/// Setting the dismissed flag first means TryAddingNotificationCard will not create a card
		/// again, even when no card is currently in the header.
		/// </summary>
		public void TryDisposingNotificationPermissionCard()
		{
			FieldPushNotifications.UserDismissedNotificationCard = true;

			// Only try disposing, since the card might have been disposed already in the Appearing event
			if (Table.Header is NotificationPermissionCard currentCard)
			{
				currentCard.TurnOnClicked -= NotificationCard_TurnOnClicked;
				currentCard.LaterClicked -= NotificationCard_LaterClicked;
				currentCard.Dispose();
				Table.Header = null;
			}
		}

		/// <summary>
		/// Notifications are marked enabled before starting them; the card is removed only if
		/// TryStartingNotifications reports success, otherwise it stays visible.
		/// </summary>
		private async void NotificationCard_TurnOnClicked(object sender, EventArgs e)
		{
			FieldPushNotifications.NotificationsEnabled = true;

			if (await FieldPushNotifications.TryStartingNotifications())
			{
				TryDisposingNotificationPermissionCard();
			}
		}

		/// <summary>
		/// "Later" shows a reminder, then dismisses the card permanently through the flag.
		/// </summary>
		private async void NotificationCard_LaterClicked(object sender, EventArgs e)
		{
			await DisplayAlert(null,
				L.T("Push notifications settings can always be changed in your profile page."),
				L.T("OK"));

			TryDisposingNotificationPermissionCard();
		}

		private async void ScanQRClick()
		{
			// Drawing codes are resolved through a web service call, so scanning is refused while
			// offline; a missing camera permission returns without any message.
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				await DisplayAlert(L.T("No connection"), L.T("You must be online to scan QR codes."), L.T("OK"));
				return;
			}

			if (!await ScanQRPage.HasCameraPermission())
			{
				return;
			}

			// GenericQRParser.ParseQR turns scanned text into the typed objects handled in
			// QRPage_OnScanned. All three handlers are detached again in QRPage_OnPopped.
			var scanQRPage = new ScanQRPage(GenericQRParser.ParseQR);
			scanQRPage.QRScanned += QRPage_OnScanned;
			scanQRPage.Closed += QRPage_OnClosed;
			scanQRPage.Popped += QRPage_OnPopped;
			await Navigation.PushModalAsyncFixed(scanQRPage);
		}

		private void QRPage_OnPopped(object sender, EventArgs e)
		{
			ScanQRPage page = (ScanQRPage) sender;
			page.QRScanned -= QRPage_OnScanned;
			page.Closed -= QRPage_OnClosed;
			page.Popped -= QRPage_OnPopped;
		}

		// Close QR page
		private async void QRPage_OnClosed(object sender, EventArgs e)
		{
			// Closing the scanner without a result just pops the modal.
			await Navigation.PopModalAsyncFixed();
		}

		// Handle found QR link
		private async void QRPage_OnScanned(object sender, object qrObject)
		{
			// The scanner is popped first, so the following popups and pages open above this page.
			await Navigation.PopModalAsyncFixed();

			// Handle handle DrawingQR
			if (qrObject is DrawingQRObject drawingQrObject)
			{
				try
				{
					// Loading popup
					await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Loading") + "..."));

					// Shows a loading popup, fetches the drawing info, then replaces the loading
					// popup with a result popup whose action opens the latest file.
					var url = drawingQrObject.DrawingCheckURL;

					ResponseAPP_DrawingQRInfo resp = await WS.Field.GetQRDrawingInfoAsync(url);
					await Navigation.PopPopupAsyncFixed(); // Close popup

					var popup = new ScanQRResultPopup(resp.Value, () => ShowLatestFile(resp.Value));
					await Navigation.PushPopupAsyncFixed(popup);
				}
				catch (Exception e)
				{
					// Closes the loading popup, then picks the alert title: an "InvalidUserInput"
					// server error shows the server's message, and any other error shows a generic
					// text. The alert runs on the main thread and the error is reported.
					await Navigation.PopPopupAsyncFixed(); // Close popup
					string title;
					if (e is ServerException serverException && serverException.ResultCode == "InvalidUserInput")
					{
						title = serverException.Message;
					}
					else
					{
						title = L.T("An error occurred");
					}
					Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert(title, null, L.T("OK"));
					});

					CalbedexUtil.ReportError(e);
				}
			}
			
			// Handle LandingPageQR codes
			if (qrObject is LandingPageQRObject qrLandingPageObject && qrLandingPageObject.ProjectID != ProjectCache.Instance.ProjectID)
			{
				// Landing page codes from a different project stop here with an alert.
				await DisplayAlert(L.T("Wrong project"), L.T("You are not in the project that the QR code belongs to."), L.T("OK"));
				return;
			}

			// Each recognised landing page type builds its own modal navigation page; any other
			// object leaves this null, so nothing is pushed.
			var navigationPage = (NavigationPage) null;
			if (qrObject is RoomLandingPageQRObject roomQRObject)
			{
				// Open Room landingpage
				navigationPage = new NavigationPage(new RoomLandingPage(roomQRObject.BuildingBaseID, roomQRObject.RoomExternalID, roomQRObject.RoomDisplayName, true));
			}
			else if (qrObject is ZoneLandingPageQRObject zoneQRObject)
			{
				// Open zone landingpage
				navigationPage = new NavigationPage(new ZoneLandingPage(zoneQRObject.ZoneName, true));
			}
			else if (qrObject is ElementGroupLandingPageQRObject elementQRObject)
			{
				// Open element group landingpage
				navigationPage = new NavigationPage(new Element3DLandingPage(elementQRObject.BuildingBaseID, elementQRObject.ElementUniqueID, elementQRObject.ElementName, true));
			}

			if (navigationPage != null)
			{
				await Navigation.PushModalAsyncFixed(navigationPage);
			}
		}

		private async void ShowLatestFile(APP_DrawingQRInfo info)
		{
			// Info from another project is handed to the app as an internal app link carrying that
			// project ID. An existing LatestDrawingID is preferred, and LatestUploadID is used
			// otherwise; the same rule picks DrawingPage or FileInfoPage for the current project.
			if (info.ProjectID != ProjectCache.Instance.ProjectID)
			{
				var appLink = info.LatestDrawingID.HasValue
					? new AppLink(AppLinkTypeEnum.OpenDrawing, AppLinkOrigin.InternalAppLink)
					{
						ItemID = info.LatestDrawingID.Value,
						ProjectID = info.ProjectID
					}
					: new AppLink(AppLinkTypeEnum.OpenAsset, AppLinkOrigin.InternalAppLink)
					{
						ItemID = info.LatestUploadID,
						ProjectID = info.ProjectID
					};
				((App) Application.Current).OpenAppLinkInAssociatedProject(appLink);
			}
			else
			{
				Page page;
				if (info.LatestDrawingID.HasValue)
				{
					page = new DrawingPage(
						new TaskFilter(), // Default filter (not going to use here however)
						info.LatestDrawingID.Value,
						true,
						false,
						true);
				}
				else
				{
					page = new FileInfoPage(info.LatestUploadID);
				}

				await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
			}
		}

		private void OpenSuperAdminUtilities()
		{
			// Super admin tools open as a popup rather than a pushed page.
			Navigation.PushPopupAsyncFixed(new SuperAdminPage());
		}

		private void ShowTasksPage()
		{
			Navigation.PushAsyncFixed(new TaskFoldersPage());
		}

		private void ShowFormsPage()
		{
			Navigation.PushAsyncFixed(new ChecklistFoldersPage(null));
		}

		private void ShowTestPlansPage()
		{
			Navigation.PushAsyncFixed(new ControlPlanFoldersPage(ControlPlanTypeEnum.TestPlan));
		}

		private void ShowInspectionPlanPage()
		{
			Navigation.PushAsyncFixed(new ControlPlanFoldersPage(ControlPlanTypeEnum.InspectionPlan));
		}

		private void ShowAddressBookPage()
		{
			Navigation.PushAsyncFixed(new AddressBookPage());
		}

		private void ShowGroupsPage()
		{
			Navigation.PushAsyncFixed(new GroupListPage());
		}

		private void ShowAnnouncementsPage()
		{
			Navigation.PushAsyncFixed(new AnnouncementsPage()
			{
				AnnouncementsLoaded = ClearAnnouncementBadgeNumber
			});
		}

		private void ShowActivities()
		{
			Navigation.PushAsyncFixed(new ActivityListPage());
		}

		private void ShowOutbox()
		{
			Navigation.PushAsyncFixed(new OutboxPage(false));
		}

		private void OpenHelp()
		{
			// The help address comes from FieldUtilities and opens outside the app.
			Device.OpenUri(new Uri(FieldUtilities.GetHelpVideosURL()));
		}

		private void PrepareForOffline()
		{
			var page = new OfflineMainPage();
			// The Popped handler detaches itself, so each offline page instance can trigger at
			// most one reset.
			page.Popped += OfflineMainPage_Popped;
			Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
		}

		private async void OfflineMainPage_Popped(object sender, EventArgs e)
		{
			var page = (OfflineMainPage) sender;
			page.Popped -= OfflineMainPage_Popped;
			// If any data was cleared, reset the main page, since old data might still be shown
			if (page.HasClearedOfflineData)
			{
				// On android it's a bit unstable if we reset the page immediately
				await Task.Delay(250);
				ModulesTabbedPage.ResetModulesTabbedPage();
			}
		}

		private async void LogOut()
		{
			// Only a confirmed log out stops the version check and then logs out.
			if (await DisplayAlert(L.T("Are you sure you want to log out?"), null, L.T("Log out"), L.T("Cancel")))
			{
				// Stop automatic detection of app and minimum versions
				VersionCheckBase.Instance.Stop();
				ModulesTabbedPage.LogOut();
				Analytics.TrackEvent("User", "Log out");
			}
		}

		private async void AboutApp()
		{
			await DisplayAlert(L.T("About"), Common.Utilities.Utilities.GetAppDetails(), L.T("OK"));
		}

		private async void UserLongPressed()
		{
			// Long press does nothing on free-BIM projects.
			if (ProjectCache.Instance.ProjectConfiguration.Project?.HasModuleFreeBim == true)
				return;


			var diagnosticButton = L.T("Send diagnostic data");
			var editButton = L.T("Edit profile");
			// The returned button text is compared with the same translated strings; Cancel or
			// dismissing the sheet matches neither, so nothing happens.
			var result = await DisplayActionSheet(null, L.T("Cancel"), null, editButton, diagnosticButton);
			if (result == editButton)
			{
				EditUserProfile();
			}
			else if (result == diagnosticButton)
			{
				SendDiagnosticData();
			}
		}

		private void EditUserProfile()
		{
			var page = new EditUserProfilePage();
			page.Saved += EditUserProfilePage_OnSaved;
			// Both handlers are removed again in EditUserProfilePage_OnPopped.
			page.Popped += EditUserProfilePage_OnPopped;
			Navigation.PushModalAsyncFixed(
				new ExtendedNavigationPage(page));
		}

		private void EditUserProfilePage_OnPopped(object sender, EventArgs e)
		{
			var page = (EditUserProfilePage) sender;
			page.Saved -= EditUserProfilePage_OnSaved;
			page.Popped -= EditUserProfilePage_OnPopped;
		}

		private async void EditUserProfilePage_OnSaved(object sender, UserProfileData userProfileData)
		{
			// Closes the editor first. When the static MoreViewModel.UpdateUserProfileData returns
			// false, this page refreshes the profile entry itself.
			await Navigation.PopModalAsyncFixed();
			if (!MoreViewModel.UpdateUserProfileData(userProfileData))
			{
				ViewModel.UpdateUserProfileEntryData();
			}
		}

		// Text displayed in the status bar
		private void SetTopStatusBarMessage(ProjectItem currentProject)
		{
			// If there is no end date set; do not enable
			if (currentProject.EndDate == null) return;

			// Example: 3.5 days left on a normal project falls in the range above zero and below
			// 15 days, and Days gives 3, so the message is "Project expires in 3 days". With 20
			// days left, no message is set. A null TranslateNumber result becomes an empty string.
			TimeSpan timeLeft = currentProject.EndDate.Value - DateTime.UtcNow;

			// Trial projects always get a message: TotalDays is truncated, so 0.4 days left gives
			// 0 and "Trial expires today", and a past end date gives "Trial expired".
			if (currentProject.IsTrial)
			{
				// Trial project
				TopStatusBar.Message = DateTime.UtcNow < currentProject.EndDate
					? Language.TranslateNumber((int) timeLeft.TotalDays, "Trial expires today", "Trial expires in one day", "Trial expires in {0} days") ?? ""
					: L.T("Trial expired");
			}
			else if (TimeSpan.Zero < timeLeft && timeLeft < TimeSpan.FromDays(15))
			{
				// Normal project, expiration
				TopStatusBar.Message = Language.TranslateNumber((int) timeLeft.Days, "Project expires today", "Project expires in 1 day", "Project expires in {0} days") ?? "";
			}
			else if (DateTime.UtcNow > currentProject.EndDate)
			{
				// Normal project, expired
				TopStatusBar.Message = L.T("Project has expired");
			}

			// Colours are applied only when one of the branches set a message.
			if (!string.IsNullOrEmpty(TopStatusBar.Message))
			{
				TopStatusBar.MessageBackgroundColor = Color.Gold;
				TopStatusBar.MessageColor = Color.Gray;
			}
		}

		public void ClearAnnouncementBadgeNumber()
		{
		}

		public async void UpdateAnnouncementBadgeNumber()
		{
		}

		private async void SendDiagnosticData()
		{
			// Diagnostics are only sent while online.
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				await DisplayAlert(L.T("No connection"), L.T("You must be online to send diagnostic data."),
					L.T("OK"));
				return;
			}

			IFileSystem fs = DependencyService.Get<IFileSystem>();
			// The text file is written into the root folder before the file search, so the search
			// below can pick it up.
			WriteDiagnosticData(Path.Combine(fs.RootFolderPath, "Diagnostic_data.txt"));

			// The parent of the root folder is searched recursively, so files with these two names
			// at any depth below it are included, and more than one match per name is possible.
			string folderPath = Path.GetDirectoryName(fs.RootFolderPath);
			var filesInDirectory = fs.GetDirectoryFiles(folderPath, true);

			var fileNames = new[] { "Outbox.db3", "Diagnostic_data.txt" };
			var filePaths = filesInDirectory.Where(x => fileNames.Contains(Path.GetFileName(x))).ToList();

			bool failed = false;
			// The email plus a new GUID gives each send its own remote folder name.
			var folderName = ViewModel.UserProfileData.Email + " " + Guid.NewGuid();

			await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Sending data") + "..."));

			var outboxFolderPath = OutboxExtensions.OutboxBinaryFolderPath;
			if (Directory.Exists(outboxFolderPath))
			{
				// The zip is placed next to the outbox folder. An existing zip is deleted first
				// because ZipFile.CreateFromDirectory throws when the destination file exists.
				var outboxZipFilePath = Path.Combine(Path.GetDirectoryName(outboxFolderPath), "Outbox.zip");
				if (File.Exists(outboxZipFilePath))
				{
					File.Delete(outboxZipFilePath);
				}

				try
				{
					// Runs on the thread pool without compression. The base directory is included,
					// so archive entries start with the outbox folder's name.
					await Task.Run(() =>
						System.IO.Compression.ZipFile.CreateFromDirectory(outboxFolderPath, outboxZipFilePath, CompressionLevel.NoCompression, true));

					filePaths.Add(outboxZipFilePath);
				}
				catch (Exception e)
				{
					CalbedexUtil.ReportError(e);
					failed = true;
					// A compression failure skips all uploads, but the loading popup is still
					// closed below.
					await DisplayAlert("Outbox failed to compress", e.Message, "OK");
				}
			}

			if (!failed)
			{
				// Each file is read and uploaded on the thread pool. A failing file sets the flag
				// and shows its own alert on the main thread, and all uploads finish before the
				// popup closes.
				var service = WS.GetFieldService(3600);
				await Task.WhenAll(filePaths.Select(f => Task.Run(async () =>
				{
					var fileName = Path.GetFileName(f);
					try
					{
						var content = fs.ReadAllBytes(f);
						await service.BackupFile2Async(folderName, fileName, content);
					}
					catch (Exception e)
					{
						failed = true;
						CalbedexUtil.ReportError(e);
						Device.BeginInvokeOnMainThread(() =>
						{
							DisplayAlert(fileName + " failed to upload", e.Message, "OK");
						});
					}
				})).ToArray());
			}

			// Closed on every path; the success alert appears only when no step failed.
			await Navigation.PopPopupAsyncFixed(); // Close popup

			if (!failed)
			{
				await DisplayAlert(null, "Diagnostic data was successfully sent to Calbedex!", "OK");
			}
		}

		private void WriteDiagnosticData(string filePath)
		{
			// Each pair begins with CRLF, so the text reads "Diagnostic data:" followed by one
			// "key: value" line per item, for example "User e-mail: …".
			string GetDataLine(string key, string value)
				=> "\r\n" + key + ": " + value;

			var data = "Diagnostic data:";
			data += GetDataLine("User e-mail", UserData.Email);
			data += GetDataLine("App version", DependencyServiceFactory.AppUtils.GetAppVersion());
			data += GetDataLine("App version code", DependencyServiceFactory.AppUtils.GetAppVersionCode());
			data += GetDataLine("OS version", DependencyServiceFactory.AppUtils.GetOSVersion());
			data += GetDataLine("Device model", DependencyServiceFactory.AppUtils.GetDeviceModel());
			data += GetDataLine("Device language", DependencyServiceFactory.AppUtils.GetDeviceLanguage());

			DependencyServiceFactory.FileSystem.WriteAllText(filePath, data);
		}

		#region Outbox
		/// <summary>
		/// Every outbox handler refreshes the same count, whichever action changed.
		/// </summary>
		void TaskOutbox_Changed(object sender, TaskAction e)
		{
			ViewModel.UpdateOutbox();
		}

		void ChecklistOutbox_Changed(object sender, ChecklistAction e)
		{
			ViewModel.UpdateOutbox();
		}

		void ControlPlanRegistrationOutbox_Changed(object sender, ControlPlanRegistrationAction e)
		{
			ViewModel.UpdateOutbox();
		}

		void CaptureOutbox_Changed(object sender, CaptureAction e)
		{
			ViewModel.UpdateOutbox();
		}
		#endregion
	}
}
