using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A round, see-through dark button floating over the 3D view.
    /// </summary>
    public class ThreeDFrameButton : FrameButton
    {
        public ThreeDFrameButton()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
            TitleColor = Color.White;
            TintColor = Color.White;
            CornerRadius = 20;
            HeightRequest = 40;
            WidthRequest = 40;
            Margin = new Thickness(4);
        }
    }
}
