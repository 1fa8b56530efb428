using System.IO;
using Xamarin.Forms;

namespace Common.Controls.FAB
{
    /// <summary>
    /// A round button with an image that floats over the content, e.g. in a page's lower right
    /// corner. Without a screen to show the image, the image's file name stands in as its text.
    /// </summary>
    public class FloatingActionButton : Button
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(FloatingActionButton), null,
                propertyChanged: (b, o, n) => ((FloatingActionButton)b).OnSourceChanged((string)n));

        public static readonly BindableProperty NormalColorProperty =
            BindableProperty.Create(nameof(NormalColor), typeof(Color), typeof(FloatingActionButton), Color.Default,
                propertyChanged: (b, o, n) => ((FloatingActionButton)b).BackgroundColor = (Color)n);

        public static readonly BindableProperty RippleColorProperty =
            BindableProperty.Create(nameof(RippleColor), typeof(Color), typeof(FloatingActionButton), Color.Default);

        /// <summary>
        /// The image file shown on the button.
        /// </summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Color NormalColor
        {
            get => (Color)GetValue(NormalColorProperty);
            set => SetValue(NormalColorProperty, value);
        }

        /// <summary>
        /// The colour that flashes over the button while it is pressed.
        /// </summary>
        public Color RippleColor
        {
            get => (Color)GetValue(RippleColorProperty);
            set => SetValue(RippleColorProperty, value);
        }

        public FloatingActionButton()
        {
            WidthRequest = HeightRequest = 56;
            CornerRadius = 28;
            TextColor = Color.White;
        }

        void OnSourceChanged(string source)
        {
            ImageSource = string.IsNullOrWhiteSpace(source) ? null : ImageSource.FromFile(source);
            Text = string.IsNullOrWhiteSpace(source) ? null : Path.GetFileNameWithoutExtension(source);
        }
    }
}
