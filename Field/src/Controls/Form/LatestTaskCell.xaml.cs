/*
 * Renders a latest-task entry as labels built from the entry's text elements, one label per
 * element, and forwards taps on the cell to the entry's Clicked action.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public partial class LatestTaskCell : Xamarin.Forms.ViewCell
    {
        private LatestTaskFormEntry Entry;

        public LatestTaskCell(LatestTaskFormEntry entry)
        {
            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;

            InitializeComponent();

            // Subscribed after InitializeComponent, so taps are handled only once the cell's
            // content exists.
            Tapped += LatestTaskCell_Tapped;

            UpdateValue();
        }

        private void Entry_ValueChanged(object sender, string e)
        {
            UpdateValue();
        }

        private void LatestTaskCell_Tapped(object sender, EventArgs e)
        {
            // A missing entry or missing Clicked action makes a tap do nothing.
            Entry?.Clicked?.Invoke();
        }

        private void UpdateValue()
        {
            // A null entry or a null element list yields no labels rather than an exception.
            var labels = Entry?.GetLatestTaskElements() ?? new List<LatestTaskFormEntry.TextLabel>();

            foreach (var label in labels)
            {
                MainContent.Children.Add(GetLabel(label.Text, label.FontSize, label.TextColor));
            }
        }

        private Label GetLabel(string s, NamedSize size, Color textColor)
        {
            // Each element keeps its own size and color; text too long for the row is cut off at
            // its end instead of wrapping.
            var textLabel = new Label { Text = s, TextColor = textColor, FontSize = Device.GetNamedSize(size, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
            return textLabel;
        }
    }
}
