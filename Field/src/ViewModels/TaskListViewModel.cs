/*
 * Backs a searchable list of compact tasks fed by one TaskListCache. Which cache is used depends
 * on the entry point: folder filters, a custom filter's view ID, or a room, zone or 3D element
 * whose building also locks the filter. Setup, called last by every constructor, wires the
 * commands, the cache events and the task and checklist outboxes, and DisposeViewModel removes
 * them. Cache changes reload the list through SetCollectionFromList and refresh the footer. Outbox
 * changes reload on a background task, while outbox sends either poke or update the cache.
 * UpdateStatus builds the footer's count, filter description and last-updated text and re-raises
 * the filter icon.
 */
using System;
using System.Linq;
using Common;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.Views;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Views;
using Xamarin.Forms;
using System.Linq.Expressions;
using Common.Models;
using BIMProxy;
using Field.Utilities;
using System.ComponentModel;
using System.Threading.Tasks;
using Common.ViewModels;
using Field.ViewModels.Popups;
using System.Collections.ObjectModel;

namespace Field.ViewModels
{
	public class TaskListViewModel : ViewModelSearchable<TaskCompactItem>
	{
		private string _FooterText;

		public string FooterText
		{
			get { return _FooterText; }
			set
			{
				_FooterText = value;
				OnPropertyChanged(nameof(FooterText));
			}
		}

		private string _FooterDetailText;

		public string FooterDetailText
		{
			get { return _FooterDetailText; }
			set
			{
				_FooterDetailText = value;
				OnPropertyChanged(nameof(FooterDetailText));
			}
		}

		/// <summary>
		/// Set only by the private constructor when a building ID is given, even if that building's
		/// data is not found.
		/// </summary>
		public readonly bool IsFilterBuildingLocked;

		readonly TaskListCache Cache;

		/// <summary>
		/// Shows the selected icon when the filter reports active filtering or the filter list no
		/// longer matches the folder's own list.
		/// </summary>
		public string RegistrationFilterButtonIcon =>
			(Filter?.IsFiltering(true) ?? false) || IsFilteringByFolder
				? "FilterSelected.png"
				: "Filter.png";

		public bool ShowFilterButton => (Cache.CacheMode != TaskListCacheMode.CustomTaskFilter);

		public bool ShowDrawingButton => (Cache.CacheMode == TaskListCacheMode.Folder);

		public TaskFilter TaskFilter => Filter as TaskFilter;

		public APP_TaskFolderTypeEnum Folder { get; private set; }

		/// <summary>
		/// Compares only counts: a folder with 2 filters against a current list of 3 gives true. A
		/// folder that cannot be found gives null, which also counts as filtering unless TaskFilter
		/// is null too.
		/// </summary>
		private bool IsFilteringByFolder =>
			ProjectCache.Instance.TaskFolder.GetTaskFolder(Folder)?.Filters?.Count
			!= TaskFilter?.Filters.Count;

		public TaskListViewModel(APP_TaskFolder folder)
		{
			PageTitle = folder.Name;

			Cache = ProjectCache.Instance.GetTaskListCache(folder.Filters);
			// ToList gives the view model its own list, so changes to the filter do not alter
			// folder.Filters and can be detected by IsFilteringByFolder.
			Filter = new TaskFilter() { Filters = folder.Filters.ToList() };
			Folder = folder.FolderType;
			OrderBy = SortType.StatusId;
			// Sorts by status ID in descending order, so the highest status IDs come first.
			OrderDirection = SortDirection.Descending;

			Setup();
		}

		// Create a view model for the task list of a custom task filter.
		public TaskListViewModel(APP_CustomTaskFilter customFilter)
		{
			PageTitle = customFilter.Name;

			Cache = ProjectCache.Instance.GetTaskListCache(customFilter.ViewID);
			// Custom filters list every kind and leave Folder at its default. They sort by display
			// name with the base class's default direction.
			Filter = new TaskFilter() { Filters = FolderFilterKindEnum.All.LYield() };
			OrderBy = SortType.DisplayName;
			
			Setup();
		}

		TaskListViewModel(string pageTitle, TaskListCache cache, int? filterLockedBuildingBaseID)
		{
			PageTitle = pageTitle;

			BIMProxy.ViewBuilding lockedBuilding = null;
			if (filterLockedBuildingBaseID != null)
			{
				IsFilterBuildingLocked = true;
				// A missing building leaves Building null while the filter stays marked as locked.
				lockedBuilding = ProjectCache.Instance.Bim.GetBuildingData(filterLockedBuildingBaseID.Value)?.Building;
			}

			Filter = new TaskFilter() { Filters = FolderFilterKindEnum.All.LYield(), Building = lockedBuilding };
			Folder = APP_TaskFolderTypeEnum.All;
			OrderBy = SortType.StatusId;
			OrderDirection = SortDirection.Descending;

			Cache = cache;

			Setup();
		}

		#region Create view model from cache

		// Build view model for room tasks
		public static TaskListViewModel CreateForRoom(string pageTitle, string roomName, int baseBuildingID)
		{
			var cache = ProjectCache.Instance.GetRoomTaskListCache(baseBuildingID, roomName);
			return new TaskListViewModel(pageTitle, cache, baseBuildingID);
		}

		// Build view model for zone tasks
		public static TaskListViewModel CreateForZone(string pageTitle, string zoneName, int baseBuildingID)
		{
			// The zone cache is looked up by zone name alone. The building ID serves only to lock
			// the filter's building.
			var cache = ProjectCache.Instance.GetZoneTaskListCache(zoneName);
			return new TaskListViewModel(pageTitle, cache, baseBuildingID);
		}

		// Build view model for component tasks
		public static TaskListViewModel CreateForElement3D(string pageTitle, string elementUniqueID, int baseBuildingID)
		{
			var cache = ProjectCache.Instance.GetElement3DTaskListCache(baseBuildingID, elementUniqueID);
			return new TaskListViewModel(pageTitle, cache, baseBuildingID);
		}

		#endregion

		void Setup()
		{
			RefreshCommand = new ClickCommand(() =>
			{
				Update();
			});

			PullToRefreshCommand = new ClickCommand(PullToRefresh);

			// Every handler attached from here to the PropertyChanged line has a matching removal
			// in DisposeViewModel, except the PropertyChanged handler on this object itself.
			Cache.CacheChanged += TaskListCache_CacheChanged;
			Cache.StatusChanged += TaskListCache_StatusChanged;
			Cache.Failed += TaskListCache_Failed;

			Outbox<TaskAction>.Instance.Sent += TaskOutbox_Sent;
			Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;
			Outbox<ChecklistAction>.Instance.Sent += ChecklistOutbox_Sent;
			Outbox<ChecklistAction>.Instance.Changed += ChecklistOutbox_Changed;
			
			// Runs before the PropertyChanged hook, so the initial footer is set directly.
			UpdateStatus();

			// Listening to this object's own PropertyChanged makes every replacement of
			// SearchedItems refresh the footer count.
			PropertyChanged += OnPropertyChanged;
		}

		void TaskOutbox_Changed(object sender, TaskAction e)
		{
			UpdateListDataAsync();
		}

		void TaskOutbox_Sent(object sender, TaskAction taskAction)
		{
			// A folder-mode cache is only poked when the sent action does not archive
			// observations. Any other case, including every non-folder cache, gets a full update.
			if (!taskAction.ArchiveAssociatedObservations && Cache.CacheMode == TaskListCacheMode.Folder)
			{
				Cache.Poke();
				return;
			}

			Cache.Update();
		}

		void ChecklistOutbox_Changed(object sender, ChecklistAction e)
		{
			UpdateListDataAsync();
		}

		void ChecklistOutbox_Sent(object sender, ChecklistAction e)
		{
			Cache.Update();
		}

		// Do work without blocking the UI thread
		void UpdateListDataAsync()
		{
			// The reload runs on the thread pool. Exceptions are passed to ReportError only when
			// the task faults, and nothing waits for it.
			Task.Run(() =>
			{
				UpdateListData();
			}).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
		}

		// Update the status when the searched items change
		void OnPropertyChanged(object sender, PropertyChangedEventArgs p)
		{
			// Assignments that clear SearchedItems to null do not refresh the status.
			if (p.PropertyName == nameof(SearchedItems) && SearchedItems != null)
			{
				UpdateStatus();
			}
		}

		public override void DisposeViewModel()
		{
			// The outboxes are process-wide instances, so their handlers are removed even when no
			// cache was ever assigned.
			if (Cache != null)
			{
				Cache.CacheChanged -= TaskListCache_CacheChanged;
				Cache.StatusChanged -= TaskListCache_StatusChanged;
				Cache.Failed -= TaskListCache_Failed;
			}

			Outbox<TaskAction>.Instance.Sent -= TaskOutbox_Sent;
			Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;
			Outbox<ChecklistAction>.Instance.Sent -= ChecklistOutbox_Sent;
			Outbox<ChecklistAction>.Instance.Changed -= ChecklistOutbox_Changed;
		}

		public void Update(bool loadFromCache = false)
		{
			Cache.Update(loadFromCache);
			UpdateStatus();
		}

		public int GetCount(DrawingHierarchyItem item)
		{
			// If SearchedItems is some other collection type, the cast yields null and that is
			// what gets counted.
			return DrawingUtilities.GetCount(SearchedItems as ObservableCollection<TaskCompactItem>, item, Filter as TaskFilter);
		}

		public ActivityPopupViewModelBase GetOfflineDownloadViewModel()
		{
			var view = new DrawingOfflineDownloadViewModel();
			// Takes a snapshot of the currently filtered tasks, or null when nothing has been
			// searched yet.
			view.Tasks = SearchedUngroupedItems?.ToList();
			return view;
		}

		public void SetSearchText(string s)
		{
			// The search text is stored on the filter itself before PerformFilter re-runs it over
			// the items.
			TaskFilter.SearchText = s;
			PerformFilter();
		}

		private void PullToRefresh()
		{
			IsPullingToRefresh = true;
			Update();
		}

		private void TaskListCache_CacheChanged(object sender, object e)
		{
			// The list is reloaded synchronously on whichever thread raised the cache event,
			// unlike the outbox path, which moves to a background task.
			UpdateListData();
			UpdateStatus();
		}

		private void UpdateListData()
		{
			// Status colours are recomputed before the tasks are copied into the list, so the
			// items show current colours.
			Cache.UpdateStatusColors();
			SetCollectionFromList(Cache.Tasks);
		}

		private void TaskListCache_StatusChanged(object sender, EventArgs eventArgs)
		{
			UpdateStatus();
		}

		private void TaskListCache_Failed(object sender, object e)
		{
			UpdateStatus();
		}

		protected override bool IncludeItem(string searchString, TaskCompactItem item)
			=> CalbedexUtil.ContainsWords(searchString, item.TaskTitle, item.IdentificationField);
		
		protected override DateTime? GetOrderByDate(TaskCompactItem item) => item.ModifiedDate;
		
		/// <summary>
		/// Pairs the nullable deadline with the modified date, which is always present, for
		/// deadline ordering.
		/// </summary>
		protected override (DateTime?, DateTime) GetOrderByDeadline(TaskCompactItem item) 
			=> (item.Deadline, item.ModifiedDate);

		public void UpdateStatus()
		{
			UpdateNoDataWithDefaultBehaviour(Cache, L.T("No tasks"));

			var count = GetItemCount();
			// A description such as "Open" becomes "\n(Open)" and appears on its own line under
			// the count. An empty one adds nothing.
			var filterResults = (Filter as TaskFilter)?.GetPrettyDescription();
			if (!string.IsNullOrEmpty(filterResults))
			{
				filterResults = "\n(" + filterResults + ")";
			}

			if (SearchedItems != null)
			{
				// The count picks between the singular and the "{0}" plural template. The footer
				// is left unchanged while SearchedItems is null.
				FooterText = Language.TranslateNumber(count, "1 task", "{0} tasks") + filterResults;

				if (Cache != null)
				{
					// Uses the overload that takes only the last-updated time, unlike the folder
					// list, which also passes the updating flag.
					FooterDetailText = CalbedexUtil.GetUpdatedText(Cache.LastUpdated);
				}
			}

			// Trigger refresh on filter active indicator.
			OnPropertyChanged(nameof(RegistrationFilterButtonIcon));
		}
	}
}
