/*
 * Counts for one control plan item, planned, closed and open, as separate ints; nothing here makes
 * OpenCount and ClosedCount add up to PlannedCount.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanItemExtent
    {
        public int ControlPlanItemID { get; set; }
        public int PlannedCount { get; set; }
        public int ClosedCount { get; set; }
        public int OpenCount { get; set; }
        public APP_ControlPlanItemExtent()
        {
        }
    }
}
