/*
 * Builds a list cell with a one-line Entry bound two ways to Value, either alone as a large title
 * input or beside a title label in a 1:2 grid. An update function pushes Value, the placeholder,
 * the enabled state and the required-field colour on every property change. Typed text flows back
 * into Value unless the entry is read-only.
 */
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// A one-line text input row. The input's placeholder is the entry's label.
    /// </summary>
    public class TextFormEntry : FormEntry<string>
    {
        /// <summary>
        /// Shows only the input, in a larger font, with the label as its placeholder.
        /// </summary>
        public bool IsTitle { get; set; }

        public Keyboard Keyboard { get; set; } = Keyboard.Default;

        public bool AutoCorrect { get; set; } = true;

        /// <summary>
        /// Marks a required, empty row in red.
        /// </summary>
        public bool ShowError { get; set; } = true;

        public TextFormEntry()
        {
        }

        public TextFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
        }

        public override Cell GetCell()
        {
            // With AutoCorrect off and the default keyboard, a keyboard created with no flags
            // replaces it; any other Keyboard is used as set, whatever AutoCorrect says.
            var keyboard = AutoCorrect || Keyboard != Keyboard.Default ? Keyboard : Keyboard.Create(KeyboardFlags.None);
            var input = new Entry { Text = Value, Placeholder = Label, Keyboard = keyboard, HorizontalOptions = LayoutOptions.FillAndExpand };
            View view;
            Label title = null;
            if (IsTitle)
            {
                input.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry));
                view = new ContentView { Padding = FormCells.RowPadding, Content = input };
            }
            else
            {
                title = FormCells.CreateTitleLabel(this);
                var grid = new Grid { Padding = FormCells.RowPadding, ColumnSpacing = 8 };
                // The title takes one third of the width and the input two thirds.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.Children.Add(title, 0, 0);
                grid.Children.Add(input, 1, 0);
                view = grid;
            }

            void update()
            {
                // Comparing first keeps typed text from being written back into the input it came
                // from.
                if (input.Text != Value)
                    input.Text = Value;
                input.Placeholder = Label;
                input.IsEnabled = !IsReadOnly;
                if (title != null)
                    title.TextColor = ShowError && IsRequired && string.IsNullOrWhiteSpace(Value) ? Color.Red : Color.Default;
            }
            update();
            PropertyChanged += (s, e) => update();

            input.TextChanged += (s, e) =>
            {
                if (!IsReadOnly && e.NewTextValue != Value)
                    Value = e.NewTextValue;
            };

            var cell = new ExtendedViewCell { View = view };
            // Tapping the cell focuses the input.
            cell.Tapped += (s, e) => input.Focus();
            return cell;
        }
    }
}
