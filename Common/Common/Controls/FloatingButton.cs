using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A rounded white button with formatted text floating over a page. A tap runs TapCommand with
    /// the button's centre (a Point) as parameter, e.g. to open a menu there.
    /// </summary>
    public class FloatingButton : Frame
    {
        public static readonly BindableProperty FormattedTextProperty =
            BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(FloatingButton), null,
                propertyChanged: (b, o, n) => ((FloatingButton)b).TextLabel.FormattedText = (FormattedString)n);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(FloatingButton), null);

        public FormattedString FormattedText
        {
            get => (FormattedString)GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        readonly Label TextLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.Center };

        public FloatingButton()
        {
            BackgroundColor = Color.White;
            CornerRadius = 20;
            HasShadow = true;
            Padding = new Thickness(15, 8);
            Margin = new Thickness(10);
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Content = TextLabel;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(SendTap) });
        }

        /// <summary>
        /// What a tap does: runs TapCommand with the button's centre.
        /// </summary>
        public void SendTap()
        {
            var center = new Point(X + Width / 2, Y + Height / 2);
            if (TapCommand?.CanExecute(center) == true)
                TapCommand.Execute(center);
        }
    }
}
