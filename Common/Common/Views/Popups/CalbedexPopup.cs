/*
 * Builds a popup frame that stacks an optional title, a scroll view for the main content and a row
 * of buttons. MainContent and TitleText are bindable, and their change callbacks push each new
 * value into the scroll view or the title label, so both can be set from XAML, where MainContent
 * is the content property. Setting Buttons rebuilds the whole button row from the list. The title
 * and the row are hidden while empty.
 */
using System.Collections.Generic;
using Common.Controls;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// A popup with a title, scrolling content (MainContent) and a row of buttons.
    /// </summary>
    [ContentProperty(nameof(MainContent))]
    public class CalbedexPopup : ExtendedPopupPage
    {
        /// <summary>
        /// The callback relies on ScrollView existing, which the constructor creates before any
        /// value can be set; each new value replaces the scroll view's child.
        /// </summary>
        public static readonly BindableProperty MainContentProperty =
            BindableProperty.Create(nameof(MainContent), typeof(View), typeof(CalbedexPopup), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CalbedexPopup)bindable).ScrollView.Content = (View)newValue);

        /// <summary>
        /// Only changes trigger UpdateTitle; the label starts hidden, matching the null default.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(CalbedexPopup), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CalbedexPopup)bindable).UpdateTitle());

        private readonly Label titleLabel;
        private readonly StackLayout buttonRow;
        /// <summary>
        /// Kept so the getter returns the list as given; the row's Button views are built from it
        /// once.
        /// </summary>
        private List<PopupButton> buttons;

        public CalbedexPopup()
        {
            titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            ScrollView = new ScrollView();
            buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false };

            Content = new PopupFrame
            {
                DynamicSize = true,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Spacing = 10, Children = { titleLabel, ScrollView, buttonRow } }
            };
        }

        /// <summary>
        /// The scroll view the main content is shown in.
        /// </summary>
        protected ScrollView ScrollView { get; }

        public View MainContent
        {
            get => (View)GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        /// <summary>
        /// The buttons along the bottom, left to right.
        /// </summary>
        public List<PopupButton> Buttons
        {
            get => buttons;
            set
            {
                buttons = value;
                // Old buttons are dropped before the new ones are added, so setting the same list
                // twice doesn't double the row, and null clears it.
                buttonRow.Children.Clear();
                foreach (var button in value ?? new List<PopupButton>())
                {
                    // Each entry becomes a transparent button sharing the row's width; primary
                    // ones are green and bold, the rest gray. The title and style are read at this
                    // moment only.
                    buttonRow.Children.Add(new Button
                    {
                        Text = button.Title,
                        Command = button.ClickedCommand,
                        BackgroundColor = Color.Transparent,
                        TextColor = button.IsPrimary ? CalbedexUtil.CalbedexGreenColor : Color.Gray,
                        FontAttributes = button.IsPrimary ? FontAttributes.Bold : FontAttributes.None,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }

                // Hides the row when no buttons remain.
                buttonRow.IsVisible = buttonRow.Children.Count > 0;
            }
        }

        private void UpdateTitle()
        {
            titleLabel.Text = TitleText;
            titleLabel.IsVisible = !string.IsNullOrEmpty(TitleText);
        }
    }
}
