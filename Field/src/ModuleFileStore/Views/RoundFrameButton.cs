/*
 * Sets up a square button of fixed size with a white tint and a background colour from
 * CalbedexUtil, rounded into a circle.
 */
using Xamarin.Forms;
using Common.Utilities;
using Field.ModuleFileStore.Views;

namespace Field.ModuleFileStore.Views
{
    public class RoundFrameButton : Common.Controls.FrameButton
    {
        public RoundFrameButton()
        {
            double size = 50;
            // A radius of half the side makes it circular: 50 gives 25.
            CornerRadius = ((float)size) / 2;
            WidthRequest = HeightRequest = size;
            BackgroundColor = CalbedexUtil.CalbedexGreenColor;
            TintColor = Color.White;
        }
    }
}
