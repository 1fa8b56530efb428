using Common.Extensions;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A view cell that carries the accessory mark its row shows.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty AccessoryProperty =
            BindableProperty.Create(nameof(Accessory), typeof(AccessoryType), typeof(ExtendedViewCell), AccessoryType.None);

        public AccessoryType Accessory
        {
            get => (AccessoryType)GetValue(AccessoryProperty);
            set => SetValue(AccessoryProperty, value);
        }
    }
}
