// Stand-in for the Android system resources of Xamarin.Forms: the device styles (Device.Styles keys:
// title, subtitle, body, list item text and detail, caption) as Label styles with Android's sizes.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    public sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(22, FontAttributes.Bold),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16, FontAttributes.None),
                [Device.Styles.BodyStyleKey] = LabelStyle(14, FontAttributes.None),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16, FontAttributes.None),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14, FontAttributes.None),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12, FontAttributes.None),
            };
        }

        private static Style LabelStyle(double fontSize, FontAttributes attributes)
        {
            return new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = fontSize },
                    new Setter { Property = Label.FontAttributesProperty, Value = attributes },
                },
            };
        }
    }
}
