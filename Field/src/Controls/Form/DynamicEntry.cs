/*
 * A navigable form entry tagged with the key of a dynamic template item.
 */
using Common.Controls.Form;
using Common.Models;

namespace Field.Controls.Form
{
    public class DynamicEntry : NavigateFormEntry
    {
        public string DynamicTemplateItemKey;
    }
}
