/*
 * A zone linked to a control plan item, known only by its Name.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanItemZone
    {
        public string Name { get; set; }
        public APP_ControlPlanItemZone()
        {
        }
    }
}
