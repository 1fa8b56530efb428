/*
 * Builds a heading row from a Form.HeadingEntry. The constructor styles the row from the entry's
 * flags (padding, background, icons, font size and color), then shows the entry's Value through
 * UpdateLabel. Later ValueChanged events re-run UpdateLabel, and a tap is passed to the entry's
 * ButtonClick only while the heading icon is visible.
 */
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
    /// <summary>
    /// Cell displaying a static, non selectable, heading
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadingCell : ViewCell
    {
        public HeadingCell(Form.HeadingEntry headingEntry)
        {
            // Required
            InitializeComponent();

            // The dynamic instance header check runs first, so an entry that is also a sub-heading
            // gets 20 top padding, not 5.
            int grdPadTop = 25;
            if (headingEntry.IsDynamicInstanceHeader)
            {
                grdPadTop = 20;
            }
            else if (headingEntry.IsSubHeading || headingEntry.IsHoldPointReturnDescription)
            {
                grdPadTop = 5;
            }

            MainGrid.Padding = new Thickness(12, grdPadTop, 16, 7.5);
            MainGrid.BackgroundColor = headingEntry.IsHoldPointReturnDescription ?
                CalbedexUtil.WarningColor :
                DependencyService.Get<IFieldUtils>().TableViewBackgroundColor;

            StatusIcon.Source = headingEntry.StatusIcon;
            StatusIcon.IsVisible = headingEntry.HasStatusIcon;
            // The tint is set only for a specific color; Color.Default keeps the icon's own
            // colors.
            if (headingEntry.StatusIconTintColor != Color.Default)
            {
                StatusIcon.SetTintColor(headingEntry.StatusIconTintColor);
            }

            // Only main headings use small caps; sub-headings and hold point return descriptions
            // also get the Small font below.
            HeadingLabel.IsSmallCapsiOS = !headingEntry.IsSubHeading && !headingEntry.IsHoldPointReturnDescription;
            HeadingIcon.IsVisible = headingEntry.IsInfoButtonVisible;
            HeadingIcon.Source = headingEntry.IsDynamicInstanceHeader ?
                "Trash.png" :
                "Info.png";
            HeadingIcon.SetTintColor(Color.DimGray);
            HeadingLabel.FontSize = Device.GetNamedSize(
                headingEntry.IsSubHeading || headingEntry.IsHoldPointReturnDescription ? NamedSize.Small : NamedSize.Medium,
                typeof(Label));

            if (headingEntry.IsSubHeading)
            {
                HeadingLabel.TextColor = Color.Gray;
            }
            UpdateLabel(headingEntry);

            // The icon is visible only when IsInfoButtonVisible is set, so taps on other headings
            // do nothing.
            Tapped += (sender, args) =>
            {
                if (HeadingIcon.IsVisible)
                {
                    headingEntry.ButtonClick();
                }
            };
            headingEntry.ValueChanged += HeadingEntry_ValueChanged;
        }

        #region Event Handlers

        private void HeadingEntry_ValueChanged(object sender, string e)
        {
            UpdateLabel(sender as Form.HeadingEntry);
        }
        #endregion Event Handlers

        #region Private Methods
        private void UpdateLabel(Form.HeadingEntry headingEntry)
        {
            HeadingLabel.Text = headingEntry.Value;
            // A null, empty or whitespace value hides the label instead of leaving a blank line.
            HeadingLabel.IsVisible = !string.IsNullOrWhiteSpace(HeadingLabel.Text);
        }
        #endregion Private Methods
    }
}
