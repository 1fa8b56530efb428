/*
 * Pairs a control plan item, given by ControlPlanItemID and Name, with an optional Fraction;
 * Fraction is double? and stays null unless it is set.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityControlPlanItem
    {
        public int ControlPlanItemID { get; set; }
        public string Name { get; set; }

        public double? Fraction { get; set; }
        public APP_ActivityControlPlanItem()
        {
        }
    }
}
