using Common.Controls;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A text button of the bar above a drawing or signature editor.
    /// </summary>
    public class AnnotationPageButton : FrameButton
    {
        public AnnotationPageButton()
        {
            Padding = new Thickness(8, 0);
            Orientation = StackOrientation.Horizontal;
        }
    }
}
