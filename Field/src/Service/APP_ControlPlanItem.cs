/*
 * One control plan item: number, subject, method, extent, time, acceptance criterion and
 * documentation, all as strings, plus an optional attached checklist type and template and the
 * zones it covers.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanItem
    {
        public int ID { get; set; }

        public string ItemNumber { get; set; }

        public string Subject { get; set; }

        public string Method { get; set; }

        public string Extent { get; set; }

        public string Time { get; set; }

        public string AcceptCriterion { get; set; }

        public string Documentation { get; set; }

        /// <summary>
        /// Both IDs are null when unset.
        /// </summary>
        public int? AttachedChecklistTypeID { get; set; }
        public int? AttachedChecklistTemplateID { get; set; }

        public List<APP_ControlPlanItemZone> Zones { get; set; }
        public APP_ControlPlanItem()
        {
        }
    }
}
