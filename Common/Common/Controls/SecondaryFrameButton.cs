using Common.Utilities;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A side action next to a primary button: green outline, green image.
    /// </summary>
    public class SecondaryFrameButton : FrameButton
    {
        public SecondaryFrameButton()
        {
            BackgroundColor = Color.White;
            BorderColor = CalbedexUtil.CalbedexGreenColor;
            TitleColor = CalbedexUtil.CalbedexGreenColor;
            TintColor = CalbedexUtil.CalbedexGreenColor;
            CornerRadius = 5;
            HeightRequest = 44;
            WidthRequest = 44;
        }
    }
}
