/*
 * Builds one rounded button per GroupButtonItem in a horizontally scrolling row and colours the
 * one whose ID matches SelectedButtonID. Assigning Buttons rebuilds every button view, while
 * setting SelectedButtonID or TintColor only restyles the existing ones. Taps go through Select,
 * which updates the selection and then raises the events. Setting SelectedButtonID from code
 * raises no events.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A horizontally scrolling row of buttons of which one is selected. A tap selects the button
    /// and raises ButtonClicked; a changed selection also raises ValueChanged.
    /// </summary>
    public class ScrollableButtonGroup : ContentView
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(ScrollableButtonGroup), Color.Default,
                propertyChanged: (b, o, n) => ((ScrollableButtonGroup)b).UpdateButtons());

        /// <summary>
        /// Defaults to the same thickness the row is created with, since the callback runs only
        /// when the value changes.
        /// </summary>
        public static readonly BindableProperty InnerPaddingProperty =
            BindableProperty.Create(nameof(InnerPadding), typeof(Thickness), typeof(ScrollableButtonGroup), new Thickness(10, 5),
                propertyChanged: (b, o, n) => ((ScrollableButtonGroup)b).Row.Padding = (Thickness)n);

        public event EventHandler<GroupButtonItem> ButtonClicked;
        public event EventHandler<GroupButtonItem> ValueChanged;

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        /// <summary>
        /// Space around the row of buttons.
        /// </summary>
        public Thickness InnerPadding
        {
            get => (Thickness)GetValue(InnerPaddingProperty);
            set => SetValue(InnerPaddingProperty, value);
        }

        /// <summary>
        /// Only assignment rebuilds, so items added to or removed from this list in place get no
        /// buttons until Buttons is assigned again.
        /// </summary>
        List<GroupButtonItem> buttons = new List<GroupButtonItem>();
        public List<GroupButtonItem> Buttons
        {
            get => buttons;
            set
            {
                buttons = value ?? new List<GroupButtonItem>();
                BuildButtons();
            }
        }

        string selectedButtonID;
        public string SelectedButtonID
        {
            get => selectedButtonID;
            set
            {
                selectedButtonID = value;
                UpdateButtons();
            }
        }

        readonly StackLayout Row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8, Padding = new Thickness(10, 5) };
        /// <summary>
        /// Maps each item to its button so UpdateButtons can restyle without rebuilding; an item
        /// appearing twice keeps only its later button here.
        /// </summary>
        readonly Dictionary<GroupButtonItem, Button> ButtonViews = new Dictionary<GroupButtonItem, Button>();

        public ScrollableButtonGroup()
        {
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = Row };
        }

        void BuildButtons()
        {
            Row.Children.Clear();
            ButtonViews.Clear();
            foreach (var item in buttons)
            {
                var chosen = item;
                var button = new Button { Text = item.Text, CornerRadius = 15, Padding = new Thickness(12, 0), Command = new Command(() => Select(chosen)) };
                Row.Children.Add(button);
                ButtonViews[item] = button;
            }
            UpdateButtons();
        }

        void Select(GroupButtonItem item)
        {
            // The comparison runs before the setter so the previous ID is still available.
            var changed = item.ID != selectedButtonID;
            SelectedButtonID = item.ID;
            // ValueChanged fires before ButtonClicked and only when the ID differs, while
            // ButtonClicked fires on every tap, including a tap on the already selected button.
            if (changed)
                ValueChanged?.Invoke(this, item);
            ButtonClicked?.Invoke(this, item);
        }

        void UpdateButtons()
        {
            // Color.Default means no tint was chosen, so gray is used instead.
            var tint = TintColor == Color.Default ? Color.Gray : TintColor;
            foreach (var pair in ButtonViews)
            {
                var selected = pair.Key.ID == selectedButtonID;
                // The selected button gets a tint fill with white text, and the others are
                // transparent with tint-coloured text; every button gets a one-unit tint border.
                pair.Value.BackgroundColor = selected ? tint : Color.Transparent;
                pair.Value.TextColor = selected ? Color.White : tint;
                pair.Value.BorderColor = tint;
                pair.Value.BorderWidth = 1;
            }
        }
    }
}
