/*
 * Gives the UI the background color to use for table views.
 */
using Xamarin.Forms;

namespace Field.DependencyServices
{
    public interface IFieldUtils
    {
        Color TableViewBackgroundColor { get; }
    }
}
