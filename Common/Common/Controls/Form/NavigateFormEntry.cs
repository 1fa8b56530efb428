/*
 * Builds a list cell that shows a label and a non-editable value, with an optional icon, an
 * accessory text and an info button, and runs Clicked when tapped. GetCell lays out the title and
 * value according to Orientation. An update function then refreshes text, colours, accessory and
 * opacity on every property change of the entry. Read-only entries ignore taps.
 */
using System;
using System.IO;
using Common.Extensions;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// A row showing a label and a text value; tapping it runs Clicked.
    /// </summary>
    public class NavigateFormEntry : FormEntry<string>
    {
        /// <summary>
        /// How label and value are placed in the row.
        /// </summary>
        public enum CellOrientation
        {
            /// <summary>Label on the left, value on the right.</summary>
            Horizontal,
            /// <summary>Label on the left, value filling the rest of the row.</summary>
            HorizontalFill,
            /// <summary>Label above the value.</summary>
            Vertical,
            /// <summary>Label above the value, laid out like an input row.</summary>
            FormEntry
        }

        public Action Clicked;

        /// <summary>
        /// Runs when the info button of a DisclosureButton accessory is tapped.
        /// </summary>
        public Action DetailClicked;

        public string Image { get; set; }
        public byte[] ImageBytes { get; set; }
        public Color ImageTintColor { get; set; } = Color.Default;
        public CellOrientation Orientation { get; set; } = CellOrientation.Horizontal;

        Color textColor = Color.Default;
        public Color TextColor
        {
            get => textColor;
            set => SetField(ref textColor, value);
        }

        public NavigateFormEntry()
        {
        }

        /// <summary>
        /// Sets label and value directly, for rows not bound to a view model.
        /// </summary>
        public NavigateFormEntry(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public NavigateFormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
        }

        /// <summary>
        /// Read-only rows do nothing on tap.
        /// </summary>
        public void OnClicked()
        {
            if (!IsReadOnly)
                Clicked?.Invoke();
        }

        public override Cell GetCell()
        {
            var title = FormCells.CreateTitleLabel(this);
            var value = new Label { Text = Value, LineBreakMode = LineBreakMode.WordWrap, VerticalTextAlignment = TextAlignment.Center };
            var accessory = new Label { TextColor = Color.Gray, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
            // Shown only for some accessory types; see the visibility rule in update.
            var detailButton = new Button { Text = "i", WidthRequest = 40, HorizontalOptions = LayoutOptions.End, Command = new Command(() => DetailClicked?.Invoke()) };

            var grid = new Grid { Padding = FormCells.RowPadding, ColumnSpacing = 8, RowSpacing = 2 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // ImageBytes takes precedence over the Image file name; with neither set, no icon is
            // added.
            var image = GetImageSource();
            if (image != null)
                grid.Children.Add(new Image { Source = image, WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center }, 0, 0);

            // Vertical and FormEntry stack a small gray title above the value in the middle
            // column.
            if (Orientation == CellOrientation.Vertical || Orientation == CellOrientation.FormEntry)
            {
                title.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                title.TextColor = Color.Gray;
                var stack = new StackLayout { Spacing = 2, Children = { title, value } };
                grid.Children.Add(stack, 1, 0);
            }
            else
            {
                // Horizontal splits the row into two equal star columns and right-aligns the
                // value; HorizontalFill gives the title only the width it needs and left-aligns
                // the value in the rest.
                value.HorizontalTextAlignment = Orientation == CellOrientation.Horizontal ? TextAlignment.End : TextAlignment.Start;
                var row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = Orientation == CellOrientation.Horizontal ? GridLength.Star : GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.Children.Add(title, 0, 0);
                row.Children.Add(value, 1, 0);
                grid.Children.Add(row, 1, 0);
            }
            // The last column holds the info button and the accessory text, to the right of the
            // value.
            grid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { detailButton, accessory } }, 2, 0);

            void update()
            {
                value.Text = Value;
                // A null or empty value hides its label.
                value.IsVisible = !string.IsNullOrEmpty(Value);
                value.TextColor = TextColor;
                // Stacked layouts keep the title gray; side-by-side layouts colour it with
                // TextColor, like the value.
                title.TextColor = Orientation == CellOrientation.Vertical || Orientation == CellOrientation.FormEntry ? Color.Gray : TextColor;
                accessory.Text = FormCells.AccessoryText(CellAccessory);
                accessory.IsVisible = !string.IsNullOrEmpty(accessory.Text);
                // && binds tighter than ||, so DisclosureButton always shows the info button, and
                // DetailDisclosure shows it only when DetailClicked is set.
                detailButton.IsVisible = CellAccessory == AccessoryType.DisclosureButton || CellAccessory == AccessoryType.DetailDisclosure && DetailClicked != null;
                // Dimming applies only to read-only rows that have a Clicked action.
                grid.Opacity = IsReadOnly && Clicked != null ? 0.6 : 1;
            }
            update();
            PropertyChanged += (s, e) => update();

            FormCells.AddTap(grid, OnClicked);
            var cell = new ExtendedViewCell { View = grid };
            // The grid tap and the cell tap both go through OnClicked, so read-only rows do
            // nothing either way.
            cell.Tapped += (s, e) => OnClicked();
            return cell;
        }

        ImageSource GetImageSource()
        {
            if (ImageBytes != null)
            {
                // The array is captured in a local, and the factory opens a new MemoryStream over
                // it on each load; assigning ImageBytes later does not change this source.
                var bytes = ImageBytes;
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            return string.IsNullOrWhiteSpace(Image) ? null : ImageSource.FromFile(Image);
        }
    }
}
