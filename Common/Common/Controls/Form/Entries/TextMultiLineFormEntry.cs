/*
 * Builds a list cell with a small gray title above a growing Editor bound two ways to Value. An
 * update function pushes the entry's state into the editor on every property change. Editor text
 * flows back into Value unless the entry is read-only.
 */
using System;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    /// <summary>
    /// A multi-line text input row, with the label above the editor.
    /// </summary>
    public class TextMultiLineFormEntry : FormEntry<string>
    {
        /// <summary>
        /// Lines the editor shows at least.
        /// </summary>
        public int MinimumLines { get; set; } = 1;

        /// <summary>
        /// Longest text accepted; 0 or less means no limit.
        /// </summary>
        public int MaximumLength { get; set; }

        /// <summary>
        /// Runs when editing ends (the editor completes or loses focus).
        /// </summary>
        public Action<TextMultiLineFormEntry> TextCompleted;

        public TextMultiLineFormEntry()
        {
        }

        public TextMultiLineFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
        }

        public override Cell GetCell()
        {
            var title = FormCells.CreateTitleLabel(this);
            title.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            title.TextColor = Color.Gray;

            // Height starts at 22 units per minimum line, with at least one line; MinimumLines 3
            // gives 66, and AutoSize lets the editor grow as text is typed.
            var editor = new Editor
            {
                Text = Value,
                Placeholder = Label,
                AutoSize = EditorAutoSizeOption.TextChanges,
                HeightRequest = Math.Max(1, MinimumLines) * 22
            };
            if (MaximumLength > 0)
                editor.MaxLength = MaximumLength;

            void update()
            {
                // Comparing first keeps a change that came from the editor from being written back
                // into it.
                if (editor.Text != Value)
                    editor.Text = Value;
                editor.Placeholder = Label;
                editor.IsEnabled = !IsReadOnly;
                // The title is hidden when the label is null or empty.
                title.IsVisible = !string.IsNullOrEmpty(Label);
            }
            update();
            PropertyChanged += (s, e) => update();

            editor.TextChanged += (s, e) =>
            {
                if (!IsReadOnly && e.NewTextValue != Value)
                    Value = e.NewTextValue;
            };
            // Completed and Unfocused both invoke TextCompleted, so one edit can call it twice.
            editor.Completed += (s, e) => TextCompleted?.Invoke(this);
            editor.Unfocused += (s, e) => TextCompleted?.Invoke(this);

            var cell = new ExtendedViewCell
            {
                View = new StackLayout { Padding = FormCells.RowPadding, Spacing = 4, Children = { title, editor } }
            };
            // Tapping anywhere on the cell focuses the editor.
            cell.Tapped += (s, e) => editor.Focus();
            return cell;
        }
    }
}
