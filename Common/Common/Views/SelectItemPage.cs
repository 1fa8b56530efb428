using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A searchable list of list items to pick from, flat or in groups, over a SelectItemViewModel.
    /// A status line covers the list while it loads or when it is empty; picking a row raises
    /// ItemSelected (and calls OnItemSelected).
    /// </summary>
    public class SelectItemPage : ExtendedContentPage
    {
        private SelectItemViewModel viewModel;
        private readonly ListView listView;
        private readonly StackLayout header;
        private PageStatusBar topStatusBar;
        private ListItem selectedItem;
        private bool isPresentationStyleModal;

        /// <summary>
        /// Raised when the user picks a row.
        /// </summary>
        public event EventHandler<ListItem> ItemSelected;

        public SelectItemPage() : this((string)null)
        {
        }

        public SelectItemPage(SelectItemViewModel viewModel, string title = null) : this(title, (object)viewModel)
        {
        }

        /// <summary>
        /// A page over source: a SelectItemViewModel, or the rows to show (list items, or groups
        /// of them) in the given order. itemSelected is added to ItemSelected.
        /// </summary>
        public SelectItemPage(string title, object source = null, EventHandler<ListItem> itemSelected = null, SortType orderBy = SortType.None)
        {
            var searchBar = new ExtendedSearchBar { Placeholder = L.T("Search") };
            searchBar.TextChanged += (sender, e) => ViewModel?.PerformSearch(e.NewTextValue);

            listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(ListItemCell)),
                GroupDisplayBinding = new Binding(nameof(ViewModelSearchable<ListItem>.ItemGroup.Name))
            };
            listView.SetBinding(ListView.ItemsSourceProperty, nameof(SelectItemViewModel.SearchedItems));
            listView.SetBinding(ListView.IsGroupingEnabledProperty, nameof(SelectItemViewModel.GroupItems));
            listView.SetBinding(ListView.IsPullToRefreshEnabledProperty, nameof(SelectItemViewModel.IsPullToRefreshEnabled));
            listView.SetBinding(ListView.RefreshCommandProperty, nameof(SelectItemViewModel.PullToRefreshCommand));
            listView.SetBinding(ListView.IsRefreshingProperty, nameof(SelectItemViewModel.IsPullingToRefresh));
            listView.SetBinding(IsVisibleProperty, nameof(SelectItemViewModel.ShowData));
            listView.ItemSelected += ListView_ItemSelected;

            var status = new PageStatusIndicator { VerticalOptions = LayoutOptions.FillAndExpand };
            status.BindToViewModelStatus();

            var footer = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, Margin = new Thickness(15, 5) };
            footer.SetBinding(Label.TextProperty, nameof(SelectItemViewModel.TableFooterText));

            header = new StackLayout { Spacing = 0 };
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { header, searchBar, listView, status, footer }
            };

            ViewModel = source as SelectItemViewModel ?? new SelectItemViewModel();
            if (title != null)
            {
                ViewModel.PageTitle = title;
            }

            if (!(source is SelectItemViewModel))
            {
                ViewModel.SetOrderBy(orderBy);
                if (source is IEnumerable<ViewModelSearchable<ListItem>.ItemGroup> groups)
                {
                    ViewModel.SetCollectionFromList(groups);
                    ViewModel.UpdateStatus(false);
                }
                else if (source is IEnumerable<ListItem> items)
                {
                    ViewModel.SetCollectionFromList(items);
                    ViewModel.UpdateStatus(false);
                }
            }

            if (itemSelected != null)
            {
                ItemSelected += itemSelected;
            }

            UpdateButtons();
        }

        /// <summary>
        /// The list shown; setting it binds the page to it.
        /// </summary>
        public SelectItemViewModel ViewModel
        {
            get => viewModel;
            protected set
            {
                viewModel = value;
                SetViewModel(value);
            }
        }

        /// <summary>
        /// The row picked; set null to let the same row be picked again.
        /// </summary>
        public ListItem SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                if (listView.SelectedItem != value)
                {
                    listView.SelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Shows a bar at the top that says when the device is offline.
        /// </summary>
        public bool TopStatusBarEnabled
        {
            get => topStatusBar != null;
            set
            {
                if (value && topStatusBar == null)
                {
                    topStatusBar = new PageStatusBar();
                    header.Children.Add(topStatusBar);
                }
                else if (!value && topStatusBar != null)
                {
                    header.Children.Remove(topStatusBar);
                    topStatusBar.Dispose();
                    topStatusBar = null;
                }
            }
        }

        /// <summary>
        /// The page is shown modally, so its cancel button closes the modal.
        /// </summary>
        public bool IsPresentationStyleModal
        {
            get => isPresentationStyleModal;
            set
            {
                isPresentationStyleModal = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// Adds a Cancel button that closes the page (see UpdateButtons).
        /// </summary>
        public bool ShowCancelButton { get; set; }

        /// <summary>
        /// The page's own toolbar items; UpdateButtons shows them.
        /// </summary>
        public virtual List<ExtendedToolbarItem> GetToolbarItems()
        {
            return new List<ExtendedToolbarItem>();
        }

        /// <summary>
        /// Sets the toolbar from GetToolbarItems and the cancel button.
        /// </summary>
        public void UpdateButtons()
        {
            var items = GetToolbarItems() ?? new List<ExtendedToolbarItem>();
            if (ShowCancelButton)
            {
                items.Insert(0, ToolbarExtensions.CreateCloseButton(new ClickCommand(Close), true, true));
            }

            SetToolbarItems(items);
        }

        /// <summary>
        /// The row with the ID, in the whole list.
        /// </summary>
        public ListItem GetItem(int id)
        {
            var items = ViewModel?.UngroupedItems ?? Enumerable.Empty<ListItem>();
            if (ViewModel?.GroupedItems != null)
            {
                items = items.Concat(ViewModel.GroupedItems.SelectMany(group => group));
            }

            return items.FirstOrDefault(item => item?.ID == id);
        }

        /// <summary>
        /// Shows the list as loading (while it is still empty) or as loaded.
        /// </summary>
        public void UpdateStatus(bool isLoading = true)
        {
            ViewModel?.UpdateStatus(isLoading);
        }

        /// <summary>
        /// Shows an error in place of the list.
        /// </summary>
        public void ShowErrorStatus(string title = null, string detail = null)
        {
            ViewModel?.ShowErrorStatus(title, detail);
        }

        /// <summary>
        /// Called when the user picks a row, after ItemSelected.
        /// </summary>
        protected virtual void OnItemSelected(ListItem selectedItem)
        {
        }

        public override void DisposePage()
        {
            topStatusBar?.Dispose();
            base.DisposePage();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ListItem;
            selectedItem = item;
            if (item == null)
            {
                return;
            }

            ItemSelected?.Invoke(this, item);
            OnItemSelected(item);
        }

        private async void Close()
        {
            if (IsPresentationStyleModal)
            {
                await Navigation.PopModalAsyncFixed();
            }
            else
            {
                await Navigation.PopAsyncFixed();
            }
        }
    }
}
