/*
 * Builds a rounded white card once in the constructor: a header grid, divider, spinner,
 * empty-state label, content holder and footer button, stacked in that order. After that it only
 * changes their text and visibility. Every bindable property shares one change callback that calls
 * Update, which recomputes the whole card from all current values. Properties can therefore be set
 * in any order, and the result depends only on their final values. Header taps go through
 * SendHeaderClicked, which honours HeaderClickable, and the footer button raises
 * FooterButtonClicked.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A white card: a header with title and badge (a tap raises HeaderClicked), then a spinner
    /// while loading, a text when there is no data, or the ContainerView, and an optional footer
    /// button.
    /// </summary>
    public class CalbedexCardView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(CalbedexCardView), null, propertyChanged: OnChanged);

        public static readonly BindableProperty BadgeDisplayValueProperty =
            BindableProperty.Create(nameof(BadgeDisplayValue), typeof(int), typeof(CalbedexCardView), 0, propertyChanged: OnChanged);

        public static readonly BindableProperty HeaderClickableProperty =
            BindableProperty.Create(nameof(HeaderClickable), typeof(bool), typeof(CalbedexCardView), true, propertyChanged: OnChanged);

        public static readonly BindableProperty ShowHeaderDividerProperty =
            BindableProperty.Create(nameof(ShowHeaderDivider), typeof(bool), typeof(CalbedexCardView), true, propertyChanged: OnChanged);

        public static readonly BindableProperty ShowsContentProperty =
            BindableProperty.Create(nameof(ShowsContent), typeof(bool), typeof(CalbedexCardView), true, propertyChanged: OnChanged);

        /// <summary>
        /// Defaults to true, so a card shows its ContainerView unless told it has no data.
        /// </summary>
        public static readonly BindableProperty HasDataProperty =
            BindableProperty.Create(nameof(HasData), typeof(bool), typeof(CalbedexCardView), true, propertyChanged: OnChanged);

        public static readonly BindableProperty NoDataTextProperty =
            BindableProperty.Create(nameof(NoDataText), typeof(string), typeof(CalbedexCardView), null, propertyChanged: OnChanged);

        public static readonly BindableProperty IsLoadingContentProperty =
            BindableProperty.Create(nameof(IsLoadingContent), typeof(bool), typeof(CalbedexCardView), false, propertyChanged: OnChanged);

        public static readonly BindableProperty ShowFooterButtonProperty =
            BindableProperty.Create(nameof(ShowFooterButton), typeof(bool), typeof(CalbedexCardView), false, propertyChanged: OnChanged);

        public static readonly BindableProperty FooterButtonTitleProperty =
            BindableProperty.Create(nameof(FooterButtonTitle), typeof(string), typeof(CalbedexCardView), null, propertyChanged: OnChanged);

        public static readonly BindableProperty ContainerViewProperty =
            BindableProperty.Create(nameof(ContainerView), typeof(View), typeof(CalbedexCardView), null, propertyChanged: OnChanged);

        public event EventHandler HeaderClicked;
        public event EventHandler FooterButtonClicked;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// The number in the header's badge; 0 hides the badge.
        /// </summary>
        public int BadgeDisplayValue
        {
            get => (int)GetValue(BadgeDisplayValueProperty);
            set => SetValue(BadgeDisplayValueProperty, value);
        }

        public bool HeaderClickable
        {
            get => (bool)GetValue(HeaderClickableProperty);
            set => SetValue(HeaderClickableProperty, value);
        }

        public bool ShowHeaderDivider
        {
            get => (bool)GetValue(ShowHeaderDividerProperty);
            set => SetValue(ShowHeaderDividerProperty, value);
        }

        /// <summary>
        /// False for a card that is only a header.
        /// </summary>
        public bool ShowsContent
        {
            get => (bool)GetValue(ShowsContentProperty);
            set => SetValue(ShowsContentProperty, value);
        }

        public bool HasData
        {
            get => (bool)GetValue(HasDataProperty);
            set => SetValue(HasDataProperty, value);
        }

        public string NoDataText
        {
            get => (string)GetValue(NoDataTextProperty);
            set => SetValue(NoDataTextProperty, value);
        }

        public bool IsLoadingContent
        {
            get => (bool)GetValue(IsLoadingContentProperty);
            set => SetValue(IsLoadingContentProperty, value);
        }

        public bool ShowFooterButton
        {
            get => (bool)GetValue(ShowFooterButtonProperty);
            set => SetValue(ShowFooterButtonProperty, value);
        }

        public string FooterButtonTitle
        {
            get => (string)GetValue(FooterButtonTitleProperty);
            set => SetValue(FooterButtonTitleProperty, value);
        }

        /// <summary>
        /// The card's content below the header.
        /// </summary>
        public View ContainerView
        {
            get => (View)GetValue(ContainerViewProperty);
            set => SetValue(ContainerViewProperty, value);
        }

        readonly Label TitleLabel;
        readonly Label BadgeLabel;
        readonly Label Chevron;
        readonly Grid Header;
        readonly BoxView Divider;
        readonly ActivityIndicator Spinner;
        readonly Label NoDataLabel;
        readonly ContentView ContentHolder;
        readonly Button FooterButton;

        public CalbedexCardView()
        {
            // The title truncates at its end in the star-width column, so the badge and chevron
            // keep their auto-width room.
            TitleLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
            BadgeLabel = new Label { TextColor = Color.White, BackgroundColor = Color.Red, Padding = new Thickness(6, 1), VerticalOptions = LayoutOptions.Center };
            Chevron = new Label { Text = "\u203A", TextColor = Color.Gray, VerticalTextAlignment = TextAlignment.Center };
            Header = new Grid { Padding = new Thickness(15, 12), ColumnSpacing = 8 };
            Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Header.Children.Add(TitleLabel, 0, 0);
            Header.Children.Add(BadgeLabel, 1, 0);
            Header.Children.Add(Chevron, 2, 0);
            // The whole header row is the tap target. Its command goes through SendHeaderClicked
            // so that HeaderClickable applies to taps.
            Header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(SendHeaderClicked) });

            // A thin gray line under the header; ShowHeaderDivider hides it.
            Divider = new BoxView { Color = Color.LightGray, HeightRequest = 0.5 };
            Spinner = new ActivityIndicator { Margin = new Thickness(15) };
            NoDataLabel = new Label { TextColor = Color.Gray, Margin = new Thickness(15, 10), HorizontalTextAlignment = TextAlignment.Center };
            ContentHolder = new ContentView();
            // Raises its event directly, with no check; it can only be tapped while
            // ShowFooterButton keeps it visible.
            FooterButton = new Button { BackgroundColor = Color.Transparent, Command = new Command(() => FooterButtonClicked?.Invoke(this, EventArgs.Empty)) };

            // Zero padding lets the header, divider and footer reach the card edges, and clipping
            // keeps children inside the rounded corners.
            Content = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 8,
                HasShadow = false,
                BackgroundColor = Color.White,
                IsClippedToBounds = true,
                Content = new StackLayout { Spacing = 0, Children = { Header, Divider, Spinner, NoDataLabel, ContentHolder, FooterButton } }
            };
            // Applies the defaults, and any value set before the views existed, to the freshly
            // built views.
            Update();
        }

        /// <summary>
        /// What a tap on the header does; nothing when the header is not clickable.
        /// </summary>
        public void SendHeaderClicked()
        {
            // Callers may invoke this directly. With HeaderClickable false it does nothing,
            // matching the hidden chevron.
            if (HeaderClickable)
                HeaderClicked?.Invoke(this, EventArgs.Empty);
        }

        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CalbedexCardView)bindable).Update();
        }

        void Update()
        {
            // A change that arrives before the constructor has built the views is skipped; the
            // constructor's final Update applies it.
            if (Header == null)
                return;

            TitleLabel.Text = Title;
            // The badge text is always set but shown only for values above 0, so 0 and negative
            // counts hide it.
            BadgeLabel.Text = BadgeDisplayValue.ToString();
            BadgeLabel.IsVisible = BadgeDisplayValue > 0;
            Chevron.IsVisible = HeaderClickable;
            Divider.IsVisible = ShowHeaderDivider;

            // Running and visible are set together so a hidden spinner does not keep animating.
            // ShowsContent false suppresses the spinner along with every other content row.
            Spinner.IsVisible = Spinner.IsRunning = ShowsContent && IsLoadingContent;
            NoDataLabel.Text = NoDataText;
            // Example: with ShowsContent true, IsLoadingContent false, HasData false and
            // NoDataText "No rooms", only this label shows below the header. With IsLoadingContent
            // true instead, the spinner shows and the label hides.
            NoDataLabel.IsVisible = ShowsContent && !IsLoadingContent && !HasData && !string.IsNullOrWhiteSpace(NoDataText);
            if (ContentHolder.Content != ContainerView)
                ContentHolder.Content = ContainerView;
            // Content depends on HasData, not on loading, so with HasData true the spinner and the
            // content show together.
            ContentHolder.IsVisible = ShowsContent && HasData;

            FooterButton.Text = FooterButtonTitle;
            // Visibility follows ShowFooterButton alone, so a button with an empty
            // FooterButtonTitle still shows.
            FooterButton.IsVisible = ShowFooterButton;
        }
    }
}
