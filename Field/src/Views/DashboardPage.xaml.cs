/*
 * Builds a project dashboard with announcement, inbox and activity cards, each bound to its own
 * view model, and sends taps on card headers, footers and entries to other pages. The constructor
 * creates the page view model, attaches the card view models, runs a first update and subscribes
 * to project configuration cache changes. DisposePage removes that subscription. Each cache change
 * refreshes the project item and re-checks whether the new-registration toolbar button should be
 * added. Entry handlers find the tapped item by reading the tapped view's binding context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Controls;
using Field.DependencyServices;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.Views.Popups;
using MR.Gestures;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Field.Views
{
	public partial class DashboardPage
	{
		/// <summary>
		/// Page view model; it also holds the card view models and the current project that decides
		/// whether the compose button is shown.
		/// </summary>
		DashboardViewModel ViewModel;
		/// <summary>
		/// Stays true until the first OnAppearing, so the first appearance does not repeat the
		/// update the constructor already ran.
		/// </summary>
		private bool JustCreated = true;
		public DashboardPage(ProjectItem currentProject)
		{
			ViewModel = new DashboardViewModel(currentProject);
			BindingContext = ViewModel;
			InitializeComponent();

			BackgroundColor = DependencyService.Get<IFieldUtils>().TableViewBackgroundColor;

			// Must run after InitializeComponent, because the card views that receive binding
			// contexts are created there.
			ViewModel.CardViewModels = SetupAndGetCardViewModels(currentProject);

			ViewModel.Update(true);

			UpdateComposeButton();

			// Removed again in DisposePage; until then the cache holds a reference to this page
			// through the handler.
			Field.Caching.ProjectCache.Instance.ProjectConfiguration.CacheChanged += ProjectConfigurationOnCacheChanged;

			// The tap handler ignores its arguments, so the gesture argument is passed only as the
			// sender.
			SafetyObservationButton.AddClickGesture(x => SafetyObservationButton_OnTapped(x, EventArgs.Empty));
		}

		private void ProjectConfigurationOnCacheChanged(object sender, EventArgs e)
		{
			// Either ProjectConfiguration or its Project may be null here; the view model then
			// keeps its current project, but the button check still runs.
			var item = Field.Caching.ProjectCache.Instance.ProjectConfiguration?.Project;
			if (item != null)
				ViewModel.UpdateProjectItem(item);

			UpdateComposeButton();
		}

		void UpdateComposeButton()
		{
			// When the project does not allow registrations, nothing is changed here.
			if (RegistrationUtilities.CanCreateRegistrationsOnProject(ViewModel.CurrentProject))
			{
				AddToolbarItems();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Trace: the constructor calls Update(true); the first appearance skips Update and
			// only calls UpdateBusy; every later appearance calls Update(false) and then
			// UpdateBusy.
			if (!JustCreated)
				ViewModel?.Update(false);
			ViewModel?.UpdateBusy();
			JustCreated = false;
		}

		/// <summary>
		/// The same instances become both the card binding contexts and the returned list, in the
		/// order announcements, inbox, activities.
		/// </summary>
		public List<IDashboardCardViewmodel> SetupAndGetCardViewModels(ProjectItem currentProject)
		{
			var announcementViewModel = new DashboardAnnouncementCardViewModel(currentProject);
			CardViewAnnouncements.BindingContext = announcementViewModel;

			var inboxViewModel = new DashboardInboxCardViewModel(currentProject);
			CardViewInbox.BindingContext = inboxViewModel;

			var activitiesViewModel = new DashboardActivitiesCardViewModel(currentProject);
			CardViewActivities.BindingContext = activitiesViewModel;

			var result = new List<IDashboardCardViewmodel>
			{
				announcementViewModel,
				inboxViewModel,
				activitiesViewModel,
			};

			return result;
		}

		DashboardTaskItem GetTaskItem(object sender)
		{
			// Yields null when the sender is not a BindableObject or its context is another type;
			// the callers then do nothing.
			return (sender as BindableObject)?.BindingContext as DashboardTaskItem;
		}

		private void DashboardEntryView_OnDashboardTaskEntryTapped(object sender, EventArgs e)
		{
			var taskItem = GetTaskItem(sender);
			if (taskItem != null)
			{
				TaskUtilities.ShowTask(this, taskItem.Task);
			}
		}

		private void CardViewInbox_OnHeaderClicked(object sender, EventArgs e)
		{
			// Takes the first Inbox-type folder from the cached task folders; a null Folders list
			// or a missing inbox gives null.
			var inboxFolder = ProjectCache.Instance.TaskFolder.Folders?.FirstOrDefault(x => x.FolderType == APP_TaskFolderTypeEnum.Inbox);
			if (inboxFolder == null)
			{
				// With a connection the user is asked to try again later; without one, only a
				// no-connection alert is shown.
				if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
					CalbedexUtil.GetCurrentPage().DisplayAlert(L.T("Project configuration is updating"), L.T("Please try again later."), L.T("OK"));
				else
					CalbedexUtil.GetCurrentPage().DisplayAlert(L.T("No connection"), null, L.T("OK"));
				return;
			}
			Navigation.PushAsyncFixed(new TaskListPage(inboxFolder), true);
		}
		private void CardViewInbox_OnFooterButtonClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new TaskFoldersPage(), true);
		}

		private void DashboardTaskEntryView_OnMoreButtonTapped(object sender, EventArgs e)
		{
			var taskItem = GetTaskItem(sender);
			if (taskItem != null)
			{
				TaskUtilities.PerformTaskAction(this, taskItem.Task);
			}
		}

		DashboardAnnouncementItem GetAnnouncementItem(object sender)
		{
			return (sender as BindableObject)?.BindingContext as DashboardAnnouncementItem;
		}
		private void DashboardEntryView_OnDashboardAnnouncementEntryTapped(object sender, EventArgs e)
		{
			var announcementItem = GetAnnouncementItem(sender);
			if (announcementItem != null)
			{
				// Announcement details open as a popup instead of a pushed page.
				Navigation.PushPopupAsync(new AnnouncementDetailsPage(announcementItem.AnnouncementID), true);
			}
		}
		private void CardViewAnnouncements_OnHeaderClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new AnnouncementsPage(), true);
		}

		DashboardActivityItem GetActivityItem(object sender)
		{
			return (sender as BindableObject)?.BindingContext as DashboardActivityItem;
		}
		private void DashboardEntryView_OnDashboardActivityEntryTapped(object sender, EventArgs e)
		{
			var activityItem = GetActivityItem(sender);
			if (activityItem != null)
			{
				Navigation.PushAsyncFixed(new ActivityPage(activityItem.ActivityID, false), true);
			}
		}
		private void CardViewActivities_OnHeaderClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new ActivityListPage(), true);
		}

		private void CardViewForms_OnHeaderClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new ChecklistFoldersPage(null), true);
		}

		private void CardViewInspectionPlans_OnHeaderClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new ControlPlanFoldersPage(ControlPlanTypeEnum.InspectionPlan), true);
		}
		private void CardViewTestPlans_OnHeaderClicked(object sender, EventArgs e)
		{
			Navigation.PushAsyncFixed(new ControlPlanFoldersPage(ControlPlanTypeEnum.TestPlan), true);
		}

		private void AddToolbarItems()
		{
			var newRegistration = new ExtendedToolbarItem()
			{
				Text = L.T("New registration"),
				Order = ToolbarItemOrder.Primary,
				Priority = 2,
				Command = new ClickCommand(ShowComposePage),
				IconImageSource = "Plus.png",
			};
			// Marshalled to the main thread because this runs from the cache event as well as from
			// the constructor.
			Device.BeginInvokeOnMainThread(() => { SetToolbarItems(newRegistration); });
		}

		async void ShowComposePage()
		{
			Analytics.TrackEvent("Registration", "New", "DashboardPage");
			var newPage = RegistrationUtilities.GetEmptyRegistrationPage(RegistrationMode.None, null);
			if (newPage != null)
			{
				((IComposePage)newPage).RegistrationSentCallback = GoToDrawingAfterRegistration;
				await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(newPage));
			}
		}
		void GoToDrawingAfterRegistration(RegistrationSentResult result)
		{
			// A null drawing page means no navigation follows the sent registration.
			var drawingPage = RegistrationUtilities.GetDrawingAfterRegistrationSent(result);
			if (drawingPage != null)
				Navigation.PushAsyncFixed(drawingPage, true);
		}

		private void SafetyObservationButton_OnTapped(object sender, EventArgs e)
		{
			var task = TaskUtilities.CreateTask();
			// Uses the first template that is both active and marked as a safety observation; if
			// there is none, an alert is shown and the new task is dropped.
			var taskTypeId = ProjectCache.Instance.TaskConfiguration.GetTemplates()
				.FirstOrDefault(x => x.IsSafetyObservation && x.IsActive)?.TypeID;
			if (taskTypeId == null)
			{
				CalbedexUtil.GetCurrentPage().DisplayAlert(L.T("Template not found"), L.T("Please try again later."), L.T("OK"));
				return;
			}
			task.TypeID = taskTypeId.Value;
			task.Action = TaskActionEnum.New;
			Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new ComposeTaskPage(task, usePreviouslySelectedType: false)));
		}

		public override void DisposePage()
		{
			// Pairs with the subscription made in the constructor.
			Field.Caching.ProjectCache.Instance.ProjectConfiguration.CacheChanged -= ProjectConfigurationOnCacheChanged;
			base.DisposePage();
		}
	}
}
