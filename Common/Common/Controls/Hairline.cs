using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A thin grey dividing line.
    /// </summary>
    public class Hairline : BoxView
    {
        public Hairline()
        {
            Color = Color.LightGray;
            HeightRequest = 0.5;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// A line as thick as the screen's UI scale asks for.
        /// </summary>
        public Hairline(double uiScale) : this()
        {
            HeightRequest = 0.5 * (uiScale > 0 ? uiScale : 1);
        }
    }
}
