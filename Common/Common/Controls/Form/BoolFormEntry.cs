/*
 * Builds the list cell for a boolean form entry: an optional 24-unit icon, the title and a switch
 * in a three-column grid. The switch and Value stay in sync both ways, and taps on the row flip
 * Value unless the entry is read-only.
 */
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// A row with a label and a switch; tapping the row also flips the switch.
    /// </summary>
    public class BoolFormEntry : FormEntry<bool>
    {
        public string Image { get; set; }
        public Color ImageTintColor { get; set; } = Color.Default;

        public BoolFormEntry()
        {
        }

        public BoolFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
        }

        public override Cell GetCell()
        {
            var title = FormCells.CreateTitleLabel(this);
            var toggle = new Switch { IsToggled = Value, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };

            var grid = new Grid { Padding = FormCells.RowPadding, ColumnSpacing = 8 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // With no image the Auto icon column holds nothing and collapses to zero width.
            if (!string.IsNullOrWhiteSpace(Image))
                grid.Children.Add(new Image { Source = Image, WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center }, 0, 0);
            grid.Children.Add(title, 1, 0);
            grid.Children.Add(toggle, 2, 0);

            // Skipping equal values stops the loop when ValueChanged sets IsToggled; in read-only
            // mode the switch is pushed back to Value, undoing the user's flip.
            toggle.Toggled += (s, e) =>
            {
                if (e.Value == Value)
                    return;
                if (IsReadOnly)
                    toggle.IsToggled = Value;
                else
                    Value = e.Value;
            };
            ValueChanged += (s, v) => toggle.IsToggled = v;

            // The switch is disabled while read-only and follows later IsReadOnly changes.
            void updateEnabled() => toggle.IsEnabled = !IsReadOnly;
            updateEnabled();
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IsReadOnly))
                    updateEnabled();
            };

            // The grid tap and the cell tap both call this, so tapping anywhere on the row toggles
            // Value.
            void flip()
            {
                if (!IsReadOnly)
                    Value = !Value;
            }
            FormCells.AddTap(grid, flip);
            var cell = new ExtendedViewCell { View = grid };
            cell.Tapped += (s, e) => flip();
            return cell;
        }
    }
}
