/*
 * Wraps a SelectItemViewModel in a popup. The view model holds the items, optional groups, search
 * filter, sort order, status and refresh flag, and the list, title and status indicator bind to
 * it. The search bar feeds each text change to PerformSearch, and the list shows SearchedItems,
 * grouped when GroupItems is set. Row taps go through ListView_ItemSelected, which either reports
 * the row or toggles its Checked flag, depending on whether the OK button exists. Pull-to-refresh
 * sets the refreshing flag and raises PulledToRefresh; the handler reloads the data and clears the
 * flag through IsPullToRefreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// A popup list of list items to pick from. Without an accept button a tap picks the row
    /// (ItemSelected); with one, taps check and uncheck rows and accepting gives the checked rows
    /// (ItemsSelected). The caller closes the popup after a pick; Cancel closes it and raises Cancelled.
    /// </summary>
    public class SelectItemPopupPage : ExtendedPopupPage
    {
        /// <summary>
        /// How the popup looks and orders its rows.
        /// </summary>
        public class Configuration
        {
            /// <summary>
            /// Alphabetical by default; passed to the view model only once, at construction.
            /// </summary>
            public SortType OrderBy { get; set; } = SortType.Alphabetically;
            public bool ShowCancelButton { get; set; }
            public bool ShowAcceptButton { get; set; }
            /// <summary>
            /// The search bar is shown unless turned off.
            /// </summary>
            public bool ShowSearchBar { get; set; } = true;
            public bool IsPullToRefreshEnabled { get; set; }
        }

        private readonly Configuration config;
        private readonly ListView listView;

        public event EventHandler<ListItem> ItemSelected;
        public event EventHandler<List<ListItem>> ItemsSelected;
        public event EventHandler Cancelled;

        /// <summary>
        /// Raised when the user pulls the list down to refresh it; set IsPullToRefreshing false when done.
        /// </summary>
        public event EventHandler PulledToRefresh;

        public SelectItemPopupPage(Configuration configuration = null)
        {
            config = configuration ?? new Configuration();
            ViewModel = new SelectItemViewModel { IsPullToRefreshEnabled = config.IsPullToRefreshEnabled };
            ViewModel.SetOrderBy(config.OrderBy);
            // The list binds its refresh command to this, so a pull runs PullToRefresh on the
            // page.
            ViewModel.PullToRefreshCommand = new Command(PullToRefresh);
            ViewModel.IsPullToRefreshEnabled = config.IsPullToRefreshEnabled;
            SetViewModel(ViewModel);

            var title = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, Margin = new Thickness(15, 15, 15, 5) };
            title.SetBinding(Label.TextProperty, nameof(SelectItemViewModel.PageTitle));

            var searchBar = new ExtendedSearchBar { Placeholder = L.T("Search"), IsVisible = config.ShowSearchBar };
            // Each text change filters the list again; the view model decides how the text
            // matches.
            searchBar.TextChanged += (sender, e) => ViewModel.PerformSearch(e.NewTextValue);

            // RecycleElement reuses cells across rows, which works with ListItemCell because it
            // reads everything through bindings to its binding context.
            listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(ListItemCell)),
                GroupDisplayBinding = new Binding(nameof(ViewModelSearchable<ListItem>.ItemGroup.Name)),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetBinding(ListView.ItemsSourceProperty, nameof(SelectItemViewModel.SearchedItems));
            // When grouping is on, group headers show each group's Name.
            listView.SetBinding(ListView.IsGroupingEnabledProperty, nameof(SelectItemViewModel.GroupItems));
            listView.SetBinding(ListView.IsPullToRefreshEnabledProperty, nameof(SelectItemViewModel.IsPullToRefreshEnabled));
            listView.SetBinding(ListView.RefreshCommandProperty, nameof(SelectItemViewModel.PullToRefreshCommand));
            listView.SetBinding(ListView.IsRefreshingProperty, nameof(SelectItemViewModel.IsPullingToRefresh));
            // The list is hidden whenever the view model reports no data to show, leaving the
            // status indicator in its place.
            listView.SetBinding(IsVisibleProperty, nameof(SelectItemViewModel.ShowData));
            listView.ItemSelected += ListView_ItemSelected;

            var status = new PageStatusIndicator();
            status.SetBinding(PageStatusIndicator.ShowActivityIndicatorProperty, nameof(SelectItemViewModel.ShowActivityIndicator));
            status.SetBinding(PageStatusIndicator.ShowTextProperty, nameof(SelectItemViewModel.ShowNoData));
            status.SetBinding(PageStatusIndicator.TitleProperty, nameof(SelectItemViewModel.NoDataText));
            status.SetBinding(PageStatusIndicator.DetailProperty, nameof(SelectItemViewModel.NoDataDetail));

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Padding = new Thickness(10, 5) };
            if (config.ShowCancelButton)
            {
                buttons.Children.Add(new Button { Text = L.T("Cancel"), BackgroundColor = Color.Transparent, TextColor = Color.Gray, Command = new ClickCommand(Cancel) });
            }

            if (config.ShowAcceptButton)
            {
                buttons.Children.Add(new Button { Text = L.T("OK"), BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor, Command = new ClickCommand(Accept) });
            }

            // With neither button configured, the row is hidden.
            buttons.IsVisible = buttons.Children.Count > 0;
            Content = new PopupFrame
            {
                PercentHeight = 80,
                Padding = 0,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Spacing = 0, Children = { title, searchBar, listView, status, buttons } }
            };
        }

        /// <summary>
        /// Fills the view model from a flat list, with null counted as empty, then refreshes the
        /// status shown for those items.
        /// </summary>
        public SelectItemPopupPage(string title, IEnumerable<ListItem> items, Configuration configuration = null) : this(configuration)
        {
            ViewModel.PageTitle = title;
            ViewModel.SetCollectionFromList(items ?? Enumerable.Empty<ListItem>());
            ViewModel.UpdateStatus(false);
        }

        /// <summary>
        /// Same as the flat constructor, for items already in named groups.
        /// </summary>
        public SelectItemPopupPage(string title, IEnumerable<ViewModelSearchable<ListItem>.ItemGroup> groups, Configuration configuration = null) : this(configuration)
        {
            ViewModel.PageTitle = title;
            ViewModel.SetCollectionFromList(groups ?? Enumerable.Empty<ViewModelSearchable<ListItem>.ItemGroup>());
            ViewModel.UpdateStatus(false);
        }

        public SelectItemViewModel ViewModel { get; }

        /// <summary>
        /// Whether the list shows that it is refreshing.
        /// </summary>
        public bool IsPullToRefreshing
        {
            get => ViewModel.IsPullingToRefresh;
            // The page's handler sets this false when its refresh is done, which stops the
            // spinner.
            set => ViewModel.IsPullingToRefresh = value;
        }

        /// <summary>
        /// Shows an error in place of the list.
        /// </summary>
        public void ShowErrorStatus(string title = null, string detail = null)
        {
            ViewModel.ShowErrorStatus(title, detail);
        }

        protected override bool OnBackgroundClicked()
        {
            // Cancelled is raised only if the base class agreed to close, and it is posted to the
            // main thread so it runs after this override returns.
            var close = base.OnBackgroundClicked();
            if (close)
            {
                Device.BeginInvokeOnMainThread(() => Cancelled?.Invoke(this, EventArgs.Empty));
            }

            return close;
        }

        protected override bool OnBackButtonPressed()
        {
            // True is returned either way, so the platform never handles back itself; the popup
            // stays open unless CloseWhenBackButtonIsClicked is set.
            if (CloseWhenBackButtonIsClicked)
            {
                Cancel();
            }

            return true;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is ListItem item))
            {
                return;
            }

            // The row is let go at once, so the same row can be tapped again.
            listView.SelectedItem = null;

            // With an accept button, a tap toggles Checked, which the row's checkmark shows; a
            // checked row becomes unchecked. Without an accept button, the tap is the pick.
            if (config.ShowAcceptButton)
            {
                item.Checked = !item.Checked;
            }
            else
            {
                ItemSelected?.Invoke(this, item);
            }
        }

        private void Accept()
        {
            // Reads GroupedItems when present, otherwise UngroupedItems, so checked rows are found
            // in either form; null entries are skipped.
            var all = ViewModel.GroupedItems?.SelectMany(group => group) ?? ViewModel.UngroupedItems ?? Enumerable.Empty<ListItem>();
            ItemsSelected?.Invoke(this, all.Where(item => item != null && item.Checked).ToList());
        }

        private async void Cancel()
        {
            // The popup is removed before Cancelled is raised, so the handler sees it already
            // closed.
            await this.RemovePopupFixed();
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        private void PullToRefresh()
        {
            // The flag is set before the event, so the spinner shows while the handler works.
            ViewModel.IsPullingToRefresh = true;
            PulledToRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
