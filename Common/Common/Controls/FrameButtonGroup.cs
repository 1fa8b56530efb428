using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A rounded white frame around a column of frame buttons.
    /// </summary>
    public class FrameButtonGroup : Frame
    {
        public FrameButtonGroup()
        {
            BackgroundColor = Color.White;
            CornerRadius = 20;
            HasShadow = true;
            Padding = new Thickness(0);
            Margin = new Thickness(8);
        }
    }
}
