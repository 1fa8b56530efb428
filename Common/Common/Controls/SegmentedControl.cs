/*
 * Lays out options as equal-width buttons in one grid row and fills the button whose ID equals
 * SelectedOptionID with the tint. Assigning Children rebuilds all buttons, while SelectedOptionID
 * and TintColor only restyle them. A tap sets SelectedOptionID, and its change callback restyles
 * the buttons and then raises ValueChanged. Taps and code changes therefore take the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A row of buttons of which one is selected. Tapping a button selects it; every change of the
    /// selection, by tap or by code, raises ValueChanged.
    /// </summary>
    public class SegmentedControl : ContentView
    {
        /// <summary>
        /// Setting the same ID again is not a change, so tapping the already selected segment
        /// raises no ValueChanged.
        /// </summary>
        public static readonly BindableProperty SelectedOptionIDProperty =
            BindableProperty.Create(nameof(SelectedOptionID), typeof(string), typeof(SegmentedControl), null,
                propertyChanged: (b, o, n) => ((SegmentedControl)b).OnSelectedOptionChanged());

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default,
                propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateButtons());

        public event EventHandler ValueChanged;

        public string SelectedOptionID
        {
            get => (string)GetValue(SelectedOptionIDProperty);
            set => SetValue(SelectedOptionIDProperty, value);
        }

        /// <summary>
        /// The colour of the selected segment and the outline.
        /// </summary>
        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        List<SegmentedControlOption> options = new List<SegmentedControlOption>();

        /// <summary>
        /// The segments, in order.
        /// </summary>
        public new List<SegmentedControlOption> Children
        {
            get => options;
            set
            {
                // Only assignment rebuilds, so changing the list in place leaves the buttons as
                // they were.
                options = value ?? new List<SegmentedControlOption>();
                BuildButtons();
            }
        }

        readonly Grid ButtonGrid = new Grid { ColumnSpacing = 1 };
        readonly Dictionary<SegmentedControlOption, Button> Buttons = new Dictionary<SegmentedControlOption, Button>();

        public SegmentedControl()
        {
            Content = ButtonGrid;
        }

        void BuildButtons()
        {
            ButtonGrid.Children.Clear();
            ButtonGrid.ColumnDefinitions.Clear();
            Buttons.Clear();

            foreach (var option in options)
            {
                var chosen = option;
                var button = new Button
                {
                    Text = option.Text ?? option.ID,
                    ImageSource = string.IsNullOrWhiteSpace(option.Icon) ? null : option.Icon,
                    Padding = new Thickness(6, 0),
                    Command = new Command(() => SelectedOptionID = chosen.ID)
                };
                // Each option adds a star column, so n options split the width into n equal parts,
                // and the button goes into the column just added.
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                ButtonGrid.Children.Add(button, ButtonGrid.ColumnDefinitions.Count - 1, 0);
                Buttons[option] = button;
            }
            UpdateButtons();
        }

        void OnSelectedOptionChanged()
        {
            UpdateButtons();
            // Raised after restyling, so handlers see the buttons already updated.
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        void UpdateButtons()
        {
            var tint = TintColor == Color.Default ? Color.Gray : TintColor;
            // The control's own background, or white when unset, fills unselected segments and
            // colours the selected segment's text, so the two colours swap on selection.
            var background = BackgroundColor == Color.Default ? Color.White : BackgroundColor;
            foreach (var pair in Buttons)
            {
                var selected = pair.Key.ID == SelectedOptionID;
                pair.Value.BackgroundColor = selected ? tint : background;
                pair.Value.TextColor = selected ? background : tint;
                pair.Value.BorderColor = tint;
                pair.Value.BorderWidth = 1;
            }
        }
    }
}
