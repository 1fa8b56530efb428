using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The rounded frame a popup shows its content in. Its height is kept to at most MaxHeight
    /// and PercentHeight percent of the screen, unless it is full screen or sized by its content.
    /// </summary>
    public class PopupFrame : Frame
    {
        public static readonly BindableProperty MaxHeightProperty =
            BindableProperty.Create(nameof(MaxHeight), typeof(double), typeof(PopupFrame), -1d, propertyChanged: OnSizeChanged);

        public static readonly BindableProperty PercentHeightProperty =
            BindableProperty.Create(nameof(PercentHeight), typeof(double), typeof(PopupFrame), -1d, propertyChanged: OnSizeChanged);

        public static readonly BindableProperty DynamicSizeProperty =
            BindableProperty.Create(nameof(DynamicSize), typeof(bool), typeof(PopupFrame), false, propertyChanged: OnSizeChanged);

        public static readonly BindableProperty FullScreenProperty =
            BindableProperty.Create(nameof(FullScreen), typeof(bool), typeof(PopupFrame), false, propertyChanged: OnSizeChanged);

        /// <summary>
        /// Largest height in units; 0 or less for no limit.
        /// </summary>
        public double MaxHeight
        {
            get => (double)GetValue(MaxHeightProperty);
            set => SetValue(MaxHeightProperty, value);
        }

        /// <summary>
        /// Largest height as a percentage of the screen height; 0 or less for no limit.
        /// </summary>
        public double PercentHeight
        {
            get => (double)GetValue(PercentHeightProperty);
            set => SetValue(PercentHeightProperty, value);
        }

        /// <summary>
        /// The frame takes the size its content asks for, without the height limits.
        /// </summary>
        public bool DynamicSize
        {
            get => (bool)GetValue(DynamicSizeProperty);
            set => SetValue(DynamicSizeProperty, value);
        }

        /// <summary>
        /// The frame fills the whole screen, without margin or rounded corners.
        /// </summary>
        public bool FullScreen
        {
            get => (bool)GetValue(FullScreenProperty);
            set => SetValue(FullScreenProperty, value);
        }

        public PopupFrame()
        {
            HasShadow = false;
            CornerRadius = 10;
            Padding = new Thickness(0);
            Margin = new Thickness(20);
            BackgroundColor = Color.White;
            IsClippedToBounds = true;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var frame = (PopupFrame)bindable;
            if (frame.FullScreen)
            {
                frame.Margin = new Thickness(0);
                frame.CornerRadius = 0;
                frame.VerticalOptions = frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            frame.InvalidateMeasure();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            if (FullScreen || DynamicSize)
                return size;

            var limit = double.PositiveInfinity;
            if (MaxHeight > 0)
                limit = MaxHeight;
            if (PercentHeight > 0 && !double.IsInfinity(heightConstraint))
                limit = System.Math.Min(limit, heightConstraint * PercentHeight / 100);

            if (size.Request.Height <= limit)
                return size;
            return new SizeRequest(new Size(size.Request.Width, limit), new Size(size.Minimum.Width, System.Math.Min(size.Minimum.Height, limit)));
        }
    }
}
