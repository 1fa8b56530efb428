using Common.Utilities;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The main action of a view: white title on the brand green.
    /// </summary>
    public class PrimaryFrameButton : FrameButton
    {
        public PrimaryFrameButton()
        {
            BackgroundColor = CalbedexUtil.CalbedexGreenColor;
            TitleColor = Color.White;
            TintColor = Color.White;
            CornerRadius = 5;
            HeightRequest = 44;
            Orientation = StackOrientation.Horizontal;
        }
    }
}
