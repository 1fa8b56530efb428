/*
 * Builds a selectable tree of a building's drawing hierarchy for the location picker and fills in
 * a count for each node in the background. Setting Building, under a lock, rebuilds the tree from
 * the first hierarchy entry, updates the title and sets the empty-state status. GetDrawingTreeNode
 * numbers the nodes and marks the previously selected drawing. RecursiveCount then fills the
 * Detail texts from the ItemToCount callback. It stops when the view model is disposed or when
 * Building has changed to another building.
 */
using BIMProxy;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls.Tree;

namespace Field.ViewModels.Popups
{
    public sealed class DrawingSelectionTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards _Building in both the getter and the setter.
        /// </summary>
        private readonly object BuildingLock = new object();

        /// <summary>
        /// Drawing counter for unique node id's
        /// </summary>
        private int DrawingHierarchyItemCounter = 0;

        #region Properties
        /// <summary>
        /// Building data, connected to the building selection as they must be the same.
        /// For this reason we use the synchronize lock to make sure we are not setting it in different threads.
        /// Access to this property should be guarded by the synchro lock as well
        /// </summary>
        BuildingData _Building;
        /// <summary>
        /// Building data, connected to the building selection as they must be the same.
        /// For this reason we use the synchronize lock to make sure we are not setting it in different threads.
        /// Access to this property should be guarded by the synchro lock as well
        /// </summary>
        public BuildingData Building
        {
            get
            {
                lock (BuildingLock)
                {
                    return _Building;
                }
            }
            set
            {
                lock (BuildingLock)
                {
                    _Building = value;

                    // Reading Building here takes BuildingLock again on the same thread. C# lock
                    // allows this, so it does not block.
                    if (Building != null)
                    {
                        PageTitle = Building.Building.Name;
                        // Only the first hierarchy entry is used as the tree root. An empty
                        // DrawingHierarchy would make First throw.
                        DrawingTreeRoot = GetDrawingTreeRoot(Building.DrawingHierarchy.First());
                    }
                    else
                    {
                        PageTitle = L.T("Select location");
                        DrawingTreeRoot = null;
                    }
                    UpdateStatus();
                }
            }
        }

        FieldTreeNode _DrawingTreeRoot;
        public FieldTreeNode DrawingTreeRoot
        {
            get { return _DrawingTreeRoot; }
            set
            {
                _DrawingTreeRoot = value;
                OnPropertyChanged("DrawingTreeRoot");
            }
        }

        public readonly BimSelection PreviousBimSelection;

        /// <summary>
        /// Optional per-item count. When it is null every count is 0 and every Detail is left
        /// empty.
        /// </summary>
        public readonly Func<DrawingHierarchyItem, int> ItemToCount;
        #endregion

        public DrawingSelectionTreeViewModel(BimSelection selection, Func<DrawingHierarchyItem, int> itemToCount = null)
        {
            PreviousBimSelection = selection;
            ItemToCount = itemToCount;
            // Assigning Building builds the tree straight away. A null selection gives the "Select
            // location" state with no tree.
            Building = (selection != null) ? ProjectCache.Instance.Bim.GetBuildingData(selection.BuildingBaseID) : null;
        }

        #region helpers
        /// <summary>
        /// Builds the drawing tree root from the building's drawing hierarchy and counts the items in the background
        /// </summary>
        FieldTreeNode GetDrawingTreeRoot(DrawingHierarchyItem building)
        {
            DrawingHierarchyItemCounter = 0;

            var root = new FieldTreeNode { IsExpanded = true };
            // Top-level items become children of an unlabelled root, which is expanded so they are
            // visible.
            building.Children?.ForEach(x => root.AddChild(GetDrawingTreeNode(x)));

            Task.Run(() =>
            {
                // The building's base ID is captured here. If Building changes while the count is
                // running, RecursiveCount sees a different ID and returns 0 instead of writing
                // counts into a stale tree.
                RecursiveCount(root, building.BuildingBaseID);
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
            return root;
        }

        TreeNode GetDrawingTreeNode(DrawingHierarchyItem item)
        {
            // A node is selected only when the earlier selection has a prefixed ID and this item's
            // prefixed ID matches it.
            var isSelected = PreviousBimSelection?.BimDrawing?.PrefixedID != null && BimDrawing.GetPrefixedID(item) == PreviousBimSelection?.BimDrawing?.PrefixedID;
            // Drawings can always be picked. A location elevation can be picked only when it has a
            // level external ID, or, below, when it has something to show.
            var isSelectable = item.Type == DrawingHierarchyTypeEnum.BoundDrawing ||
                               item.Type == DrawingHierarchyTypeEnum.NonBoundDrawing ||
                               (item.Type == DrawingHierarchyTypeEnum.LocationElevation && !string.IsNullOrEmpty(item.LevelExternalID));

            var isRightButtonVisible = item.Type == DrawingHierarchyTypeEnum.LocationElevation && HasDefaultDrawingOrLevelCut(item);

            // The ID is taken before the children are built, so IDs follow pre-order: a parent
            // gets n and its first child n + 1.
            var node = new FieldTreeNode
            {
                ID = ++DrawingHierarchyItemCounter,
                Title = item.Label,
                IsSelectable = isSelectable || isRightButtonVisible,
                DataObject = item,
                IsSelected = isSelected,
                IconFileName = GetIcon(item),
                RightButtonText = isRightButtonVisible ? L.T("Show") : null
            };
            item.Children?.ForEach(x => node.AddChild(GetDrawingTreeNode(x)));
            // Children are built first, so expansion rises from the selected drawing through every
            // ancestor and opens the path to it.
            node.IsExpanded = node.Children?.Any(x => ((FieldTreeNode)x).IsSelected || x.IsExpanded) ?? false;

            return node;
        }

        static string GetIcon(DrawingHierarchyItem item)
        {
            switch (item.Type)
            {
                case DrawingHierarchyTypeEnum.LocationElevation:
                    return "StackSelected.png";
                case DrawingHierarchyTypeEnum.BookBase:
                    return "FolderSelected.png";
                default:
                    return "Drawing.png";
            }
        }

        int RecursiveCount(FieldTreeNode node, int buildingBaseID)
        {
            if (IsDisposed || node == null || buildingBaseID != Building?.Building?.BaseID)
                return 0;

            // For a parent node, every child is still counted so that its Detail is set. A
            // location elevation then returns its own ItemToCount value instead of the sum.
            // Example: children counting 3 and 4 under a folder return 7, but under an elevation
            // whose own count is 2 they return 2.
            if (node.Children?.Any() == true)
            {
                var item = node.DataObject as DrawingHierarchyItem;
                var isLocationElevation = item?.Type == DrawingHierarchyTypeEnum.LocationElevation;
                int locationElevationCount = 0;
                if (isLocationElevation)
                    locationElevationCount = ItemToCount?.Invoke(item) ?? 0;

                int childrenCount = 0;
                foreach (var childNode in node.Children)
                {
                    var child = childNode as FieldTreeNode;
                    var childCount = RecursiveCount(child, buildingBaseID);

                    if (IsDisposed)
                        break;

                    // A count of zero or less shows as an empty string, not "0".
                    child.Detail = childCount <= 0 ? "" : childCount.ToString();
                    childrenCount += childCount;
                }

                return isLocationElevation ? locationElevationCount : childrenCount;
            }

            // A leaf uses its own count. A root with no children counts as 0.
            int count = node.IsTreeRoot ? 0 : ItemToCount?.Invoke(node.DataObject as DrawingHierarchyItem) ?? 0;

            if (IsDisposed)
                return 0;

            node.Detail = count <= 0 ? "" : count.ToString();
            return count;
        }

        void UpdateStatus()
        {
            // Empty when there is no building, or when the build created no nodes.
            NoData = Building == null || DrawingHierarchyItemCounter == 0;

            if (Building == null)
                NoDataText = L.T("No location selected");
            else if (DrawingHierarchyItemCounter == 0)
                NoDataText = L.T("No drawings");
            else
                NoDataText = null;

            SetStatusChanged();
        }

        /// <summary>
        /// Uses the same conditions, in the same order, as GetDefaultDrawingOrLevelCut. Where this
        /// returns true, that method returns a selection.
        /// </summary>
        public bool HasDefaultDrawingOrLevelCut(DrawingHierarchyItem item)
        {
            return item.DefaultDrawingID.HasValue || (item.Elevation.HasValue && !string.IsNullOrWhiteSpace(item.LevelExternalID));
        }

        public BimSelection GetDefaultDrawingOrLevelCut(DrawingHierarchyItem item)
        {
            // A default drawing takes precedence over a level cut when an item has both.
            if (item.DefaultDrawingID.HasValue)
            {
                // For showing / opening a bim drawing / level cut
                return BimSelection.From(Building.GetDrawing(item.DefaultDrawingID.Value));
            }
            else if (item.Elevation.HasValue && !string.IsNullOrWhiteSpace(item.LevelExternalID))
            {
                // For a location/elevation -> show the default drawing (the actual level cut)
                return BimSelection.From(Building.Building.BaseID, Building.GetLevel(item.LevelExternalID));
            }

            return null; //Should not happen
        }
        #endregion
    }
}
