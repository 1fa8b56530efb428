/*
 * A button form entry tagged with the key of a dynamic template item.
 */
using Common.Controls.Form.Entries;
using Field.Service;

namespace Field.Controls.Form
{
    public class DynamicAddButtonEntry : ButtonFormEntry
    {
        public string DynamicTemplateItemKey;
    }
}
