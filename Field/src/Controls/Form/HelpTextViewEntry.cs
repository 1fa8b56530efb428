/*
 * A string form entry whose value is shown as help text in a HelpTextViewCell; it is either bound
 * to a view model property or built from a fixed string.
 */
using Common.Controls.Form;
using Common.ViewModels;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public class HelpTextViewEntry : FormEntry<string>
    {
        public HelpTextViewEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "") : base(bindingContext, propertyName, visiblePropertyName)
        {
        }

        /// <summary>
        /// Fixed-text form with no binding; the string is stored directly as the value.
        /// </summary>
        public HelpTextViewEntry(string value)
        {
            Value = value;
        }

        public override Cell GetCell()
        {
            var cell = new HelpTextViewCell(this);
            SetAccessoryType(cell);
            return cell;
        }
    }
}
