/*
 * Shows a searchable tree of FieldTreeNode items and reports the user's choice through
 * ItemsSelected or Cancelled. The constructor that takes a title, items and configuration wraps
 * the items in a view model and binds it. SetupUI then wires the search and tap handlers, picks
 * the starting selection mode, fills the tree and builds the buttons and layout for the configured
 * presentation style. Taps go from OnItemSelected to UpdateSelection, which branches on
 * Configuration.SelectionMode, and ToggleSelectionMode changes that same shared configuration
 * object. Accepting only raises ItemsSelected; the page does not pop itself on accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using Common.Controls;
using Common.Controls.Tree;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ExtendedSearchBar = Common.Controls.ExtendedSearchBar;
using ListView = Xamarin.Forms.ListView;
using Thickness = Xamarin.Forms.Thickness;

namespace Field.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectItemTreePage : ExtendedPopupPage
	{
		public event EventHandler<List<Models.FieldTreeNode>> ItemsSelected;
		public event EventHandler Cancelled;

		private FrameButton CancelButton;
		private FrameButton AcceptButton;
		private FrameButton ToggleSelectionModeButton;

		private ExtendedToolbarItem CancelToolbarItem;
		private ExtendedToolbarItem AcceptToolbarItem;
		private ExtendedToolbarItem ToggleSelectionModeToolbarItem;

		protected ViewModels.SelectItemTreeViewModel ViewModel;
		/// <summary>
		/// The caller's configuration object is kept by reference, and its SelectionMode is
		/// overwritten by SetupUI and ToggleSelectionMode.
		/// </summary>
		private readonly SelectItemTreePageConfiguration Configuration;

		/// <summary>
		/// One-shot flag: ScrollToSelectedItem clears it on its first run, so later property
		/// changes never scroll again.
		/// </summary>
		private bool ScrollToSelectedItemOnStart = true;

		public SelectItemTreePage()
		{
			InitializeComponent();
		}

		public SelectItemTreePage(string pageTitle, List<Models.FieldTreeNode> items, SelectItemTreePageConfiguration configuration)
		{
			// Must be assigned before SetupUI, which reads the configuration throughout.
			Configuration = configuration;

			var viewModel = new ViewModels.SelectItemTreeViewModel(items);
			SetupUI(pageTitle, viewModel);
		}

		private void SetupUI(string pageTitle, ViewModels.SelectItemTreeViewModel viewModel)
		{
			ViewModel = viewModel;
			ViewModel.PageTitle = pageTitle;

			// The binding context is set before InitializeComponent, so XAML bindings resolve
			// against the view model as soon as they are created.
			BindingContext = ViewModel;
			InitializeComponent();

			SearchBarView.Placeholder = L.T("Search");
			SearchBarView.TextChanged += SearchTextChanged;
			SearchBarView.SearchButtonPressed += SearchButtonPressed;

			FolderTreeView.ItemSelected += OnItemSelected;

			// This replaces any mode the caller passed. For example, two preselected items start
			// in MultiLeaf, while zero or one start in SingleLeaf.
			if (Configuration.AllowToggleBetweenMultiSingleLeafSelection)
			{
				Configuration.SelectionMode = ViewModel.SelectedItems.Count > 1 
					? TreeSelectionMode.MultiLeaf
					: TreeSelectionMode.SingleLeaf;
			}
			
			// The mode is settled first because UpdateListItems and UpdateButtons both read it.
			SetListItems();
			UpdateListItems();

			UpdateButtons();
			UpdateStyle();
		}

		public void SetListItems()
		{
			// The handler is detached from the previous root so that calling this again leaves no
			// old root subscribed.
			if (FolderTreeView.Root != null)
				FolderTreeView.Root.DescendantClicked -= FolderTreeRoot_OnDescendantClicked;

			// A synthetic root holds the top-level items as its children. It is created expanded
			// so they show at once.
			var rootNode = new Models.FieldTreeNode()
			{
				IsExpanded = true
			};
			ViewModel.Items?.ForEach(x => rootNode.AddChild(x));
			FolderTreeView.Root = rootNode;

			FolderTreeView.Root.DescendantClicked += FolderTreeRoot_OnDescendantClicked;	
		}


		private void UpdateStyle()
		{
			switch (Configuration.PresentationStyle)
			{
				case PresentationStyle.Default:
				case PresentationStyle.Modal:
					// Default and Modal are handled alike: full screen, no fake navigation bar,
					// and neither back nor background taps close the page.
					MyPopupFrame.FullScreen = true;
					FakeNavigationBar.IsVisible = false;
					CloseWhenBackButtonIsClicked = false;
					CloseWhenBackgroundIsClicked = false;
					break;
				case PresentationStyle.Popup:
					HasSystemPadding = true;
					CloseWhenBackgroundIsClicked = true;
					MyPopupFrame.FullScreen = false;
					// The bar shows only if there is a title or a left or right button.
					// UpdateStyle runs after UpdateButtons, so these children already exist when
					// checked.
					FakeNavigationBar.IsVisible = !string.IsNullOrWhiteSpace(ViewModel.PageTitle)
					                              || LeftNavigationBar.Children.Any()
					                              || RightNavigationBar.Children.Any();
					break;
			}
		}

		protected void UpdateButtons()
		{
			ToolbarItems.Clear();

			switch (Configuration.PresentationStyle)
			{
				case PresentationStyle.Default:
					AddAcceptButton();
					break;
				case PresentationStyle.Modal:
					AddAcceptButton();

					// On Android no Cancel toolbar item is added, so cancelling there goes through
					// OnBackButtonPressed.
					if (Device.RuntimePlatform != Device.Android)
						AddCancelButton();

					break;
				case PresentationStyle.Popup:
					UpdatePopupButtons();
					break;
			}
		}

		private void UpdatePopupButtons()
		{
			LeftNavigationBar.Children.Clear();
			CenterNavigationBar.Children.Clear();
			RightNavigationBar.Children.Clear();

			var title = new ExtendedLabel()
			{
				Text = ViewModel.PageTitle,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Margin = new Thickness(0, 10),
				MaxLines = 2
			};

			CancelButton = new FrameButton
			{
				Title = L.T("Cancel"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ButtonCommand = new ClickCommand(CloseModal),

				TitleColor = Color.White,
				TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// Starts hidden. It is shown by UpdateToggleButton in MultiLeaf mode or by
			// EnableAcceptButton after a tap.
			AcceptButton = new FrameButton
			{
				Title = L.T("OK"),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ButtonCommand = new ClickCommand(AcceptModal),

				TitleColor = Color.White,
				TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TitleFontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation,

				IsVisible = false
			};

			ToggleSelectionModeButton = new FrameButton()
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ButtonCommand = new ClickCommand(ToggleSelectionMode),

				TitleColor = Color.White,
				TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.TailTruncation,
			};

			CancelButton.SetPadding(new Thickness(10, 10, 0, 10));
			AcceptButton.SetPadding(new Thickness(5, 10, 10, 10));
			ToggleSelectionModeButton.SetPadding(new Thickness(10, 10, 0, 10));

			RightNavigationBar.Children.Add(AcceptButton);
			CenterNavigationBar.Children.Add(title);

			// When toggling is allowed, the toggle button takes the left slot instead of Cancel.
			// Cancelling is then left to background taps, which this style enables.
			if (Configuration.AllowToggleBetweenMultiSingleLeafSelection)
			{
				LeftNavigationBar.Children.Add(ToggleSelectionModeButton);
				UpdateToggleButton();
			}
			else
			{
				LeftNavigationBar.Children.Add(CancelButton);
			}
		}

		private void ToggleSelectionMode()
		{
			// Flips only between SingleLeaf and MultiLeaf; any other current mode becomes
			// SingleLeaf.
			Configuration.SelectionMode = Configuration.SelectionMode == TreeSelectionMode.SingleLeaf
				? TreeSelectionMode.MultiLeaf
				: TreeSelectionMode.SingleLeaf;

			// Entering MultiLeaf keeps existing selections except items restricted to single
			// selection. Entering SingleLeaf clears every selection.
			foreach (var item in ViewModel.SelectedItems)
				if (Configuration.SelectionMode == TreeSelectionMode.MultiLeaf && item.IsSelected && !item.AllowSingleSelectionOnly)
					continue; // keep selection on these items
				else
					item.IsSelected = false;

			UpdateToggleButton();
			UpdateListItems();
		}

		private void UpdateToggleButton()
		{
			ToggleSelectionModeButton.Title = Configuration.SelectionMode == TreeSelectionMode.SingleLeaf
				? L.T("Select multiple")
				: L.T("Select one");

			AcceptButton.IsVisible = Configuration.SelectionMode == TreeSelectionMode.MultiLeaf;
		}

		private void UpdateListItems()
		{
			// Single-selection-only items are switched off only while toggling is allowed and
			// multi mode is active.
			var disableSingleSelectionOnlyItems = Configuration.AllowToggleBetweenMultiSingleLeafSelection &&
			                                      Configuration.SelectionMode == TreeSelectionMode.MultiLeaf;

			ViewModel.ItemsFlattened.ForEach(x => x.ToggleSingleSelectionOnlyEnabled(disableSingleSelectionOnlyItems));
		}

		private void AddCancelButton()
		{
			// Priority 0 places Cancel ahead of OK, which has priority 1.
			CancelToolbarItem = new ExtendedToolbarItem()
			{
				Text = L.T("Cancel"),
				Priority = 0,
				Order = ToolbarItemOrder.Secondary,
				Command = new ClickCommand(CloseModal)
			};

			ToolbarItems.Add(CancelToolbarItem);
		}

		private void AddAcceptButton()
		{
			// Starts disabled until EnableAcceptButton runs after a tap.
			AcceptToolbarItem = new ExtendedToolbarItem()
			{
				Text = L.T("OK"),
				Priority = 1,
				Order = ToolbarItemOrder.Secondary,
				Command = new ClickCommand(AcceptModal),
				IsEnabled = false
			};

			ToolbarItems.Add(AcceptToolbarItem);
		}

		private void CloseModal()
		{
			// Pops from the stack that matches the presentation style, then raises Cancelled. The
			// pop is not awaited.
			if (Configuration.PresentationStyle == PresentationStyle.Popup)
				Navigation.PopPopupAsyncFixed();
			else
				Navigation.PopModalAsyncFixed();

			Cancelled?.Invoke(this, EventArgs.Empty);
		}

		private void AcceptModal()
		{
			InvokeItemsSelected(ViewModel.SelectedItems);
		}

		private void SearchTextChanged(object sender, TextChangedEventArgs args)	
		{
			// The search runs from the synthetic root, so it covers the whole tree.
			FolderTreeView.Root.PerformSearch(args.NewTextValue);
        }

		private void SearchButtonPressed(object sender, EventArgs e)
		{
			(sender as SearchBar)?.Unfocus();
		}

		protected override bool OnBackgroundClicked()
		{
			// Cancelled is raised only when background taps close the page, which is set for Popup
			// style. The base class decides the actual closing.
			if (CloseWhenBackgroundIsClicked)
				Cancelled?.Invoke(this, EventArgs.Empty);

			return base.OnBackgroundClicked();
		}

		protected override bool OnBackButtonPressed()
		{
			Cancelled?.Invoke(this, EventArgs.Empty);
			return base.OnBackButtonPressed();
		}

		private void FolderTreeRoot_OnDescendantClicked(object sender, TreeNode treeNode)
		{
			var node = (Models.FieldTreeNode) treeNode;

			// Any node click dismisses the search keyboard.
			SearchBarView.Unfocus();
		}

		private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var selectedItem = e.SelectedItem as Models.FieldTreeNode;

			if (selectedItem == null)
				return;

			// Disabled nodes show their message and are neither expanded nor selected.
			if (!selectedItem.IsEnabled)
			{
				selectedItem.ShowDisabledMessage();
				return;
			}

			// Expandable nodes expand and still go through selection. In the leaf modes a non-leaf
			// tap changes no selection.
			if (selectedItem.IsExpandable)
				selectedItem.OnExpand();

			UpdateSelection(selectedItem);
		}

		private void UpdateSelection(Models.FieldTreeNode newSelection)
		{
			switch (Configuration.SelectionMode)
			{
				// A leaf tap selects the node and reports it at once as a one-item list, with no
				// accept step. A non-leaf tap only expands.
				case TreeSelectionMode.SingleLeaf:
					if (newSelection.IsLeaf)
					{
						newSelection.IsSelected = true;
						InvokeItemsSelected(new List<Models.FieldTreeNode> {newSelection});
					}
					return;
				// Any node, leaf or not, may be selected here, and accepting is enabled
				// afterwards.
				case TreeSelectionMode.Single:
					UpdateSingleSelection(newSelection);
					EnableAcceptButton();
					return;
				// Leaf taps toggle membership in the selection. Accept is enabled even when a
				// non-leaf was tapped.
				case TreeSelectionMode.MultiLeaf:
					if(newSelection.IsLeaf)
						newSelection.IsSelected = !newSelection.IsSelected;
					EnableAcceptButton();
					return;
				
			}

			// Reached by any selection mode not handled above.
			throw new ArgumentOutOfRangeException();
		}

		private void UpdateSingleSelection(Models.FieldTreeNode newSelection)
		{
			// SingleOrDefault throws if more than one item is selected. Tapping the already
			// selected node deselects it, since the GUIDs match and IsSelected flips.
			var selectedItem = ViewModel.SelectedItems.SingleOrDefault();

			if(selectedItem != null && selectedItem.GUID != newSelection.GUID)
				selectedItem.IsSelected = false;

			newSelection.IsSelected = !newSelection.IsSelected;
		}

		private void EnableAcceptButton()
		{
			// Popup uses the navigation bar button. Other styles use the toolbar item, which
			// AddAcceptButton created for both Default and Modal.
			if (Configuration.PresentationStyle == PresentationStyle.Popup)
				AcceptButton.IsVisible = true;
			else
				AcceptToolbarItem.IsEnabled = true;
		}

		public void InvokeItemsSelected(List<Models.FieldTreeNode> selectedItems)
		{
			SearchBarView.Unfocus();
			ItemsSelected?.Invoke(this, selectedItems);
		}

		protected void UpdateStatus(bool isLoading)
		{
			// NoData mirrors the loading state.
			ViewModel.NoData = isLoading;
			ViewModel.IsBusy = isLoading;
			ViewModel.SetStatusChanged();
		}

		public void ShowErrorStatus(string text = null, string detail = null)
		{
			ViewModel.IsBusy = false;
			ViewModel.NoData = true;
			// A null text falls back to a localized default message; the detail may stay null.
			ViewModel.NoDataText = text ?? L.T("An error occurred");
			ViewModel.NoDataDetail = detail;
			ViewModel.SetStatusChanged();
		}

		private void FolderTreeView_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// On iOS the scroll is queued to the main thread after a 50 ms delay; other platforms
			// queue it directly.
			if (Device.RuntimePlatform == Device.iOS)
			{
				Task.Delay(50).ContinueWith(t => Device.BeginInvokeOnMainThread(ScrollToSelectedItem));
				return;
			}

			Device.BeginInvokeOnMainThread(ScrollToSelectedItem);
		}

		private void ScrollToSelectedItem()
		{
			if (!ScrollToSelectedItemOnStart)
				return;

			ScrollToSelectedItemOnStart = false;
			// Looks in the tree's current items source for the first selected node. If none is
			// found nothing scrolls, and the flag is already cleared, so there is no retry.
			var itemToScrollTo = FolderTreeView.ItemsSource.GetList().FirstOrDefault(x => (x as Models.FieldTreeNode)?.IsSelected == true);
			// iOS only makes the item visible, while other platforms center it.
			var scrollToPosition = Device.RuntimePlatform == Device.iOS ? ScrollToPosition.MakeVisible : ScrollToPosition.Center;

			if(itemToScrollTo != null)
				FolderTreeView.ScrollToItem(itemToScrollTo, scrollToPosition, false);
		}
	}
}
