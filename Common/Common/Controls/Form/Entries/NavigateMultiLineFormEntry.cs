using Common.ViewModels;

namespace Common.Controls.Form.Entries
{
    /// <summary>
    /// A navigable row whose value may run over several lines, shown below the label.
    /// </summary>
    public class NavigateMultiLineFormEntry : NavigateFormEntry
    {
        public NavigateMultiLineFormEntry()
        {
            Orientation = CellOrientation.Vertical;
        }

        public NavigateMultiLineFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
            Orientation = CellOrientation.Vertical;
        }
    }
}
