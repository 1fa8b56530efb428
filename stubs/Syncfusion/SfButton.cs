// Stand-in for Syncfusion.XForms.Buttons (not served here): DraftsPage names the namespace but no
// member of it; its button is a Xamarin.Forms Button.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
    }
}
