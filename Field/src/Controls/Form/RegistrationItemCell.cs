/*
 * A view cell for a registration item entry with no content of its own: it relays taps to the
 * entry's OnClicked and reports value changes through RegistrationItemEntryValueChanged, passing
 * itself so the owner can rebuild or refresh it.
 */
using Common.Utilities;
using System;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public class RegistrationItemCell : Xamarin.Forms.ViewCell
    {
        public RegistrationItemFormEntry Entry;

        public Action<RegistrationItemCell> RegistrationItemEntryValueChanged;

        public RegistrationItemCell(RegistrationItemFormEntry entry)
        {
            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;
            Tapped += ChecklistItemCell_Tapped;
        }

        void Entry_ValueChanged(object sender, RegistrationItemData e)
        {
            // The entry that raised the change becomes the cell's current Entry before the owner
            // is notified.
            Entry = (RegistrationItemFormEntry)sender;
            RegistrationItemEntryValueChanged?.Invoke(this);
        }

        void ChecklistItemCell_Tapped(object sender, EventArgs e)
        {
            Entry.OnClicked();
        }
    }
}
