/*
 * Backs the page titled for the modules tab: which module entries show is read from the project
 * once, at construction. Busy state, the profile header and the outbox badge are refreshed from
 * project-cache events and background tasks. Cache status handlers attached in the constructor are
 * detached in DisposeViewModel. A static helper copies a saved profile into UserData, then reports
 * whether the active language no longer matches, after resetting the tabbed page.
 */
using Common.Utilities;
using System;
using Xamarin.Forms;
using Common.ViewModels;
using System.Threading.Tasks;
using Common.Models;
using Field.Service;
using Field.Caching;
using Field.Views;
using Field.Utilities;
using Field.Caching.Synchronization;

namespace Field.ViewModels
{
	internal class MoreViewModel : ViewModelBase
	{
		private bool _IsFreeBIMProject;
		private Controls.Form.UserProfileEntry.Data _UserProfileData;
		private string _OutboxNumber;
		private bool _ShowOutbox;
		private bool _ShowTestPlans;
		private bool _ShowInspectionPlans;
		private bool _ShowForms;
		private bool _ShowTasks;

		public bool IsFreeBimProject
		{
			get
			{
				return _IsFreeBIMProject;
			}
			set
			{
				_IsFreeBIMProject = value;
				OnPropertyChanged("IsFreeBimProject");
			}
		}

		public Controls.Form.UserProfileEntry.Data UserProfileData
		{
			get
			{
				return _UserProfileData;
			}
			set
			{
				_UserProfileData = value;
				OnPropertyChanged("UserProfileData");
			}
		}

		public string OutboxNumber
		{
			get
			{
				return _OutboxNumber;
			}
			set
			{
				_OutboxNumber = value;
				OnPropertyChanged("OutboxNumber");
			}
		}

		public bool ShowOutbox
		{
			get
			{
				return _ShowOutbox;
			}
			set
			{
				_ShowOutbox = value;
				OnPropertyChanged("ShowOutbox");
			}
		}

		public bool ShowTestPlans
		{
			get
			{
				return _ShowTestPlans;
			}
			set
			{
				_ShowTestPlans = value;
				OnPropertyChanged("ShowTestPlans");
			}
		}

		public bool ShowInspectionPlans
		{
			get
			{
				return _ShowInspectionPlans;
			}
			set
			{
				_ShowInspectionPlans = value;
				OnPropertyChanged("ShowInspectionPlans");
			}
		}

		public bool ShowForms
		{
			get
			{
				return _ShowForms;
			}
			set
			{
				_ShowForms = value;
				OnPropertyChanged("ShowForms");
			}
		}

		public bool ShowTasks
		{
			get
			{
				return _ShowTasks;
			}
			set
			{
				_ShowTasks = value;
				OnPropertyChanged("ShowTasks");
			}
		}

		public MoreViewModel(ProjectItem currentProject)
		{
			this.PageTitle = ModulesUtilities.TabName(ModulesTabbedPage.FieldTab.Modules);

			IsFreeBimProject = currentProject.HasModuleFreeBim;
			ShowTestPlans = currentProject.TestPlansEnabled;
			ShowInspectionPlans = currentProject.InspectionPlansEnabled;
			ShowForms = currentProject.FormsEnabled;
			ShowTasks = currentProject.Modules.Contains(CalbedexFieldModuleEnum.Field);

			// Both handlers keep this view model referenced by the caches until DisposeViewModel
			// removes them.
			ProjectCache.Instance.Bim.StatusChanged += Bim_StatusChanged;
			ProjectCache.Instance.ProjectConfiguration.StatusChanged += ProjectConfiguration_StatusChanged;
			this.PullToRefreshCommand = new ClickCommand(this.PullToRefresh);
		}

		private void PullToRefresh()
		{
			IsPullingToRefresh = true;
			this.Update(false);
			this.UpdateOutbox();
		}


		public void Update(bool loadFromCache = false)
		{
			// Updates the caches off the UI thread; UpdateBusy then ends pull-to-refresh only if
			// neither cache is still updating.
			Task.Run(() =>
			{
				ProjectCache.Instance.UpdateCaches(loadFromCache, true);

				UpdateBusy();
			});
		}

		private void UpdateBusy()
		{
			// Read before marshalling to the main thread; this path can only end pull-to-refresh,
			// never start it.
			bool updating = ProjectCache.Instance.Bim.Updating || ProjectCache.Instance.ProjectConfiguration.Updating;
			Device.BeginInvokeOnMainThread(() =>
			{
				if (IsPullingToRefresh && !updating)
					IsPullingToRefresh = false;
			});
		}

		/// <summary>
		/// Rebuilds the profile header on every configuration status change, failed or not.
		/// </summary>
		private void ProjectConfiguration_StatusChanged(object sender, bool failed)
		{
			UpdateBusy();
			UpdateUserProfileEntryData();
		}

		public void UpdateUserProfileEntryData()
		{
			// A new object is assigned so the setter raises a change notification.
			UserProfileData = new Controls.Form.UserProfileEntry.Data()
			{
				Name = UserData.DisplayedName,
				Email = UserData.Email,
				ShowBadge = FieldUtilities.ShowPhoneRequired
			};
		}

		private void Bim_StatusChanged(object sender, EventArgs e)
		{
			UpdateBusy();
		}

		public void UpdateOutbox()
		{
			// The setters below raise change notifications from this background thread, unlike
			// UpdateBusy.
			Task.Run(() =>
			{
				var outboxCount = RegistrationUtilities.GetTotalOutboxCount();
				// A null count hides the outbox and shows "0"; any number, even 0, shows it.
				ShowOutbox = outboxCount != null;
				OutboxNumber = outboxCount == null ? "0" : outboxCount.ToString();
				ModulesTabbedPage.UpdateModuleTabBadge(outboxCount);
			});
		}

		public override void DisposeViewModel()
		{
			ProjectCache.Instance.Bim.StatusChanged -= Bim_StatusChanged;
			ProjectCache.Instance.ProjectConfiguration.StatusChanged -= ProjectConfiguration_StatusChanged;
		}

		public static bool UpdateUserProfileData(UserProfileData userProfileData)
		{
			// A null last name still leaves a trailing space after the first name.
			UserData.DisplayedName = userProfileData.FirstName + " " + userProfileData.LastName;
			UserData.PhoneNumber = userProfileData.Phone;
			UserData.UseProjectLanguage = userProfileData.LanguagePerProject;
			UserData.UserLanguageID = userProfileData.Language;
			UserData.SaveSettings();

			ModulesTabbedPage.UpdateModuleTabBadge();

			// Tolerates a missing user cache or project list; a null language ID is passed to
			// GetPreferredLanguage.
			ProjectItem projectItem = UserCache.Instance?.ProjectListCache?.GetProjectItem(UserData.ProjectID);
			string projectLanguage = FieldLanguageUtilities.GetPreferredLanguage(projectItem?.LanguageID);
			// The comparison is case-insensitive, so "da" and "DA" match; a mismatch resets the
			// tabbed page and returns true.
			if (!string.Equals(Common.Utilities.Language.LanguageID, projectLanguage, StringComparison.OrdinalIgnoreCase))
			{
				ModulesTabbedPage.ResetModulesTabbedPage();
				return true;
			}

			return false;
		}
	}
}
