/*
 * Presets a FrameButton for compact module tiles, with small, word-wrapped, centered title text on
 * a transparent background, anchored to the top of its layout slot.
 */
using Common.Controls;
using Xamarin.Forms;

namespace Field.ModuleFreeBIM.Views
{
    class ModuleFrameButton : FrameButton
    {
        public ModuleFrameButton()
        {
            this.LineBreakMode = LineBreakMode.WordWrap;
            this.TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            this.BackgroundColor = Color.Transparent;
            this.HorizontalTextAlignment = TextAlignment.Center;
            this.VerticalOptions = LayoutOptions.Start;
        }
    }
}
