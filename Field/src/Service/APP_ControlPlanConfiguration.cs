/*
 * Top of the control plan tree: a list of APP_ControlPlan that stays null until assigned, since
 * the empty constructor creates nothing.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanConfiguration
    {
        public List<APP_ControlPlan> ControlPlans { get; set; }
        public APP_ControlPlanConfiguration()
        {

        }
    }
}
