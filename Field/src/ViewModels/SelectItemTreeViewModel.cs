using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls.Tree;
using Common.ViewModels;
using Field.Models;

namespace Field.ViewModels
{
    /// <summary>
    /// Tree selection state; the selected and flattened views are derived from Items.
    /// </summary>
    public class SelectItemTreeViewModel : ViewModelBase
    {
        public List<FieldTreeNode> Items;

        /// <summary>
        /// Computed on each access by walking the whole tree, so it reflects the current IsSelected
        /// flags.
        /// </summary>
        public List<FieldTreeNode> SelectedItems => GetItemsRecursively(Items, node => node.IsSelected);

        public List<FieldTreeNode> ItemsFlattened { get; private set; }

        public SelectItemTreeViewModel(List<FieldTreeNode> items = null)
        {
            Items = items;
            // Flattened once at construction, so nodes added to the tree later are not included.
            ItemsFlattened = GetItemsRecursively(items);
            // Opening the ancestors of selected nodes makes every preselected item visible.
            ExpandNodesToSelectedItems(items);
        }

        /// <summary>
        ///     Retrieves the complete tree recursively, placing all nodes in a list. If selector has been specified, only
        ///     elements that matches selector are included. If parameter 'items' is null, or no items matches the selector, an list is
        ///     still returned but will be empty.
        /// </summary>
        /// <param name="items">Tree to be serialized into list</param>
        /// <param name="selector">Only the elements that matches this selector are included</param>
        /// <returns>All nodes found.</returns>
        private static List<FieldTreeNode> GetItemsRecursively(List<FieldTreeNode> items, Func<FieldTreeNode, bool> selector = null)
        {
            List<FieldTreeNode> selectedItems = new List<FieldTreeNode>();

            // To ensure an empty list is returned when there are no items or no matches to the selector
            items = items ?? new List<FieldTreeNode>();

            foreach (FieldTreeNode item in items)
            {
                // Select from the selector. If selector is null, the item is added since no filter is provided
                if (selector == null || selector(item))
                    selectedItems.Add(item);

                // Add the parent node even though it does not match the selector, to then search its children
                // for matches.
                List<FieldTreeNode> children = item.Children.Select(x => x as FieldTreeNode).ToList();

                // Depth-first pre-order: each parent comes before its descendants.
                selectedItems.AddRange(GetItemsRecursively(children, selector));
            }
            return selectedItems;
        }

        private static void ExpandNodesToSelectedItems(List<FieldTreeNode> items)
        {
            // Ancestors shared by several selected nodes are expanded again, which has no further
            // effect.
            foreach (var selectedItem in GetItemsRecursively(items, node => node.IsSelected) ?? new List<FieldTreeNode>())
            {
                var currentNode = selectedItem.Parent;
                while (currentNode != null)
                {
                    currentNode.IsExpanded = true;
                    currentNode = currentNode.Parent;
                }
            }
        }
    }
}
