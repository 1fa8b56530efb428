using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A round white button floating over a drawing.
    /// </summary>
    public class DrawingFrameButtonWhite : FrameButton
    {
        public DrawingFrameButtonWhite()
        {
            BackgroundColor = Color.White;
            TitleColor = Color.DimGray;
            TintColor = Color.DimGray;
            CornerRadius = 20;
            HeightRequest = 40;
            WidthRequest = 40;
            Margin = new Thickness(4);
        }
    }
}
