/*
 * Names the two orders a sort can run in.
 */
namespace Common.ViewModels
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
