/*
 * Shows a help text entry's string, with URLs parsed into the label by ChecklistUtilities, and
 * renders it again each time the entry's value changes.
 */
using Common.Controls;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public partial class HelpTextViewCell : ExtendedViewCell
    {
        private readonly HelpTextViewEntry Entry;

        public HelpTextViewCell(HelpTextViewEntry entry)
        {
            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;

            // UpdateValue writes ViewHelp.Content, so the XAML components must be initialized
            // before the first render.
            InitializeComponent();
            UpdateValue(Entry.Value);
        }

        private void Entry_ValueChanged(object sender, string e)
        {
            UpdateValue(e);
        }

        private void UpdateValue(string newValue)
        {
            ViewHelp.Content = ChecklistUtilities.GetLabelParsedForUrls(newValue);
        }
    }
}
