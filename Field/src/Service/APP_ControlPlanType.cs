/*
 * A named type level in a control plan, holding groups of items; APP_ControlPlan.Types lists
 * these.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanType
    {
        public string Name { get; set; }

        public List<APP_ControlPlanGroup> Groups { get; set; }
        public APP_ControlPlanType()
        {
        }
    }
}
