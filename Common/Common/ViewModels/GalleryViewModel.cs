/*
 * Holds an ordered list of gallery pictures and which one is shown, and derives the position text,
 * the page title and whether stepping back or forward is possible from the shown item's index.
 * Every change of CurrentItem goes through its setter, whether it comes from stepping, from
 * removal or from construction. The setter raises change notices for all the derived properties,
 * so bound views refresh together.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;

namespace Common.ViewModels
{
    /// <summary>
    /// The view model of a GalleryPage: the pictures and the one shown.
    /// </summary>
    public class GalleryViewModel : ViewModelBase
    {
        private GalleryItem currentItem;

        public GalleryViewModel(string currentFilePath, IEnumerable<GalleryItem> items)
        {
            // A null items sequence is treated as empty; if it is empty and a path is given, that
            // path alone becomes a single picture with a null second argument.
            Items = new ObservableCollection<GalleryItem>(items ?? Enumerable.Empty<GalleryItem>());
            if (Items.Count == 0 && !string.IsNullOrEmpty(currentFilePath))
            {
                Items.Add(new GalleryItem(currentFilePath, null));
            }

            // Shows the item whose path matches; if none matches, the first item is shown, or null
            // when the list is empty.
            CurrentItem = Items.FirstOrDefault(item => item.FilePath == currentFilePath) ?? Items.FirstOrDefault();
        }

        public ObservableCollection<GalleryItem> Items { get; }

        public GalleryItem CurrentItem
        {
            get => currentItem;
            set
            {
                currentItem = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PositionText));
                OnPropertyChanged(nameof(CanGoBack));
                OnPropertyChanged(nameof(CanGoForward));
                // The page title follows the position text, so it is null when nothing is shown.
                PageTitle = PositionText;
            }
        }

        /// <summary>
        /// Returns -1 when nothing is shown; IndexOf returns the first matching item, so with
        /// duplicate entries the earliest one sets the position.
        /// </summary>
        public int CurrentIndex => currentItem == null ? -1 : Items.IndexOf(currentItem);

        /// <summary>
        /// "2 of 5".
        /// </summary>
        public string PositionText => currentItem == null ? null : string.Format(L.T("{0} of {1}"), CurrentIndex + 1, Items.Count);

        public bool CanGoBack => CurrentIndex > 0;

        public bool CanGoForward => CurrentIndex >= 0 && CurrentIndex < Items.Count - 1;

        public void ShowPrevious()
        {
            if (CanGoBack)
            {
                CurrentItem = Items[CurrentIndex - 1];
            }
        }

        public void ShowNext()
        {
            if (CanGoForward)
            {
                CurrentItem = Items[CurrentIndex + 1];
            }
        }

        /// <summary>
        /// Removes the picture; the one after it (or before, for the last) is shown instead.
        /// </summary>
        public void RemoveItem(GalleryItem item)
        {
            var index = Items.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            Items.Remove(item);
            if (item == currentItem)
            {
                // Example: removing index 4 of 5 leaves 4 items, so Min(4, 3) shows the new last
                // one; removing the only item shows nothing.
                CurrentItem = Items.Count == 0 ? null : Items[System.Math.Min(index, Items.Count - 1)];
            }
            else
            {
                // Reassigning the same item still raises the notices, so the position text and the
                // step buttons reflect the shorter list.
                CurrentItem = currentItem;
            }
        }
    }
}
