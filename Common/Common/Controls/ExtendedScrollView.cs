using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A scroll view whose scrolling can be switched off.
    /// </summary>
    public class ExtendedScrollView : ScrollView
    {
        public static readonly BindableProperty ScrollingEnabledProperty =
            BindableProperty.Create(nameof(ScrollingEnabled), typeof(bool), typeof(ExtendedScrollView), true);

        public static readonly BindableProperty DelaysContentTouchesIOSProperty =
            BindableProperty.Create(nameof(DelaysContentTouchesIOS), typeof(bool), typeof(ExtendedScrollView), true);

        public static readonly BindableProperty EnableBouncesIOSProperty =
            BindableProperty.Create(nameof(EnableBouncesIOS), typeof(bool), typeof(ExtendedScrollView), true);

        public bool ScrollingEnabled
        {
            get => (bool)GetValue(ScrollingEnabledProperty);
            set => SetValue(ScrollingEnabledProperty, value);
        }

        /// <summary>
        /// iOS only: whether touches reach the content after a short delay.
        /// </summary>
        public bool DelaysContentTouchesIOS
        {
            get => (bool)GetValue(DelaysContentTouchesIOSProperty);
            set => SetValue(DelaysContentTouchesIOSProperty, value);
        }

        /// <summary>
        /// iOS only: whether the view bounces at its ends.
        /// </summary>
        public bool EnableBouncesIOS
        {
            get => (bool)GetValue(EnableBouncesIOSProperty);
            set => SetValue(EnableBouncesIOSProperty, value);
        }
    }
}
