/*
 * Base for multi-select popups over items T shown in groups G. Subclasses supply the grouped list
 * and a string ID, and items are compared by that ID, not by reference. A null SelectedItems means
 * nothing is selected: AddItem creates the list on demand, and RemoveItem sets it back to null
 * when it empties unless AllowNone is set.
 */
using Common.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Field.ViewModels.Popups
{
    public abstract class MultiSelectViewModel<T, G> : ViewModelBase
    {
        public List<T> SelectedItems { get; protected set; }
        
        private bool _IncludeAll;
        /// <summary>
        /// Turning IncludeAll on hides the list, and turning it off shows it.
        /// </summary>
        public bool IncludeAll
        {
            get
            {
                return _IncludeAll;
            }

            set
            {
                _IncludeAll = value;
                ShowList = !value;
                OnPropertyChanged("IncludeAll");
            }
        }

        private bool _ShowList;
        public bool ShowList
        {
            get
            {
                return _ShowList;
            }

            set
            {
                _ShowList = value;
                OnPropertyChanged("ShowList");
            }
        }

        public bool AllowNone { get; set; }

        public abstract List<G> GetListItems();
        public abstract string GetID(T item);

        public bool ItemIsSelected(T item)
        {
            if (SelectedItems == null)
            {
                return false;
            }
            return (SelectedItems.FirstOrDefault(x => GetID(x).Equals(GetID(item))) != null);
        }

        /// <summary>
        /// Appends without checking whether an item with the same ID is already selected.
        /// </summary>
        public void AddItem(T item)
        {
            if (SelectedItems == null)
            {
                SelectedItems = new List<T>();
            }
            SelectedItems.Add(item);
        }

        public void RemoveItem(T item)
        {
            // Removes every entry that shares the item's ID.
            SelectedItems.RemoveAll(x => GetID(x) == GetID(item));
            if (!AllowNone && !SelectedItems.Any())
            {
                SelectedItems = null;
            }
        }

        public void Update(T item, bool add)
        {
            if (add)
            {
                AddItem(item);
            }
            else
            {
                RemoveItem(item);
            }
        }
    }
}
