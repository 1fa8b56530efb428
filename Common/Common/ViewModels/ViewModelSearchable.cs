using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;

namespace Common.ViewModels
{
    /// <summary>
    /// A view model over a list of items, flat or in named groups, that the user can search. The
    /// items shown (SearchedItems) are those that pass the filter and the search text, sorted by
    /// OrderBy.
    /// </summary>
    public class ViewModelSearchable<T> : ViewModelBase
    {
        /// <summary>
        /// A named group of items, shown under its name.
        /// </summary>
        public class ItemGroup : ObservableCollection<T>
        {
            public string Name { get; set; }

            public ItemGroup()
            {
            }

            public ItemGroup(IEnumerable<T> items) : base(items ?? Enumerable.Empty<T>())
            {
            }
        }

        private readonly object gate = new object();
        private bool groupItems;
        private ObservableCollection<ItemGroup> groupedItems;
        private ObservableCollection<T> ungroupedItems;
        private ObservableCollection<ItemGroup> searchedGroupedItems;
        private ObservableCollection<T> searchedUngroupedItems;
        private IItemFilter<T> filter;
        private SortType orderBy = SortType.None;
        private SortDirection orderDirection = SortDirection.Ascending;
        private string searchString;

        /// <summary>
        /// True when the items are shown in groups (GroupedItems), false for a flat list (UngroupedItems).
        /// </summary>
        public bool GroupItems
        {
            get => groupItems;
            set
            {
                groupItems = value;
                OnPropertyChanged();
                PerformFilter();
            }
        }

        public ObservableCollection<ItemGroup> GroupedItems
        {
            get => groupedItems;
            set
            {
                groupedItems = value;
                if (value != null)
                {
                    groupItems = true;
                    OnPropertyChanged(nameof(GroupItems));
                }

                OnPropertyChanged();
                PerformFilter();
            }
        }

        public ObservableCollection<T> UngroupedItems
        {
            get => ungroupedItems;
            set
            {
                ungroupedItems = value;
                if (value != null)
                {
                    groupItems = false;
                    OnPropertyChanged(nameof(GroupItems));
                }

                OnPropertyChanged();
                PerformFilter();
            }
        }

        /// <summary>
        /// The items shown: SearchedGroupedItems when grouping, else SearchedUngroupedItems; null
        /// until a list has been set.
        /// </summary>
        public IEnumerable SearchedItems => GroupItems ? (IEnumerable)SearchedGroupedItems : SearchedUngroupedItems;

        public ObservableCollection<ItemGroup> SearchedGroupedItems
        {
            get => searchedGroupedItems;
            private set
            {
                searchedGroupedItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The items shown, as one flat list (the groups' items one after another when grouping).
        /// </summary>
        public ObservableCollection<T> SearchedUngroupedItems
        {
            get => searchedUngroupedItems;
            private set
            {
                searchedUngroupedItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only items the filter includes are shown; null shows all.
        /// </summary>
        public IItemFilter<T> Filter
        {
            get => filter;
            set
            {
                filter = value;
                OnPropertyChanged();
                PerformFilter();
            }
        }

        public SortType OrderBy
        {
            get => orderBy;
            set
            {
                orderBy = value;
                OnPropertyChanged();
                PerformFilter();
            }
        }

        public SortDirection OrderDirection
        {
            get => orderDirection;
            set
            {
                orderDirection = value;
                OnPropertyChanged();
                PerformFilter();
            }
        }

        public string SearchString => searchString;

        public void SetOrderBy(SortType orderBy)
        {
            OrderBy = orderBy;
        }

        /// <summary>
        /// Shows the groups, in the order given; null clears the list.
        /// </summary>
        public void SetCollectionFromList(IEnumerable<ItemGroup> groups)
        {
            lock (gate)
            {
                ungroupedItems = null;
                GroupedItems = groups == null ? null : new ObservableCollection<ItemGroup>(groups.ToList());
            }
        }

        /// <summary>
        /// Shows the items as a flat list; null clears the list.
        /// </summary>
        public void SetCollectionFromList(IEnumerable<T> items)
        {
            lock (gate)
            {
                groupedItems = null;
                UngroupedItems = items == null ? null : new ObservableCollection<T>(items.ToList());
            }
        }

        /// <summary>
        /// Searches the items for the text; an empty text shows all.
        /// </summary>
        public void PerformSearch(string searchText)
        {
            searchString = searchText;
            PerformFilter();
        }

        /// <summary>
        /// Recomputes the items shown from the list, the filter, the search text and the order.
        /// </summary>
        public void PerformFilter()
        {
            lock (gate)
            {
                if (GroupItems)
                {
                    if (groupedItems == null)
                    {
                        SearchedGroupedItems = null;
                        SearchedUngroupedItems = null;
                    }
                    else
                    {
                        var narrowing = IsNarrowing();
                        var groups = groupedItems
                            .Where(group => group != null)
                            .Select(group => new ItemGroup(Arrange(group)) { Name = group.Name })
                            .Where(group => !narrowing || group.Count > 0)
                            .ToList();
                        SearchedGroupedItems = new ObservableCollection<ItemGroup>(groups);
                        SearchedUngroupedItems = new ObservableCollection<T>(groups.SelectMany(group => group));
                    }
                }
                else
                {
                    SearchedGroupedItems = null;
                    SearchedUngroupedItems = ungroupedItems == null ? null : new ObservableCollection<T>(Arrange(ungroupedItems));
                }
            }

            // Items that arrive after the status was set end a "no data" state.
            if (NoData && GetItemCount() > 0)
            {
                NoData = false;
            }
            OnPropertyChanged(nameof(SearchedItems));
        }

        /// <summary>
        /// The number of items shown.
        /// </summary>
        public int GetItemCount()
        {
            return SearchedUngroupedItems?.Count ?? 0;
        }

        /// <summary>
        /// Removes the item from the list and from what is shown.
        /// </summary>
        public void RemoveItem(T item)
        {
            lock (gate)
            {
                ungroupedItems?.Remove(item);
                if (groupedItems != null)
                {
                    foreach (var group in groupedItems)
                    {
                        group.Remove(item);
                    }
                }
            }

            PerformFilter();
        }

        /// <summary>
        /// Drops the groups that hold no items.
        /// </summary>
        public void RemoveEmptyGroups()
        {
            lock (gate)
            {
                if (groupedItems == null)
                {
                    return;
                }

                foreach (var group in groupedItems.Where(group => group == null || group.Count == 0).ToList())
                {
                    groupedItems.Remove(group);
                }
            }

            PerformFilter();
        }

        /// <summary>
        /// Sets the no-data state from the items shown and the cache they come from: busy while the
        /// cache updates, the reason when its update failed, else the given text.
        /// </summary>
        public void UpdateNoDataWithDefaultBehaviour(ICache cache, string noDataText, string noDataDetail = null, bool showDescriptionIfNoCache = true)
        {
            var updating = cache?.Updating == true;
            var failed = cache?.UpdateFailed == true;
            NoData = GetItemCount() == 0;
            IsBusy = updating;
            if (!updating)
            {
                IsPullingToRefresh = false;
            }

            if (NoData && failed)
            {
                var online = DependencyServiceFactory.AppUtils.IsInternetAvailable();
                NoDataText = online ? L.T("An error occurred") : L.T("No connection");
                NoDataDetail = online ? noDataDetail : L.T("Please check your internet connection and try again.");
            }
            else
            {
                NoDataText = noDataText;
                NoDataDetail = noDataDetail ?? (cache != null || showDescriptionIfNoCache ? DefaultDetail() : null);
            }

            SetStatusChanged();
        }

        private static string DefaultDetail()
        {
            return DependencyServiceFactory.AppUtils.IsInternetAvailable() ? null : L.T("No connection");
        }

        /// <summary>
        /// Whether the item matches the search text. By default the text must be found in the item's
        /// name and details (a list item) or its text.
        /// </summary>
        protected virtual bool IncludeItem(string searchString, T item)
        {
            if (item is ListItem listItem)
            {
                return CalbedexUtil.ContainsWords(searchString, listItem.Name, listItem.Detail, listItem.VerticalDetail, listItem.SearchString);
            }

            return CalbedexUtil.ContainsWords(searchString, item?.ToString());
        }

        /// <summary>
        /// The text items are sorted by for the alphabetical orders.
        /// </summary>
        protected virtual string GetOrderByString(T item)
        {
            return item is ListItem listItem ? listItem.Name : item?.ToString();
        }

        /// <summary>
        /// The date items are sorted by for the date orders; items without one come last.
        /// </summary>
        protected virtual DateTime? GetOrderByDate(T item)
        {
            return null;
        }

        /// <summary>
        /// The deadline items are sorted by, then the second value for items with the same
        /// deadline; items without a deadline come last.
        /// </summary>
        protected virtual (DateTime?, DateTime) GetOrderByDeadline(T item)
        {
            return (null, DateTime.MinValue);
        }

        private bool IsNarrowing()
        {
            return !string.IsNullOrWhiteSpace(searchString) || filter != null;
        }

        private List<T> Arrange(IEnumerable<T> items)
        {
            var search = searchString;
            var shown = items.Where(item => (filter == null || filter.IncludeItem(item))
                                            && (string.IsNullOrWhiteSpace(search) || IncludeItem(search, item)));
            return Sort(shown).ToList();
        }

        private IEnumerable<T> Sort(IEnumerable<T> items)
        {
            var descending = orderDirection == SortDirection.Descending;
            switch (orderBy)
            {
                case SortType.Alphabetically:
                case SortType.Name:
                case SortType.NameAscending:
                case SortType.Ascending:
                case SortType.DisplayName:
                    return ByText(items, descending && orderBy != SortType.NameAscending);
                case SortType.Checked:
                    var byText = ByText(items, false);
                    return byText.Where(IsChecked).Concat(byText.Where(item => !IsChecked(item)));
                case SortType.Modified:
                case SortType.DateDescending:
                    return ByDate(items, descending || orderBy == SortType.DateDescending);
                case SortType.Deadline:
                    return items.OrderBy(item => GetOrderByDeadline(item).Item1 == null)
                                .ThenBy(item => GetOrderByDeadline(item).Item1)
                                .ThenBy(item => GetOrderByDeadline(item).Item2);
                default:
                    // None, Original and the options order keep the order given; so do the
                    // orders the list already comes in sorted by (ID, status, type).
                    return items;
            }
        }

        private List<T> ByText(IEnumerable<T> items, bool descending)
        {
            var comparer = StringComparer.CurrentCultureIgnoreCase;
            return (descending
                ? items.OrderByDescending(item => GetOrderByString(item) ?? string.Empty, comparer)
                : items.OrderBy(item => GetOrderByString(item) ?? string.Empty, comparer)).ToList();
        }

        private IEnumerable<T> ByDate(IEnumerable<T> items, bool descending)
        {
            var withDate = items.Where(item => GetOrderByDate(item).HasValue);
            var sorted = descending
                ? withDate.OrderByDescending(item => GetOrderByDate(item).Value)
                : withDate.OrderBy(item => GetOrderByDate(item).Value);
            return sorted.Concat(items.Where(item => !GetOrderByDate(item).HasValue));
        }

        private static bool IsChecked(T item)
        {
            return item is ListItem listItem && listItem.Checked;
        }
    }
}
