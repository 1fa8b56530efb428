/*
 * Three presentation styles, implicitly numbered 0 to 2, so Default is also the type's default
 * value.
 */
using Xamarin.Forms;

namespace Field.Views
{
    public enum PresentationStyle
    {
        Default,
        Modal,
        Popup
    }

}
