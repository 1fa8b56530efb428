/*
 * Bundles checklist setup in three lists: templates, work descriptions and hold point roles; each
 * list is null on a new instance.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistConfiguration
    {
        public List<APP_ChecklistTemplate> Templates { get; set; }

        public List<ViewWorkDescription> WorkDescriptions { get; set; }
        public List<APP_ChecklistHoldPointRole> HoldPointRoles { get; set; }
        public APP_ChecklistConfiguration()
        {
        }
    }
}
