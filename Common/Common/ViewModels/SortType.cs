namespace Common.ViewModels
{
    /// <summary>
    /// How a searchable list orders its items.
    /// </summary>
    public enum SortType
    {
        /// <summary>The order the items were given in.</summary>
        None,
        Original,
        /// <summary>The order of a list of options, as given.</summary>
        OptionsList,
        Alphabetically,
        Name,
        NameAscending,
        Ascending,
        DisplayName,
        /// <summary>Checked items first, each part alphabetically.</summary>
        Checked,
        Modified,
        DateDescending,
        Deadline,
        Id,
        StatusId,
        Type,

        // Spellings some callers use for the same orders.
        NONE = None,
        NAME = Name,
        modified = Modified
    }
}
