/*
 * Fetches the user's profile from the web service into Data, exposes its fields as bindable
 * properties and commits the edited object back in Save. The constructor and RefreshCommand both
 * run SetData, which enables accepting and raises DataLoaded only after a successful fetch.
 * Profile setters write straight into Data and set IsChanged. The notification and album switches
 * live in local fields and reach device settings only in Save, after the commit succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Xamarin.Forms;
using Field.Service;
using System.Collections.Generic;
using Field.Caching.Synchronization;

namespace Field.ViewModels
{
	internal sealed class EditUserProfileViewModel : Common.ViewModels.ViewModelBase
	{
		/// <summary>
		/// SetData replaces this instance after a fetch, so every property reads the current one
		/// rather than holding its own copy.
		/// </summary>
		public UserProfileData Data = new UserProfileData();

		#region Events

		public EventHandler DataLoaded;

		#endregion

		#region Properties

		/// <summary>
		/// Tags the project-language item from GetLanguageListItems; real language items carry
		/// their ID in MatchName instead.
		/// </summary>
		public readonly string PROJECTLANG = "useprojectlanguage";
		private bool _AcceptEnabled;
		private bool _AutoSaveToAlbumEnabled;
		private bool _NotificationsEnabled;

		public string FirstName
		{
			get
			{
				return Data.FirstName;
			}
			set
			{
				Data.FirstName = value;
				OnPropertyChanged("FirstName");
				IsChanged = true;
			}
		}

		public string LastName
		{
			get
			{
				return Data.LastName;
			}
			set
			{
				Data.LastName = value;
				OnPropertyChanged("LastName");
				IsChanged = true;
			}
		}

		public string Company
		{
			get
			{
				return Data.Company;
			}
			set
			{
				Data.Company = value;
				OnPropertyChanged("Company");
				IsChanged = true;
			}
		}

		public string Phone
		{
			get
			{
				return Data.Phone;
			}
			set
			{
				Data.Phone = value;
				OnPropertyChanged("Phone");
				IsChanged = true;
			}
		}

		public bool UseProjectLanguage
		{
			get
			{
				return Data.LanguagePerProject;
			}
			set
			{
				Data.LanguagePerProject = value;
				OnPropertyChanged("UseProjectLanguage");
				OnPropertyChanged("LanguageName");
				IsChanged = true;
			}
		}

		/// <summary>
		/// In project mode, shows the project language inside a translated label. Otherwise
		/// Data.Language is looked up in Data.Languages, giving null if either is missing or there
		/// is no match.
		/// </summary>
		public string LanguageName => UseProjectLanguage ? string.Format("Project language ({0})".T(), ProjectLanguageName) : Data.Languages?.FirstOrDefault(l => l.LanguageID == Data.Language)?.LanguageName;

		public string LanguageID
		{
			get
			{
				return Data.Language;
			}
			set
			{
				Data.Language = value;
				OnPropertyChanged("LanguageID");
				OnPropertyChanged("LanguageName");
				IsChanged = true;
			}
		}

		public bool AcceptEnabled
		{
			get
			{
				return _AcceptEnabled;
			}
			set
			{
				_AcceptEnabled = value;
				OnPropertyChanged("AcceptEnabled");
			}
		}

		public bool NewTaskEmail
		{
			get
			{
				return Data.NewTaskEmail;
			}
			set
			{
				Data.NewTaskEmail = value;
				OnPropertyChanged("NewTaskEmail");
				IsChanged = true;
			}
		}

		public bool DailySummaryEmail
		{
			get
			{
				return Data.DailyTaskSummaryEmail;
			}
			set
			{
				Data.DailyTaskSummaryEmail = value;
				OnPropertyChanged("DailySummaryEmail");
				IsChanged = true;
			}
		}

		public string BoxFilesChangesSummaryEmailLabel
		{
			get
			{
				// Null when the stored value matches none of the four options.
				return BoxFileChangesEmailOptions.FirstOrDefault(x => x.ID == (int)Data.BoxFileChangesSummaryEmail)?.Name;
			}
		}

		public AutoMailMaximumTimeSpanEnum BoxFilesChangesSummaryEmail
		{
			get
			{
				return Data.BoxFileChangesSummaryEmail;
			}
			set
			{
				Data.BoxFileChangesSummaryEmail = value;
				OnPropertyChanged("BoxFilesChangesSummaryEmailLabel");
				IsChanged = true;
			}
		}

		public List<ListItem> BoxFileChangesEmailOptions
		{
			get
			{
				// Rebuilt on each read so Checked tracks the current value: with Maximum24Hours
				// stored, only Daily is checked.
				var options = new List<ListItem>
				{
					new ListItem() { ID = (int)AutoMailMaximumTimeSpanEnum.NoEmail, Name = "Never".T() },
					new ListItem() { ID = (int)AutoMailMaximumTimeSpanEnum.Maximum3Hours, Name = "Every 3 hours".T() },
					new ListItem() { ID = (int)AutoMailMaximumTimeSpanEnum.Maximum24Hours, Name = "Daily".T() },
					new ListItem() { ID = (int)AutoMailMaximumTimeSpanEnum.Maximum168Hours, Name = "Weekly".T() }
				};
				options.ForEach(x => x.Checked = (int)BoxFilesChangesSummaryEmail == x.ID);
				return options;
			}
		}

		public bool AutoSaveToAlbumEnabled
		{
			get
			{
				return _AutoSaveToAlbumEnabled;
			}
			set
			{
				_AutoSaveToAlbumEnabled = value;
				OnPropertyChanged("AutoSaveToAlbumEnabled");
				IsChanged = true;
			}
		}

		public bool NotificationsEnabled
		{
			get
			{
				return _NotificationsEnabled;
			}
			set
			{
				_NotificationsEnabled = value;
				OnPropertyChanged("NotificationsEnabled");
				IsChanged = true;
			}
		}

		public string ProjectLanguageName => Data.Languages?.FirstOrDefault(l => l.LanguageID == Data.ProjectLanguage)?.LanguageName;

		/// <summary>
		/// Set by the editing setters, including SetData's assignments of the two device switches;
		/// not reset in this class.
		/// </summary>
		public bool IsChanged;

		#endregion

		#region Constructors

		public EditUserProfileViewModel()
		{
			this.PageTitle = "Settings".T();
			this.RefreshCommand = new Common.Utilities.ClickCommand(SetData);
			this.NoDataDetail = "Please check your internet connection and try again.".T();

			// SetData is async void, so construction returns before the profile arrives;
			// DataLoaded signals completion.
			SetData();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Offline and error paths clear IsBusy but leave NoData true and AcceptEnabled false, so
		/// an unloaded profile cannot be accepted.
		/// </summary>
		private async void SetData()
		{
			NoData = true;
			IsBusy = true;
			AcceptEnabled = false;
			this.SetStatusChanged();

			if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				NoDataText = "No connection".T();
				IsBusy = false;
				this.SetStatusChanged();
				return;
			}

			try
			{
				// Edits made before the fetch returns are lost with the old Data.
				Data = (await Field.Services.WS.Field.GetUserProfileAsync()).Value;

				// A switch shows on only if the stored setting is on and the OS permission is
				// granted; the permission is checked only when the setting is on.
				var notificationsEnabled = Field.Utilities.FieldPushNotifications.NotificationsEnabled;
				if (notificationsEnabled)
					notificationsEnabled = await PermissionUtil.CheckPermission(Permission.Notifications);
				NotificationsEnabled = notificationsEnabled;

				var autoSaveToAlbumEnabled = PhotoUtil.AutoSaveToAlbumEnabled;
				if (autoSaveToAlbumEnabled)
					autoSaveToAlbumEnabled = await PermissionUtil.CheckPermission(Device.RuntimePlatform == Device.Android ? Permission.FileWrite : Permission.Photos);
				AutoSaveToAlbumEnabled = autoSaveToAlbumEnabled;
			}
			catch (Exception)
			{
				NoDataText = "An error occurred".T();
				IsBusy = false;
				this.SetStatusChanged();
				return;
			}

			// Data was replaced, not mutated, so the bound profile fields are re-announced.
			OnPropertyChanged("FirstName");
			OnPropertyChanged("LastName");
			OnPropertyChanged("Company");
			OnPropertyChanged("Phone");
			OnPropertyChanged("LanguageName");
			OnPropertyChanged("UseProjectLanguage");
			OnPropertyChanged("NewTaskEmail");
			OnPropertyChanged("DailySummaryEmail");
			OnPropertyChanged("BoxFilesChangesSummaryEmailLabel");

			this.NoData = false;
			IsBusy = false;
			AcceptEnabled = true;
			this.SetStatusChanged();
			this.DataLoaded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The project-language item comes first, and a real language is checked only when project
		/// language is off, so the two are never checked together. Throws if Data.Languages is
		/// null, which LanguageName tolerates.
		/// </summary>
		public List<ListItem> GetLanguageListItems()
		{
			var L = new List<ListItem>
			{
				new ListItem() { Name = string.Format("Project language ({0})".T(), ProjectLanguageName), Checked = UseProjectLanguage, Data = PROJECTLANG }
			};
			var languageItems = Data.Languages.Select(l => new ListItem() { Name = l.LanguageName, Checked = l.LanguageID == Data.Language && !UseProjectLanguage, MatchName = l.LanguageID }).ToList();

			L.AddRange(languageItems);
			return L;
		}

		/// <summary>
		/// If starting fails, the stored flag is switched back off while this view model's
		/// NotificationsEnabled stays true.
		/// </summary>
		private async Task SetNotification()
		{
			Field.Utilities.FieldPushNotifications.NotificationsEnabled = NotificationsEnabled;

			if (NotificationsEnabled)
			{
				if (!await Field.Utilities.FieldPushNotifications.TryStartingNotifications())
					Field.Utilities.FieldPushNotifications.NotificationsEnabled = false;
			}
			else
			{
				Field.Utilities.FieldPushNotifications.Stop();
			}
		}

		/// <summary>
		/// Returns true only if the commit and both device settings succeed; otherwise it shows an
		/// alert and returns false. Device settings are written after the commit, so a failed
		/// commit leaves them unchanged.
		/// </summary>
		public async Task<bool> Save()
		{
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				await Navigation.DisplayAlert("No connection".T(), "You must be online to save.".T(), "OK".T());
				return false;
			}

			try
			{
				await Field.Services.WS.Field.CommitUserProfileAsync(Data);
				PhotoUtil.AutoSaveToAlbumEnabled = AutoSaveToAlbumEnabled;
				await SetNotification();
			}
			catch (System.Exception)
			{
				await Navigation.DisplayAlert("Error".T(), "Could not save data.".T(), "OK".T());
				return false;
			}

			return true;
		}

		#endregion
	}
}
