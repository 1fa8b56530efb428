/*
 * Shows a control plan's items as grouped list rows, filtered by search text, zone, attached
 * checklist and an ID list, and lets the user pick items in one of three modes. Changes to the
 * bindable properties arrive in OnPropertyChanged, which either rebuilds the groups through
 * UpdatePlan or only refreshes check marks through UpdateSelectedItems. UpdatePlan keeps the built
 * groups in listGroups, which the tap handler and the selection methods read later. It then calls
 * UpdateExtents, which fetches completion counts to draw donuts when a connection and statistics
 * zones exist. Taps reach ControlPlanItemCell_OnItemSelected, which edits SelectedItems and raises
 * ItemsSelected or ItemSelected depending on Mode.
 */
using Common.DependencyServices;
using Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Field.Caching;
using Field.Controls.Cells;
using Field.Services;
using Field.Utilities;
using static Field.Services.WS;
using CarouselView.FormsPlugin.Abstractions;
using Field.Service;

namespace Field.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ControlPlan : ContentView
	{
		public static readonly BindableProperty PlanProperty =
			BindableProperty.Create(nameof(Plan), typeof(APP_ControlPlan), typeof(ControlPlan), null, BindingMode.TwoWay);

		public static readonly BindableProperty FilteredItemIDsProperty =
			BindableProperty.Create(nameof(FilteredItemIDs), typeof(List<int>), typeof(ControlPlan), null, BindingMode.TwoWay);

		/// <summary>
		/// The default list is one object shared by every instance that does not set its own, and
		/// the tap handler and DeselectAll change it in place.
		/// </summary>
		public static readonly BindableProperty SelectedItemsProperty =
			BindableProperty.Create(nameof(SelectedItems), typeof(List<APP_ControlPlanItem>), typeof(ControlPlan), new List<APP_ControlPlanItem>(), BindingMode.TwoWay);

		/// <summary>
		/// Decides whether rows show check marks or act as navigation links, and how a tap is
		/// handled.
		/// </summary>
		public static readonly BindableProperty ModeProperty =
			BindableProperty.Create(nameof(Mode), typeof(SelectionMode), typeof(ControlPlan), SelectionMode.SingleSelect, BindingMode.OneWay);

		public static readonly BindableProperty ZoneNameProperty =
			BindableProperty.Create(nameof(ZoneName), typeof(string), typeof(ControlPlan), null, BindingMode.OneWay);

		public static readonly BindableProperty ZonesForStatisticsProperty =
			BindableProperty.Create(nameof(ZonesForStatistics), typeof(List<string>), typeof(ControlPlan), null, BindingMode.OneWay);

		public static readonly BindableProperty EnablePullToRefreshProperty =
			BindableProperty.Create(nameof(EnablePullToRefresh), typeof(bool), typeof(ControlPlan), false, BindingMode.OneWay);

		public static readonly BindableProperty RefreshCommandProperty =
			BindableProperty.Create(nameof(RefreshCommand), typeof(System.Windows.Input.ICommand), typeof(ControlPlan), null, BindingMode.OneWay);

		public static readonly BindableProperty IsRefreshingProperty =
			BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ControlPlan), false, BindingMode.OneWay);

		public static readonly BindableProperty ShowAttachedChecklistProperty =
			BindableProperty.Create(nameof(ShowAttachedChecklist), typeof(bool), typeof(ControlPlan), true, BindingMode.OneWay);

		public static readonly BindableProperty HasLocationProperty =
			BindableProperty.Create(nameof(HasLocation), typeof(bool), typeof(ControlPlan), false, BindingMode.OneWay);

		public enum SelectionMode
		{
			SingleSelect,
			MultiSelect,
			Navigation
		}

		public event EventHandler<List<APP_ControlPlanItem>> ItemsSelected;
		public event EventHandler<APP_ControlPlanItem> ItemSelected;

		/// <summary>
		/// Groups built by the last UpdatePlan call; null until the first build, then replaced by a
		/// new list on each rebuild.
		/// </summary>
		List<ControlPlanGroup> listGroups;

		public APP_ControlPlan Plan
		{
			get { return (APP_ControlPlan)GetValue(PlanProperty); }
			set { SetValue(PlanProperty, value); }
		}

		public List<int> FilteredItemIDs
		{
			get { return (List<int>)GetValue (FilteredItemIDsProperty); }
			set { SetValue (FilteredItemIDsProperty, value); }
		}

		public List<APP_ControlPlanItem> SelectedItems
		{
			get { return (List<APP_ControlPlanItem>)GetValue (SelectedItemsProperty); }
			set { SetValue (SelectedItemsProperty, value); }
		}

		public SelectionMode Mode
		{
			get { return (SelectionMode)GetValue (ModeProperty); }
			set { SetValue (ModeProperty, value); }
		}

		public string ZoneName
		{
			get { return (string)GetValue(ZoneNameProperty); }
			set { SetValue(ZoneNameProperty, value); }
		}

		public List<string> ZonesForStatistics
		{
			get { return (List<string>)GetValue(ZonesForStatisticsProperty); }
			set { SetValue(ZonesForStatisticsProperty, value); }
		}

		public bool EnablePullToRefresh
		{
			get { return (bool)GetValue(EnablePullToRefreshProperty); }
			set { SetValue(EnablePullToRefreshProperty, value); }
		}

		public System.Windows.Input.ICommand RefreshCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(RefreshCommandProperty); }
			set { SetValue(RefreshCommandProperty, value); }
		}

		public bool IsRefreshing
		{
			get { return (bool)GetValue(IsRefreshingProperty); }
			set { SetValue(IsRefreshingProperty, value); }
		}

		public bool ShowAttachedChecklist
		{
			get { return (bool)GetValue(ShowAttachedChecklistProperty); }
			set { SetValue(ShowAttachedChecklistProperty, value); }
		}

		public bool HasLocation
		{
			get { return (bool)GetValue(HasLocationProperty); }
			set { SetValue(HasLocationProperty, value); }
		}

		/// <summary>
		/// Counts the selected entries whose ID belongs to the plan and compares that with the
		/// plan's item count, e.g. plan IDs {1,2,3} with selected 1,2,3 gives 3 == 3, true; a null
		/// SelectedItems compares against null and gives false.
		/// </summary>
		public bool AllItemsAreSelected
		{
			get
			{
				var itemIDs = Plan.GetAllItemIDs ();
				return itemIDs.Count == SelectedItems?.Count (item => itemIDs.Contains (item.ID));
			}
		}

		public ControlPlan()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Properties that shape the list trigger a full rebuild, SelectedItems only re-syncs check
        /// marks, and the refresh properties are forwarded to ItemsListView.
        /// </summary>
        protected async override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			switch (propertyName)
			{
				case nameof(Plan):
				case nameof(FilteredItemIDs):
				case nameof(ZoneName):
				case nameof(ZonesForStatistics):
				case nameof(ShowAttachedChecklist):
				case nameof(HasLocation):
					await UpdatePlan();
					break;
				case nameof(SelectedItems):
					UpdateSelectedItems();
					break;
				case nameof(EnablePullToRefresh):
					ItemsListView.IsPullToRefreshEnabled = EnablePullToRefresh;
					break;
				case nameof(IsRefreshing):
					ItemsListView.IsRefreshing = IsRefreshing;
					break;
				case nameof(RefreshCommand):
					ItemsListView.RefreshCommand = RefreshCommand;
					break;
			}
		}

		/// <summary>
		/// Only PerformSearch passes searchText, so a rebuild caused by a property change runs with
		/// no search and drops any search in progress.
		/// </summary>
		async Task UpdatePlan(string searchText = null)
		{
			// A fresh list is built on every call, so ItemsSource always receives a new reference.
			listGroups = new List<ControlPlanGroup>();

			if (Plan == null)
			{
				ItemsListView.ItemsSource = listGroups;
				return;
			}

			bool itemsAvailable = ControlPlanUtilities.HasItems(Plan);
			bool isSearching = !string.IsNullOrWhiteSpace (searchText);
			bool isFilteringByZone = !string.IsNullOrWhiteSpace (ZoneName);

			// The empty-plan message is set every time but is shown only when the plan has no
			// items.
			StatusIndicator.Title = Plan.PlanType == ControlPlanTypeEnum.InspectionPlan ? L.T ("Empty inspection plan") : L.T ("Empty test plan");
			StatusIndicator.Detail = L.T ("This plan does not have any inspection points.");
			StatusIndicator.ShowText = !itemsAvailable;

			if (itemsAvailable)
			{
				foreach (var itemType in Plan.Types)
				{
					// Only the first group kept for each type carries the type name as its header;
					// if the first group is filtered out, the next kept group takes the name.
					bool firstGroup = true;

					foreach (var itemGroup in itemType.Groups)
					{
						// The template of the attached checklist type, if any, decides whether a
						// row is enabled and names the type in the disabled message.
						var items = (from d in itemGroup.Items
							let subtitle = d.AttachedChecklistTypeID != null
								? ProjectCache.Instance.ChecklistConfiguration.GetTemplate(d.AttachedChecklistTypeID.Value)
								: null
							select new ControlPlanItem
							{
								// Search matching runs against this joined number and subject.
								Name = CalbedexUtil.Join(" ", d.ItemNumber, d.Subject),
								Checked = Mode != SelectionMode.Navigation && IsSelected(d),
								Navigate = Mode == SelectionMode.Navigation,
								Data = d,
								IsEnabled = Mode == SelectionMode.Navigation || !HasLocation || subtitle?.IsLocationActive != false,
								DisabledMessageFunc = () => (string.Format(L.T ("Location is disabled for checklist type '{0}'"), subtitle?.Name), (string)null),
							}).ToList();

						// The filters run in sequence on the same list, so a row must pass every
						// active one.
						if (isSearching)
						{
							items.RemoveAll (item => !CalbedexUtil.ContainsWords (searchText, item.Name));
						}

						if (isFilteringByZone)
						{
							items.RemoveAll (item => ((APP_ControlPlanItem)item.Data).Zones?.Any (zone => zone.Name == ZoneName) != true);
						}

						if (!ShowAttachedChecklist)
						{
							items.RemoveAll(item => ((APP_ControlPlanItem)item.Data).AttachedChecklistTypeID.HasValue);
						}

						if (FilteredItemIDs != null)
						{
							items.RemoveAll(item => !FilteredItemIDs.Contains(((APP_ControlPlanItem)item.Data).ID));
						}

						// && binds tighter than ||, so a group is kept when no filter is active,
						// even if it is empty, or when any rows survive; with a search active, a
						// group with zero matches is dropped.
						if (!isSearching && !isFilteringByZone && ShowAttachedChecklist && FilteredItemIDs == null || items.Any())
						{
							listGroups.Add(new ControlPlanGroup(items) { Name = firstGroup ? itemType.Name : null, Subtitle = itemGroup.Name });
							firstGroup = false;
						}
					}
				}
			}

			ItemsListView.ItemsSource = listGroups;
			// Runs after ItemsSource is set because UpdateExtents walks the groups through
			// ItemsSource.
			await UpdateExtents();
		}

		/// <summary>
		/// Returns without doing anything when offline or when no statistics zones are given, so
		/// rows keep no donut.
		/// </summary>
		async Task UpdateExtents ()
		{
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable() || ZonesForStatistics == null || ZonesForStatistics.Count == 0)
			{
				return;
			}

			try
			{
				// Requests extents for every item ID in the plan, not only the rows left visible
				// after filtering.
				var extents = (await global::Field.Services.WS.Field.GetControlPlanItemsExtentsAsync(Plan.GetAllItemIDs(), Plan.PlanType, ZonesForStatistics)).Value;

				foreach (var group in ItemsListView.ItemsSource.GetList())
				{
					// Only groups that are ObservableCollection<ControlPlanItem> have their rows
					// updated.
					if (group is ObservableCollection<ControlPlanItem> collection)
					{
						foreach (var controlPlanItem in collection)
						{
							var extent = extents.ItemExtents.FirstOrDefault(e => e.ControlPlanItemID == ((APP_ControlPlanItem)controlPlanItem.Data).ID);
							if (extent != null)
							{
								controlPlanItem.ShowDonut = true;
								// Closed count is capped at planned, so the fraction stays at most
								// 1: closed 7 of planned 5 gives 1.0, closed 2 of planned 8 gives
								// 0.25; the division is in double, so a planned count of zero
								// gives NaN instead of throwing.
								controlPlanItem.DonutPercentage = (double)((extent.ClosedCount > extent.PlannedCount) ? extent.PlannedCount : extent.ClosedCount) / (double)extent.PlannedCount;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Connectivity failures are dropped silently and other errors are reported; in
				// both cases the list stays without donuts.
				if (!CalbedexUtil.IsInternetConnectivityError (e.Message))
				{
					CalbedexUtil.ReportError (e);
				}
			}
		}

		public async Task PerformSearch (string searchText)
		{
			await UpdatePlan (searchText);
		}

		/// <summary>
		/// Syncs each row's check mark with SelectedItems by ID; does nothing before the first
		/// build.
		/// </summary>
		void UpdateSelectedItems()
		{
			if (listGroups == null)
				return;

			foreach (var group in listGroups)
			{
				foreach (ControlPlanItem item in group)
				{
					var itemObj = (APP_ControlPlanItem)item.Data;
					item.Checked = IsSelected(itemObj);
				}
			}
		}

		void ControlPlanItemCell_OnItemSelected(object sender, object selectedItem)
		{
			var controlPlanItem = (ControlPlanItem)selectedItem;

			if (controlPlanItem == null)
				return;

			var item = (APP_ControlPlanItem)controlPlanItem.Data;

			switch (Mode)
			{
				case SelectionMode.MultiSelect:
					if (controlPlanItem.Checked)
					{
						// SelectedItems is changed in place, which raises no property change, so
						// the row's Checked value is flipped by hand below.
						SelectedItems.Remove(item);
					}
					else
					{
						SelectedItems.Add(item);
					}

					controlPlanItem.Checked = !controlPlanItem.Checked;

					// The event carries the checked rows of the current groups, so selected items
					// hidden by filters are left out of it.
					var selectedItems = listGroups.SelectMany (g => g.Where (i => i.Checked).Select (i => (APP_ControlPlanItem)i.Data)).ToList ();
					ItemsSelected?.Invoke(this, selectedItems);
					break;
				case SelectionMode.SingleSelect:
					if (!controlPlanItem.IsEnabled)
					{
						// Uses the row's own message when it gives a title, otherwise a generic
						// one, and shows it instead of selecting the row.
						var message = controlPlanItem.DisabledMessageFunc?.Invoke();
						if (string.IsNullOrWhiteSpace(message?.Item1))
						{
							message = (L.T("This item cannot be selected as it has been disabled"), (string)null);
						}
						AppUtils.DisplayAlert(message.Value.Item1, message.Value.Item2);
						break;
					}

					// Clears this plan's items from SelectedItems and their check marks before
					// checking the tapped row, so only one row stays checked.
					DeselectAll();
					controlPlanItem.Checked = true;

					ItemSelected?.Invoke(this, item);
					break;

				case SelectionMode.Navigation:
					// Navigation mode only raises the event and leaves selection state unchanged.
					ItemSelected?.Invoke(this, item);
					break;
			}
		}

		/// <summary>
		/// Matches by ID rather than by reference; a null SelectedItems counts as nothing selected.
		/// </summary>
		bool IsSelected(APP_ControlPlanItem item)
		{
			return SelectedItems?.Any(x => x.ID == item.ID) ?? false;
		}

		public void SelectAll()
		{
			if (SelectedItems == null)
			{
				SelectedItems = new List<APP_ControlPlanItem>();
			}

			SelectedItems.AddRange (Plan.GetAllItems ());
			// Removes duplicates by ID, keeping the first one, and assigns a new list, which also
			// raises the SelectedItems change.
			SelectedItems = SelectedItems.DistinctBy (item => item.ID).ToList ();
			UpdateSelectedItems();
		}

		public void DeselectAll()
		{
			if (SelectedItems == null)
			{
				SelectedItems = new List<APP_ControlPlanItem>();
			}

			// Removes only this plan's IDs in place, keeping entries from other plans; since no
			// new list is assigned, no change is raised, so the explicit refresh below is needed.
			Plan.GetAllItemIDs ().ForEach (id => SelectedItems.RemoveAll (item => item.ID == id));
			UpdateSelectedItems();
		}
	}
}
