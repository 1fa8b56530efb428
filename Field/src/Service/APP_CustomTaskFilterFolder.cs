/*
 * A named folder of custom task filters; Filters stays null until a list is assigned.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_CustomTaskFilterFolder
    {
        public string Name { get; set; }

        public List<APP_CustomTaskFilter> Filters { get; set; }
        public APP_CustomTaskFilterFolder()
        {
        }
    }
}
