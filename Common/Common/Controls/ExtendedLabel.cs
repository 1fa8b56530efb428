using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A label that can show its text in small capitals on iOS; elsewhere a plain label.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty IsSmallCapsiOSProperty =
            BindableProperty.Create(nameof(IsSmallCapsiOS), typeof(bool), typeof(ExtendedLabel), false);

        public bool IsSmallCapsiOS
        {
            get => (bool)GetValue(IsSmallCapsiOSProperty);
            set => SetValue(IsSmallCapsiOSProperty, value);
        }
    }
}
