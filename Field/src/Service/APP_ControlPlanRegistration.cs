/*
 * A registration against a control plan: the posted data in PostData, the control plan ID, group
 * and type names, photos, a ViewLocation and a Modified time.
 */
using System;
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanRegistration
    {
        public APP_PostControlPlanRegistration PostData { get; set; }
        public int ControlPlanID { get; set; }

        public string GroupName { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// Photos is null on a new instance, and Modified is DateTime.MinValue until it is set.
        /// </summary>
        public List<APP_ControlPlanRegistrationPhoto> Photos { get; set; }
        public ViewLocation Location { get; set; }
        public DateTime Modified { get; set; }
        public APP_ControlPlanRegistration()
        {

        }
    }
}
