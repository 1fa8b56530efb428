// Stand-in for Syncfusion.XForms.Graphics (not served here): the linear gradient brush and its stops,
// as the Xamarin.Forms ones (so the app's GradientStopCollection, Xamarin.Forms', holds them).
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    public class SfLinearGradientBrush : LinearGradientBrush
    {
    }

    public class SfGradientStop : GradientStop
    {
    }
}
