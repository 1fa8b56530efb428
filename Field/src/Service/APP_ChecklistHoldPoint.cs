/*
 * A hold point on a checklist template, with an ID, a Name and two flags, IsApproval and
 * IsDefault, both false on a new instance.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistHoldPoint
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool IsApproval { get; set; }
        public bool IsDefault { get; set; }
        public APP_ChecklistHoldPoint()
        {
        }
    }
}
