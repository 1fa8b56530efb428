/*
 * Treats a template as linked only when it is non-null and its location link type is Room or
 * ZoneLayer.
 */
using Field.Service;

namespace Field.Utilities
{
    public static class TemplateExtensions
    {
        public static bool IsLinked(this APP_ChecklistTemplate template)
        {
            if (template == null)
            {
                return false;
            }
            return template.LocationLinkType == LocationLinkTypeEnum.Room || template.LocationLinkType == LocationLinkTypeEnum.ZoneLayer;
        }
    }
}
