/*
 * Modal page that lets the user pick a drawing, a level or the map from a building's drawing
 * hierarchy, and reports the choice through the ItemSelected callback. The view model holds the
 * current building and the tree root. Whenever the building changes, the page first unhooks
 * DescendantClicked from the old root, then swaps the building, then hooks the new root and
 * assigns it to the tree view, so clicks from a replaced root no longer reach this page. The
 * building can change through the building selection popup or through a pull-to-refresh of the BIM
 * cache. Tapping a list row expands folders and clicks leaves, and clicks reach
 * DrawingTree_DescendantClicked.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using CarouselView.FormsPlugin.Abstractions;
using Common.Caching;
using Common.Controls;
using Common.Controls.Tree;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;
using Syncfusion.Pdf.Parsing;
using Syncfusion.SfPdfViewer.XForms;

namespace Field.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawingSelectionTreePage : ExtendedContentPage
    {
        public Action<BimSelection> ItemSelected;
        private readonly DrawingSelectionTreeViewModel ViewModel;
        /// <summary>
        /// Set by DisposePage so that a delayed scroll firing after disposal does nothing.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Cleared by the first scroll attempt, so later ItemsSource changes leave the scroll
        /// position alone.
        /// </summary>
        private bool ScrollToSelectedItemOnStart = true;

        /// <summary>
        /// itemToCount is optional and is handed both to the view model and to every building
        /// selection popup opened from here.
        /// </summary>
        public DrawingSelectionTreePage(Action<BimSelection> itemSelected, BimSelection selection, Func<DrawingHierarchyItem, int> itemToCount = null)
        {
            ItemSelected = itemSelected;
            ViewModel = new DrawingSelectionTreeViewModel(selection, itemToCount);
            BindingContext = ViewModel;

            InitializeComponent();

            // Does nothing while the view model has no tree root, so the tree stays empty until a
            // building is chosen.
            SetRootAndAttachDescendantClicked();

            ToolbarItems.Add(ToolbarExtensions.CreateCloseButton(new ClickCommand(() => Navigation.PopModalAsyncFixed())));
            // Tapping the toolbar title reopens the building picker, so the building can be
            // changed at any time.
            this.SetToolbarTitleCommand(new ClickCommand(ShowBuildingSelectionPage));

            DrawingTreeView.PulledToRefresh += PullToRefresh;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel.Building == null)
            {
                ShowBuildingSelectionPage();
            }
        }

        private void DrawingTreeView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is FieldTreeNode item)) return;

            if (item.IsExpandable)
            {
                item.OnExpand();
            }
            else
            {
                item.OnClicked();
            }
        }

        private void DrawingTreeView_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DrawingTreeView.ItemsSource))
            {
                // The continuation runs off the UI thread, so the scroll is sent back to the main
                // thread after the short delay.
                Task.Delay(25).ContinueWith(t => Device.BeginInvokeOnMainThread(ScrollToSelectedItem));
            }
        }


        private void ScrollToSelectedItem()
        {
            if (!ScrollToSelectedItemOnStart || IsDisposed) return;

            ScrollToSelectedItemOnStart = false;

            // Takes the first node with IsSelected true; items that are not FieldTreeNode are
            // skipped by the null-conditional comparison.
            var item = DrawingTreeView.ItemsSource.GetList().FirstOrDefault(x => (x as FieldTreeNode)?.IsSelected == true);
            if (item != null)
            {
                DrawingTreeView.ScrollToItem(item, ScrollToPosition.MakeVisible, false);
            }
        }

        private void ShowBuildingSelectionPage()
        {
            // The third argument is true only when there is no current building and the previous
            // selection was a map location.
            var buildingSelectionPage = new BuildingSelectionPage(
                ViewModel.ItemToCount,
                ViewModel.Building,
                ViewModel.Building == null && ViewModel.PreviousBimSelection?.LocationType == LocationType.Map);

            // Whichever of the three callbacks fires removes all three handlers again.
            buildingSelectionPage.BuildingSelected += OnBuildingSelected;
            buildingSelectionPage.MapSelected += OnMapSelected;
            buildingSelectionPage.Cancelled += OnBuildingSelectionCancelled;

            Navigation.PushPopupAsyncFixed(buildingSelectionPage);
        }


        private void DrawingTree_DescendantClicked(object sender, TreeNode treeNode)
        {
            // Only Drawing and Level nodes produce a selection. A level yields its default drawing
            // or level cut if the view model has one. Otherwise, in a single-construction building
            // and with a non-blank external ID, it yields the building level itself. Other nodes
            // do nothing.
            var selectedItem = (FieldTreeNode)treeNode;
            SearchBarView.Unfocus();
            var hierarchyItem = (DrawingHierarchyItem)selectedItem.DataObject;
            if (hierarchyItem.Type == DrawingHierarchyTypeEnum.Drawing)
            {
                ItemSelected?.Invoke(BimSelection.From(hierarchyItem.Drawing));
                return;
            }
            if (hierarchyItem.Type == DrawingHierarchyTypeEnum.Level && ViewModel.HasDefaultDrawingOrLevelCut(hierarchyItem))
            {
                var defaultDrawing = ViewModel.GetDefaultDrawingOrLevelCut(hierarchyItem);
                ItemSelected?.Invoke(defaultDrawing);
            }
            else if (hierarchyItem.Type == DrawingHierarchyTypeEnum.Level && !string.IsNullOrWhiteSpace(hierarchyItem.LevelExternalID) && ViewModel.Building.Building.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.Single)
            {
                ItemSelected?.Invoke(BimSelection.From(ViewModel.Building.Building.BaseID, ViewModel.Building.GetLevel(hierarchyItem.LevelExternalID)));
            }
        }

        private void SearchBar_OnSearchButtonPressed(object sender, EventArgs e)
        {
            SearchBarView?.Unfocus();
        }


        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.DrawingTreeRoot.PerformSearch(e.NewTextValue);
        }

        private void OnBuildingSelected(object sender, BuildingData selectedBuilding)
        {
            // The handler is removed from the root held before Building is assigned and attached
            // to the root held after, so these steps must stay in this order.
            DetachDescendantClicked();

            ViewModel.Building = selectedBuilding;
            // Clearing the text raises SearchBar_OnTextChanged, which runs an empty search on the
            // current tree root.
            SearchBarView.Text = string.Empty;

            SetRootAndAttachDescendantClicked();
            DetachBuildingSelectionPageHandlers((BuildingSelectionPage) sender);
            Navigation.PopPopupAsyncFixed();
        }

        /// <summary>
        /// The popup is closed before the map selection is reported; this page itself is not popped
        /// here.
        /// </summary>
        private void OnMapSelected(object sender, EventArgs e)
        {
            DetachBuildingSelectionPageHandlers((BuildingSelectionPage) sender);
            Navigation.PopPopupAsyncFixed();

            ItemSelected?.Invoke(BimSelection.CreateMap());
        }

        /// <summary>
        /// Cancelling only drops the handlers; no popup is popped by this page.
        /// </summary>
        private void OnBuildingSelectionCancelled(object sender, EventArgs e)
        {
            DetachBuildingSelectionPageHandlers((BuildingSelectionPage) sender);
        }

        private void DetachBuildingSelectionPageHandlers(BuildingSelectionPage page)
        {
            page.BuildingSelected -= OnBuildingSelected;
            page.MapSelected -= OnMapSelected;
            page.Cancelled -= OnBuildingSelectionCancelled;
        }

        private void DetachDescendantClicked()
        {
            if (ViewModel.DrawingTreeRoot != null)
            {
                ViewModel.DrawingTreeRoot.DescendantClicked -= DrawingTree_DescendantClicked;
            }
        }

        private void SetRootAndAttachDescendantClicked()
        {
            if (ViewModel.DrawingTreeRoot != null)
            {
                ViewModel.DrawingTreeRoot.DescendantClicked += DrawingTree_DescendantClicked;
                DrawingTreeView.Root = ViewModel.DrawingTreeRoot;
            }
        }

        /// <summary>
        /// The cache handlers are attached before Update starts so its outcome cannot be missed,
        /// and Update runs on the thread pool to keep the UI responsive.
        /// </summary>
        private void PullToRefresh(object sender, EventArgs e)
        {
            ProjectCache.Instance.Bim.CacheChanged += Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed += Cache_Failed;

            Task.Run(() => ProjectCache.Instance.Bim.Update());
        }

        private void Cache_CacheChanged(object sender, EventArgs e)
        {
            // Both cache handlers unsubscribe both events, so one refresh is answered only once,
            // whichever outcome comes first.
            ProjectCache.Instance.Bim.CacheChanged -= Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed -= Cache_Failed;

            DetachDescendantClicked();
            // The building is reloaded from the refreshed cache by its BaseID, and the tree is
            // rebuilt with the same detach-then-attach order as OnBuildingSelected.
            ViewModel.Building = ProjectCache.Instance.Bim.GetBuildingData(ViewModel.Building.Building.BaseID);
            SetRootAndAttachDescendantClicked();

            // The cache event may arrive from the background update, so the spinner is stopped on
            // the main thread.
            Device.BeginInvokeOnMainThread(() => DrawingTreeView.IsRefreshing = false);
        }

        private void Cache_Failed(object sender, EventArgs e)
        {
            ProjectCache.Instance.Bim.CacheChanged -= Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed -= Cache_Failed;

            Device.BeginInvokeOnMainThread(() => DrawingTreeView.IsRefreshing = false);
        }

        /// <summary>
        /// Marks the page disposed so pending scrolls are skipped, and detaches the pull-to-refresh
        /// handler.
        /// </summary>
        public override void DisposePage()
        {
            IsDisposed = true;
            DrawingTreeView.PulledToRefresh -= PullToRefresh;
        }

    }
}
