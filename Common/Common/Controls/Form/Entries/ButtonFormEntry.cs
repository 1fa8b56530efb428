/*
 * Builds a list cell holding one transparent button whose text is the entry's Value. A button
 * press and a tap on the cell both call OnClicked, which runs Clicked unless the entry is
 * read-only.
 */
using System;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    /// <summary>
    /// A row that is one button; its value is the button text.
    /// </summary>
    public class ButtonFormEntry : FormEntry<string>
    {
        public Action Clicked;

        public Color TextColor { get; set; } = Color.Default;

        public TextAlignment HorizontalTextAlignment { get; set; } = TextAlignment.Center;

        public ButtonFormEntry()
        {
        }

        public ButtonFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
        }

        void OnClicked()
        {
            if (!IsReadOnly)
                Clicked?.Invoke();
        }

        public override Cell GetCell()
        {
            var button = new Button
            {
                Text = Value,
                TextColor = TextColor,
                BackgroundColor = Color.Transparent,
                Command = new Command(OnClicked)
            };
            // Start and End pin the button to that side; Center, the default, and any other value
            // make it fill the row.
            switch (HorizontalTextAlignment)
            {
                case TextAlignment.Start:
                    button.HorizontalOptions = LayoutOptions.Start;
                    break;
                case TextAlignment.End:
                    button.HorizontalOptions = LayoutOptions.End;
                    break;
                default:
                    button.HorizontalOptions = LayoutOptions.FillAndExpand;
                    break;
            }
            // Later Value changes update the button text.
            ValueChanged += (s, v) => button.Text = v;

            var cell = new ExtendedViewCell { View = new ContentView { Padding = new Thickness(15, 4), Content = button } };
            // Tapping the cell outside the button, such as on its padding, also runs the click.
            cell.Tapped += (s, e) => OnClicked();
            return cell;
        }
    }
}
