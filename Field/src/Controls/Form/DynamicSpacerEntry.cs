/*
 * A heading entry, drawn by the inherited heading cell, tagged with a dynamic template item key.
 */
namespace Field.Controls.Form
{
    public class DynamicSpacerEntry : HeadingEntry
    {
        public string DynamicTemplateItemKey;
    }
}
