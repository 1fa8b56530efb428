using Common.Models;

namespace Common.ViewModels
{
    /// <summary>
    /// Decides which items of a searchable list are shown.
    /// </summary>
    public interface IItemFilter<T> : IFilter
    {
        bool IncludeItem(T item);

        /// <summary>
        /// Whether the filter leaves anything out; excludeFolder ignores the part that comes from
        /// the folder the list shows.
        /// </summary>
        bool IsFiltering(bool excludeFolder = false);

        /// <summary>
        /// The order the filter's list is sorted in by default.
        /// </summary>
        SortType GetSortOrder();

        IItemFilter<T> Clone();
    }
}
