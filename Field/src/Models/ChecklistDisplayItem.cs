/*
 * Pairs a checklist template item with its posted answer, and adds an instance name for display.
 */
namespace Field.Models
{
    using Field.Service;

    public class ChecklistDisplayItem
    {
        public APP_ChecklistTemplateItem TemplateItem;
        public PostChecklistItem ChecklistItem;
        /// <summary>
        /// Not set by the constructor. It stays null until a caller assigns it.
        /// </summary>
        public string DynamicInstanceName;

        public ChecklistDisplayItem(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
        {
            TemplateItem = templateItem;
            ChecklistItem = checklistItem;
        }
    }
}
