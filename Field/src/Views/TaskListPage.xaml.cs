/*
 * Lists tasks for a folder, a custom filter, or a room, zone or 3D element through a
 * TaskListViewModel bound as BindingContext. Each constructor sets the view model before
 * InitializeComponent, builds the toolbar from the view model's flags, and starts a cache load in
 * the background. The toolbar can offer a filter, show-on-drawing and an offline download;
 * choosing a filter rebuilds the toolbar. Each time the page appears, it clears the row selection
 * and fires the task and checklist outboxes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Field.Service;
using Field.Caching.Synchronization;
using Field.ViewModels;
using Field.Utilities;
using Field.Models;
using Common.Utilities;
using Common.Controls;
using Common.Extensions;
using Common.ViewModels;
using Common.Caching.Synchronization;
using Common.Views;

namespace Field.Views
{
	public partial class TaskListPage : ExtendedContentPage
	{
		public TaskListViewModel ViewModel;

		public TaskListPage(APP_TaskFolder folder)
		{
			ViewModel = new TaskListViewModel(folder);
			BindingContext = ViewModel;

			InitializeComponent();
			SetupToolbar();
			Update();
		}

		public TaskListPage(APP_CustomTaskFilter customFilter)
		{
			ViewModel = new TaskListViewModel(customFilter);
			BindingContext = ViewModel;

			InitializeComponent();
			SetupToolbar();
			Update();
		}

		public TaskListPage(TaskListViewModel viewModel)
		{
			ViewModel = viewModel;
			BindingContext = ViewModel;

			InitializeComponent();
			SetupToolbar();
			Update();
		}

		/// <summary>
		/// The room, zone and 3D element factories delegate to the matching view model factory and
		/// then use the view model constructor.
		/// </summary>
		public static TaskListPage CreateForRoom(string pageTitle, string roomName, int baseBuildingID)
		{
			return new TaskListPage(TaskListViewModel.CreateForRoom(pageTitle, roomName, baseBuildingID));
		}

		public static TaskListPage CreateForZone(string pageTitle, string zoneName, int baseBuildingID)
		{
			return new TaskListPage(TaskListViewModel.CreateForZone(pageTitle, zoneName, baseBuildingID));
		}

        public static TaskListPage CreateForElement3D(string pageTitle, string elementUniqueID, int baseBuildingID)
        {
            return new TaskListPage(TaskListViewModel.CreateForElement3D(pageTitle, elementUniqueID, baseBuildingID));
        }

		void Update()
		{
			// The load runs on the thread pool and is not awaited. Only a faulted task reaches
			// ReportError.
			Task.Run(() => ViewModel.Update(loadFromCache: true)).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
		}

		void SetupToolbar()
		{
			var list = new List<ExtendedToolbarItem>();
			// The filter and drawing buttons depend on view model flags, while the offline
			// download item is always added.
			if (ViewModel.ShowFilterButton)
			{
				list.Add(new ExtendedToolbarItem()
				{
					Order = ToolbarItemOrder.Primary,
					IconImageSource = ViewModel.RegistrationFilterButtonIcon,
					Command = new ClickCommand(OpenFilter)
				});
			}
			if (ViewModel.ShowDrawingButton)
			{
				list.Add(new ExtendedToolbarItem()
				{
                    Text = L.T("Show on drawing"),
					Order = ToolbarItemOrder.Secondary,
					Command = new ClickCommand(ShowOnDrawing)
				});
			}
            list.Add(new ExtendedToolbarItem()
            {
                Text = L.T("Prepare for offline"),
                Order = ToolbarItemOrder.Secondary,
                Command = new ClickCommand(Download)
            });
			SetToolbarItems(list);
		}

		void ShowOnDrawing()
		{
			Analytics.TrackEvent("Registration", "Show on drawing", "TaskListPage");
			var search = ViewModel.TaskFilter.GetSelection();
			// The current filter's selection and the view model's count function are handed to the
			// drawing picker, which calls back GotDrawing.
			DrawingUtilities.ShowDrawingSelection(GotDrawing, Navigation, search, ViewModel.GetCount);
		}

		void GotDrawing(BimSelection selection)
		{
			// The current modal is popped before the drawing page is pushed onto the normal
			// navigation stack.
			Navigation.PopModalAsyncFixed();

			// remove the location filtering to show all tasks on the drawing
			var taskFilter = (TaskFilter)ViewModel.TaskFilter.Clone();
			// Location filtering is removed on the clone, so the list keeps its own filter
			// untouched.
			taskFilter.RemoveLocationFiltering();

			var drawingPage = new DrawingPage(taskFilter, selection, saveToCache: true, canChangeLocation: true, accountForSafeArea: true);
			Navigation.PushAsyncFixed(drawingPage);
		}

		async void OpenFilter()
		{
            // Filter?.Clone() passes null to the filter page when no filter is set.
            var filterPage = new Views.Popups.TaskFilterMainPage((ViewModel.Filter?.Clone() as TaskFilter), ViewModel.Folder, zoneIsStatic: ViewModel.IsFilterBuildingLocked);
            filterPage.FilterSelected += TaskFilterMainPage_OnFilterSelected;
            filterPage.Popped += TaskFilterMainPage_OnPopped;
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(filterPage));
		}

        /// <summary>
        /// Detaches both handlers once the filter page pops, so it stops calling into this list.
        /// </summary>
        void TaskFilterMainPage_OnPopped(object sender, EventArgs e)
        {
            var settings = sender as Views.Popups.TaskFilterMainPage;
            settings.FilterSelected -= TaskFilterMainPage_OnFilterSelected;
            settings.Popped -= TaskFilterMainPage_OnPopped;
        }

		/// <summary>
		/// Stores the chosen filter, marks drawing tasks as changed, and rebuilds the toolbar from
		/// the view model's current flags and icon before closing the modal.
		/// </summary>
		void TaskFilterMainPage_OnFilterSelected(object sender, TaskFilter filter)
		{
			ViewModel.Filter = filter;
			DrawingUtilities.SetTasksChanged();
			SetupToolbar();
			Navigation.PopModalAsyncFixed();
		}

		async void Download()
		{
			Analytics.TrackEvent("Registration", "Download", "TaskListPage");
			var activityPopup = new ActivityPopupPage(ViewModel.GetOfflineDownloadViewModel());
			activityPopup.Closed += OfflineDownloadClosed;
			await Navigation.PushPopupAsyncFixed(activityPopup);
		}

		void OfflineDownloadClosed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
		{
			// Unsubscribing and closing the popups run on the main thread, whichever thread raised
			// Closed.
			Device.BeginInvokeOnMainThread(() =>
			{
				(sender as ActivityPopupPage).Closed -= OfflineDownloadClosed;
				Navigation.PopAllPopupAsyncFixed();
			});
		}

		void SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			// Every keystroke is forwarded to the view model as the new search text.
			ViewModel.SetSearchText(args.NewTextValue);
		}

		void SearchButtonPressed(object sender, EventArgs e)
		{
			(sender as SearchBar).Unfocus();
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Reads the list's SelectedItem and ignores null, which occurs when OnAppearing clears
			// the selection.
			var item = (TaskView.SelectedItem as TaskCompactItem);
			if (item != null)
			{
				Utilities.TaskUtilities.ShowTask(this, item);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Deselect the row to ensure it is correct when popping back to the List page.
			TaskView.SelectedItem = null;

			// Fires the task and checklist outboxes every time the list appears.
			Outbox<TaskAction>.Instance.Fire();
			Outbox<ChecklistAction>.Instance.Fire();
		}

		public override string ToString()
		{
			return String.Format("{0} Filter={1}", base.ToString(), ViewModel.TaskFilter);
		}

		public override void DisposePage()
		{
			StatusBar?.Dispose();
		}

		void TaskViewCell_OnMoreButtonClicked(object sender, object selectedItem)
		{
			// The More button on a row passes that row's item to the shared task action handler,
			// whatever the current selection is.
			var taskResult = (TaskCompactItem)selectedItem;
			TaskUtilities.PerformTaskAction(this, taskResult);
		}
	}
}
