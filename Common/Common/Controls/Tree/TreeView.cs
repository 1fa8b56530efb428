using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace Common.Controls.Tree
{
    /// <summary>
    /// A list showing a tree: the descendants of Root, each expanded node followed by its
    /// children; nodes a search hides are left out. The rows follow the nodes as they expand,
    /// collapse, get children or are hidden. A tapped row
    /// is reported through ItemSelected and then unselected again.
    /// </summary>
    public class TreeView : ListView
    {
        /// <summary>
        /// Raised when the user pulls the list down to refresh it.
        /// </summary>
        public event EventHandler PulledToRefresh;

        TreeNode root;
        readonly List<TreeNode> watched = new List<TreeNode>();
        bool rebuildQueued;

        public TreeView() : base(ListViewCachingStrategy.RetainElement)
        {
            Refreshing += (s, e) => PulledToRefresh?.Invoke(this, EventArgs.Empty);
            ItemTapped += (s, e) => SelectedItem = null;
        }

        /// <summary>
        /// The invisible top of the tree; its descendants are the rows.
        /// </summary>
        public TreeNode Root
        {
            get => root;
            set
            {
                root = value;
                Rebuild();
            }
        }

        public void ScrollToItem(object item, ScrollToPosition position, bool animated)
        {
            ScrollTo(item, position, animated);
        }

        /// <summary>
        /// A row cell that brings no view of its own (its look comes from the phone) shows the
        /// node's title and detail.
        /// </summary>
        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);
            if (content is ViewCell viewCell && viewCell.View == null)
            {
                var title = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                title.SetBinding(Label.TextProperty, "Title");
                var detail = new Label { TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                detail.SetBinding(Label.TextProperty, "Detail");
                viewCell.View = new StackLayout { Padding = new Thickness(15, 8), Spacing = 2, Children = { title, detail } };
            }
        }

        void Rebuild()
        {
            rebuildQueued = false;
            foreach (var node in watched)
            {
                if (node is INotifyPropertyChanged notifier)
                    notifier.PropertyChanged -= Node_PropertyChanged;
                if (node.Children is INotifyCollectionChanged collection)
                    collection.CollectionChanged -= Children_CollectionChanged;
            }
            watched.Clear();

            var rows = new List<TreeNode>();
            if (root != null)
            {
                Watch(root);
                AddVisibleChildren(root, rows);
            }
            ItemsSource = rows;
        }

        void AddVisibleChildren(TreeNode node, List<TreeNode> rows)
        {
            if (node.Children == null)
                return;

            foreach (TreeNode child in node.Children)
            {
                if (child == null)
                    continue;
                // A hidden node is watched too, so a later search that shows it again rebuilds the rows.
                Watch(child);
                if (!child.IsVisible)
                    continue;
                rows.Add(child);
                if (child.IsExpanded)
                    AddVisibleChildren(child, rows);
            }
        }

        void Watch(TreeNode node)
        {
            if (node is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += Node_PropertyChanged;
            if (node.Children is INotifyCollectionChanged collection)
                collection.CollectionChanged += Children_CollectionChanged;
            watched.Add(node);
        }

        void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TreeNode.IsExpanded) || e.PropertyName == nameof(TreeNode.IsVisible)
                || e.PropertyName == nameof(TreeNode.Children))
                QueueRebuild();
        }

        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            QueueRebuild();
        }

        /// <summary>
        /// Many nodes may change at once (a search, expanding all); the rows are built once after.
        /// </summary>
        void QueueRebuild()
        {
            if (rebuildQueued)
                return;
            rebuildQueued = true;
            Device.BeginInvokeOnMainThread(Rebuild);
        }
    }
}
