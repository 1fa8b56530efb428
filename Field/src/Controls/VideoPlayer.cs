using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// A video view; the platform's renderer plays Source. Where no renderer is registered it lays
    /// out as an empty view of its requested size.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
