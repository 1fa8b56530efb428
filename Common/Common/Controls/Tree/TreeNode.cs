using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.DependencyServices;
using Common.Utilities;

namespace Common.Controls.Tree
{
    /// <summary>
    /// A node of a tree shown by TreeView: a title, and children shown under it while it is
    /// expanded. The top node (no parent) is never shown itself; its children have depth 0.
    /// A search from the top hides the nodes that neither match nor lead to a match.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on each ancestor of a node that is clicked (OnClicked); the argument is that node.
        /// </summary>
        public event EventHandler<TreeNode> DescendantClicked;

        string _Title;
        string _CurrentSearchString;
        bool _IsExpanded;
        bool _IsEnabled = true;
        bool _IsVisible = true;

        /// <summary>
        /// Whether the node was expanded when the running search started; null when no search runs.
        /// </summary>
        bool? ExpandedBeforeSearch;

        public TreeNode()
        {
            Children = new ObservableCollection<TreeNode>();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public int ID { get; set; }

        public ObservableCollection<TreeNode> Children { get; }

        public TreeNode Parent { get; private set; }

        public bool IsTreeRoot => Parent == null;

        /// <summary>
        /// -1 for the top node, 0 for its children, and so on.
        /// </summary>
        public int Depth => Parent == null ? -1 : Parent.Depth + 1;

        public bool IsExpandable => Children.Count > 0;

        public bool IsLeaf => Children.Count == 0;

        /// <summary>
        /// When the user expands this node and it has one expandable child, that child opens too.
        /// </summary>
        public bool AutoExpandSingleChild { get; set; }

        /// <summary>
        /// Only selectable nodes report a click to their ancestors.
        /// </summary>
        public bool IsSelectable { get; set; }

        /// <summary>
        /// The title and message shown when the user picks the node while it is disabled; null
        /// (or a null result) shows nothing.
        /// </summary>
        public Func<TreeNode, (string, string)?> DisabledMessageFunc { get; set; }

        public string Title
        {
            get => _Title;
            set => SetField(ref _Title, value);
        }

        public bool IsExpanded
        {
            get => _IsExpanded;
            set => SetField(ref _IsExpanded, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetField(ref _IsEnabled, value);
        }

        /// <summary>
        /// False while a search hides the node.
        /// </summary>
        public bool IsVisible
        {
            get => _IsVisible;
            private set => SetField(ref _IsVisible, value);
        }

        /// <summary>
        /// The text of the last search run from the top; null or empty when none.
        /// </summary>
        public string CurrentSearchString
        {
            get => _CurrentSearchString;
            private set => SetField(ref _CurrentSearchString, value);
        }

        public void AddChild(TreeNode node)
        {
            if (node == null)
                return;
            if (node.Parent != null && node.Parent != this)
                node.Parent.Children.Remove(node);
            Children.Add(node);
        }

        public void AddChildren(System.Collections.Generic.IEnumerable<TreeNode> nodes)
        {
            foreach (var node in nodes ?? Enumerable.Empty<TreeNode>())
                AddChild(node);
        }

        /// <summary>
        /// Opens or closes the node, as a tap on it does.
        /// </summary>
        public void OnExpand()
        {
            if (!IsExpandable)
                return;

            IsExpanded = !IsExpanded;

            if (IsExpanded && AutoExpandSingleChild && Children.Count == 1 && Children[0].IsExpandable && !Children[0].IsExpanded)
                Children[0].OnExpand();
        }

        /// <summary>
        /// The user picked the node: a disabled node shows why; a selectable one is reported to
        /// every ancestor through DescendantClicked.
        /// </summary>
        public void OnClicked(object sender = null)
        {
            if (!IsEnabled)
            {
                ShowDisabledMessage();
                return;
            }

            if (!IsSelectable)
                return;

            for (var ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                ancestor.DescendantClicked?.Invoke(ancestor, this);
        }

        public void ShowDisabledMessage()
        {
            var message = DisabledMessageFunc?.Invoke(this);
            if (message == null)
                return;

            AppUtils.DisplayAlert(message.Value.Item1, message.Value.Item2, new AlertButton(L.T("OK"), AlertButton.Type.Default, null));
        }

        /// <summary>
        /// Searches this node's descendants for titles holding every word of the text. Matches,
        /// the nodes leading to them and everything under a match stay visible, and the way to
        /// each match is opened. An empty text ends the search and brings back what was open before.
        /// </summary>
        public void PerformSearch(string searchString)
        {
            Search(searchString, false);
        }

        bool Search(string searchString, bool underMatch)
        {
            CurrentSearchString = searchString;
            bool searching = !string.IsNullOrWhiteSpace(searchString);
            bool matches = searching && !IsTreeRoot && CalbedexUtil.ContainsWords(searchString, Title);

            bool leadsToMatch = false;
            foreach (var child in Children.ToList())
                leadsToMatch |= child.Search(searchString, underMatch || matches);

            if (!searching)
            {
                IsVisible = true;
                if (ExpandedBeforeSearch.HasValue)
                    IsExpanded = ExpandedBeforeSearch.Value;
                ExpandedBeforeSearch = null;
                return false;
            }

            if (!ExpandedBeforeSearch.HasValue)
                ExpandedBeforeSearch = IsExpanded;

            IsVisible = IsTreeRoot || matches || leadsToMatch || underMatch;
            IsExpanded = leadsToMatch || ExpandedBeforeSearch.Value;
            return matches || leadsToMatch;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TreeNode node in e.OldItems)
                {
                    if (node != null && node.Parent == this)
                        node.Parent = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (TreeNode node in e.NewItems)
                {
                    if (node != null)
                        node.Parent = this;
                }
            }

            OnPropertyChanged(nameof(IsExpandable));
            OnPropertyChanged(nameof(IsLeaf));
        }
    }
}
