/*
 * Wraps a list of APP_ControlPlanItemExtent entries, which is null until assigned.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanItemsExtents
    {
        public List<APP_ControlPlanItemExtent> ItemExtents { get; set; }
        public APP_ControlPlanItemsExtents()
        {
        }
    }
}
