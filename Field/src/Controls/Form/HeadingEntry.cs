/*
 * Describes a heading row in a form and builds a HeadingCell, passing itself so the cell can read
 * the flags and icon settings below.
 */
using Common.Controls.Form;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public class HeadingEntry : FormEntry<string>
    {
        public bool ShowInfoButton;
        public System.Action ButtonClick;

        public bool IsDynamicInstanceHeader = false;
        public bool IsSubHeading = false;

        public bool IsHoldPointReturnDescription = false;

        public string StatusIcon = null;
        public bool HasStatusIcon
        {
            get
            {
                // Null, empty or whitespace-only StatusIcon all count as no icon.
                return !string.IsNullOrWhiteSpace(StatusIcon);
            }
        }
        public Xamarin.Forms.Color StatusIconTintColor = Xamarin.Forms.Color.Default;

        public bool IsInfoButtonVisible
        {
            get
            {
                // Shown when explicitly requested, or for an editable dynamic instance header; for
                // example, ShowInfoButton false, IsDynamicInstanceHeader true and IsReadOnly false
                // gives true.
                return ShowInfoButton || (IsDynamicInstanceHeader && !IsReadOnly);
            }
        }

        public override Cell GetCell()
        {
            var cell = new Field.Controls.Cells.HeadingCell(this);
            SetAccessoryType(cell);
            return cell;
        }
    }
}
