/*
 * Builds a tappable frame holding an image above or beside a title and an optional detail line.
 * Each appearance property's change callback runs UpdateAppearance. UpdateAppearance copies all
 * current values onto the child views built once in the constructor and hides the image and labels
 * that have nothing to show. A tap calls SendClicked, which, while enabled, raises ButtonClicked
 * and then runs ButtonCommand with ButtonCommandParameter when the command allows it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A frame holding an image and a title that acts as a button: a tap raises ButtonClicked and
    /// runs ButtonCommand.
    /// </summary>
    public class FrameButton : Frame
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(FrameButton), null, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// A null or empty detail hides the second line.
        /// </summary>
        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create(nameof(Detail), typeof(string), typeof(FrameButton), null, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(FrameButton), Color.Default, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// The default -1 means no size is set; UpdateAppearance applies only values above 0.
        /// </summary>
        public static readonly BindableProperty TitleFontSizeProperty =
            BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(FrameButton), -1d, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty TitleFontAttributesProperty =
            BindableProperty.Create(nameof(TitleFontAttributes), typeof(FontAttributes), typeof(FrameButton), FontAttributes.None, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// Applies to the title label only.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty =
            BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(FrameButton), LineBreakMode.WordWrap, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// Applies to both the title and the detail label.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(FrameButton), TextAlignment.Center, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// A null image hides the image view entirely.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(FrameButton), null, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(FrameButton), Color.Default);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(FrameButton), StackOrientation.Vertical, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// The command and its parameter have no change callback; SendClicked reads them at tap
        /// time.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(FrameButton), null);

        public static readonly BindableProperty ButtonCommandParameterProperty =
            BindableProperty.Create(nameof(ButtonCommandParameter), typeof(object), typeof(FrameButton), null);

        public event EventHandler ButtonClicked;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// A smaller second line below the title.
        /// </summary>
        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        /// <summary>
        /// The converter lets XAML give a named size such as Small or Large as well as a number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double TitleFontSize
        {
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        public FontAttributes TitleFontAttributes
        {
            get => (FontAttributes)GetValue(TitleFontAttributesProperty);
            set => SetValue(TitleFontAttributesProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        /// <summary>
        /// The colour the image is drawn in.
        /// </summary>
        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        /// <summary>
        /// Whether the title is below (Vertical) or beside (Horizontal) the image.
        /// </summary>
        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public object ButtonCommandParameter
        {
            get => GetValue(ButtonCommandParameterProperty);
            set => SetValue(ButtonCommandParameterProperty, value);
        }

        /// <summary>
        /// Built once in the constructor and reused; UpdateAppearance changes only their
        /// properties.
        /// </summary>
        readonly StackLayout Stack;
        readonly Image ImageView;
        readonly Label TitleLabel;
        readonly Label DetailLabel;

        public FrameButton()
        {
            // Overrides Frame's defaults so the button shows no shadow or background.
            HasShadow = false;
            Padding = new Thickness(8);
            BackgroundColor = Color.Transparent;

            // Everything starts hidden; UpdateAppearance shows the parts that have content.
            ImageView = new Image { IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            TitleLabel = new Label { IsVisible = false, VerticalTextAlignment = TextAlignment.Center };
            // The detail is drawn in the micro named size under the title.
            DetailLabel = new Label { IsVisible = false, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
            var texts = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { TitleLabel, DetailLabel } };
            Stack = new StackLayout { Spacing = 4, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Children = { ImageView, texts } };
            Content = Stack;

            // The tap is recognised on the whole frame, including its padding.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(SendClicked) });
            // Change callbacks fire only when a value differs from the previous one, so this call
            // applies the defaults, such as centred text, once the children exist.
            UpdateAppearance();
        }

        /// <summary>
        /// Padding between the frame and its image and title.
        /// </summary>
        public void SetPadding(Thickness padding)
        {
            Padding = padding;
        }

        /// <summary>
        /// What a tap does: nothing while disabled, otherwise ButtonClicked, then ButtonCommand
        /// when it can run.
        /// </summary>
        public void SendClicked()
        {
            // A disabled button ignores taps completely, neither raising the event nor running the
            // command.
            if (!IsEnabled)
                return;

            ButtonClicked?.Invoke(this, EventArgs.Empty);
            // Handlers run before the command, and CanExecute is checked with the same parameter
            // later passed to Execute.
            var command = ButtonCommand;
            if (command != null && command.CanExecute(ButtonCommandParameter))
                command.Execute(ButtonCommandParameter);
        }

        /// <summary>
        /// One static callback serves every appearance property and casts to the owning button.
        /// </summary>
        static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FrameButton)bindable).UpdateAppearance();
        }

        void UpdateAppearance()
        {
            // Callbacks that arrive before the constructor has built the children return here; the
            // constructor's own call then applies every value.
            if (Stack == null)
                return;

            // Vertical puts the image above the text stack; Horizontal puts it to the left.
            Stack.Orientation = Orientation;
            ImageView.Source = Image;
            ImageView.IsVisible = Image != null;

            TitleLabel.Text = Title;
            TitleLabel.IsVisible = !string.IsNullOrEmpty(Title);
            TitleLabel.TextColor = TitleColor;
            TitleLabel.FontAttributes = TitleFontAttributes;
            TitleLabel.LineBreakMode = LineBreakMode;
            TitleLabel.HorizontalTextAlignment = HorizontalTextAlignment;
            // Zero or negative sizes leave the label's current font size unchanged.
            if (TitleFontSize > 0)
                TitleLabel.FontSize = TitleFontSize;

            DetailLabel.Text = Detail;
            DetailLabel.IsVisible = !string.IsNullOrEmpty(Detail);
            // The detail shares the title's colour and alignment but keeps its own small font.
            DetailLabel.TextColor = TitleColor;
            DetailLabel.HorizontalTextAlignment = HorizontalTextAlignment;
        }
    }
}
