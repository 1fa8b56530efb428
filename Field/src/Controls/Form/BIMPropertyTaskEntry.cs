/*
 * A navigable form entry that carries a view property definition in a public field set by its
 * creator.
 */
using Common.Controls.Form;
using Field.Service;

namespace Field.Controls.Form
{
    public class BIMPropertyTaskEntry : NavigateFormEntry
    {
        public ViewPropertyDefinition PropertyDefinition;

        public BIMPropertyTaskEntry() : base()
        {

        }
    }
}
