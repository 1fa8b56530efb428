/*
 * A control plan with its name, ID, plan type, optional reflected checklist type, template and
 * prefix, work package, discipline and flags; Types holds its APP_ControlPlanType levels, and each
 * level holds groups of items.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlan
    {
        public string Name { get; set; }

        public int ID { get; set; }

        public ControlPlanTypeEnum PlanType { get; set; }

        public int? ReflectedChecklistTypeID { get; set; }
        public int? ReflectedChecklistTemplateID { get; set; }
        public string ReflectedChecklistPrefix { get; set; }

        public List<APP_ControlPlanType> Types { get; set; }

        /// <summary>
        /// WorkPackageID and DisciplineID are null when unset; WorkPackageName is a separate string
        /// that is not checked against the ID.
        /// </summary>
        public int? WorkPackageID { get; set; }
        public string WorkPackageName { get; set; }

        public int? DisciplineID { get; set; }

        public bool CanCreateRegistrations { get; set; }

        public bool IsActive { get; set; }
        public APP_ControlPlan()
        {
        }
    }
}
