using System;
using Common.Extensions;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// Pieces shared by the cells of the built-in form entries.
    /// </summary>
    public static class FormCells
    {
        public static readonly Thickness RowPadding = new Thickness(15, 10, 15, 10);

        /// <summary>
        /// The label of a row, with a star when the entry is required.
        /// </summary>
        public static Label CreateTitleLabel(FormEntry entry)
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            void update() => label.Text = entry.IsRequired && !string.IsNullOrEmpty(entry.Label) ? entry.Label + " *" : entry.Label;
            update();
            entry.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(FormEntry.Label) || e.PropertyName == nameof(FormEntry.IsRequired))
                    update();
            };
            return label;
        }

        /// <summary>
        /// The text shown for an accessory: a check, a plus, a chevron, or nothing.
        /// </summary>
        public static string AccessoryText(AccessoryType accessory)
        {
            switch (accessory)
            {
                case AccessoryType.Checkmark:
                    return "\u2713";
                case AccessoryType.Add:
                    return "+";
                case AccessoryType.Disclosure:
                case AccessoryType.DetailDisclosure:
                    return "\u203A";
                default:
                    return "";
            }
        }

        /// <summary>
        /// A tap on the row view runs the command, like a tap on the cell does.
        /// </summary>
        public static void AddTap(View view, Action action)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(action) });
        }
    }
}
