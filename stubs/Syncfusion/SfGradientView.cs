// Stand-in for Syncfusion.XForms.Graphics (not served here): a view filled with a gradient brush. The
// brush becomes the view's Xamarin.Forms Background.
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    public class SfGradientView : View
    {
        public static readonly BindableProperty BackgroundBrushProperty =
            BindableProperty.Create(nameof(BackgroundBrush), typeof(Brush), typeof(SfGradientView), null,
                propertyChanged: (b, o, n) => ((SfGradientView)b).Background = (Brush)n);

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }
    }
}
