/*
 * Carries the selection criteria for a forms query: ID and name lists to include or exclude, a
 * location link type and a set of boolean switches. The class only holds this data and applies
 * none of the criteria itself, so how the lists and flags combine is decided wherever an instance
 * is read.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class Forms {
        /// <summary>
        /// Every list here starts null rather than empty, so a reader must check for null before
        /// iterating and decide whether null and empty mean the same thing.
        /// </summary>
        public List<int> ChecklistIDs { get; set; }
        public List<int> ExcludedChecklistIDs { get; set; }
        public List<int> ChecklistTypeIDs { get; set; }
        public List<int> WorkPackageIDs { get; set; }
        public List<int> WorkflowIDs { get; set; }
        public List<int> PlanIDs { get; set; }
        public List<int> PlanItemIDs { get; set; }
        public List<int> ZoneLayerIDs { get; set; }
        public List<int> BuildingBaseIDs { get; set; }
        public List<string> RoomExternalIDs { get; set; }
        public List<string> DrawingExternalIDs { get; set; }
        public List<string> LevelExternalIDs { get; set; }
        /// <summary>
        /// This is nullable, so an unset link type stays distinct from a link type of zero.
        /// </summary>
        public int? LocationLinkType { get; set; }
        public List<string> ZoneNames { get; set; }
        public List<string> ExcludedZoneNames { get; set; }
        public List<string> RoomNames { get; set; }
        /// <summary>
        /// This is held as a string, although the other IDs in this class are integers.
        /// </summary>
        public string PlannedChecklistID { get; set; }
        /// <summary>
        /// This is non-nullable, so it reads zero when it is never set.
        /// </summary>
        public int AttachedOrReflectedChecklistPlanType { get; set; }



        /// <summary>
        /// Each boolean below defaults to false, so an unset switch looks the same as one that is
        /// explicitly off.
        /// </summary>
        public bool ShowExtendedColumns { get; set; }

        public bool IsFromSupervision { get; set; }

        public bool GetPlannedChecklists { get; set; }

        public bool GetOnlyPlannedChecklists { get; set; }

        public bool GetOnlyUnresolvedPlannedChecklists { get; set; }

        public bool GetOnlyReflectedRegistrations { get; set; }

        public bool GetOnlyChecklistRegistrations { get; set; }

        public bool GetOnlyAttachedAndChecklistRegistrations { get; set; }

        public bool GetOnlyAttachedAndReflectedRegistrations { get; set; }

        public bool FilterNonPlannedChecklistsAway { get; set; }

        public bool IncludeFromPlannedColumn { get; set; }







    }






}
