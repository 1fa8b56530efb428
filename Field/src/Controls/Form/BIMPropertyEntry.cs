/*
 * A navigable form entry type that adds no members of its own.
 */
using Common.Controls.Form;

namespace Field.Controls.Form
{
    public class BIMPropertyEntry : NavigateFormEntry
    {
        public BIMPropertyEntry()
        {

        }
    }
}
