/*
 * Plain settings holder for a tree selection page: selection mode, presentation style and whether
 * switching between multiple and single leaf selection is allowed.
 */
using Common.Controls.Tree;

namespace Field.Views
{
    public class SelectItemTreePageConfiguration
    {
        public bool AllowToggleBetweenMultiSingleLeafSelection { get; set; }
        public TreeSelectionMode SelectionMode { get; set; }
        public PresentationStyle PresentationStyle { get; set; }
    }
}
