using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Whether the item can be used; pages bind it to their view model (the toolbar item's own
        /// IsEnabled is read-only and only follows the command), and it switches the item on and off.
        /// </summary>
        public static new readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(ExtendedToolbarItem), true,
            propertyChanged: (item, oldValue, newValue) => ((MenuItem)item).IsEnabled = (bool)newValue);

        public new bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Why the item can't be used while it is disabled, told when it is tapped then.
        /// </summary>
        public string DisabledText { get; set; }
    }
}
