/*
 * Draws a vertical gradient from translucent black to fully transparent, used behind a navigation
 * bar. The base class takes a flag that puts the dark edge at the bottom instead of the top. The
 * two subclasses fix that flag, so each can be created without arguments.
 */
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Syncfusion.XForms.Graphics;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    public class NavigationBarBackgroundViewTop : NavigationBarGradientBackgroundView
    {
        public NavigationBarBackgroundViewTop() : base(false)
        { }
    }

    public class NavigationBarBackgroundViewBottom : NavigationBarGradientBackgroundView
    {
        public NavigationBarBackgroundViewBottom() : base(true)
        { }
    }

    public class NavigationBarGradientBackgroundView : SfGradientView
    {
        public NavigationBarGradientBackgroundView(bool isBottomNavigationBar) : base()
        {
            // ARGB hex: black at alpha 0x3B (59 of 255, about 23%) fading to black at alpha 0,
            // which is fully transparent.
            var from = Color.FromHex("#3B000000");
            var to = Color.FromHex("#00000000");

            // Points are in unit coordinates. For a bottom bar, the gradient runs from y=1 to y=0,
            // so the dark stop sits at the bottom edge, and a top bar reverses this.
            var gradientBackgroundBrush = new SfLinearGradientBrush
            {
                StartPoint = new Point(0.5, isBottomNavigationBar ? 1 : 0),
                EndPoint = new Point(0.5, isBottomNavigationBar ? 0 : 1),
                GradientStops = new GradientStopCollection
                {
                    new SfGradientStop {
                        Color = from,
                        Offset = 0
                    },
                    new SfGradientStop {
                        Color = to,
                        Offset = 1
                    }
                }
            };

            BackgroundBrush = gradientBackgroundBrush;
        }
    }
}
