/*
 * A named group of control plan items; groups sit under an APP_ControlPlanType in its Groups list.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanGroup
    {
        public string Name { get; set; }
        public List<APP_ControlPlanItem> Items { get; set; }
        public APP_ControlPlanGroup()
        {
        }
    }
}
