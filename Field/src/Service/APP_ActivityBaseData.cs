/*
 * Holds the base data of one activity: its project, its zone given both as ZoneName and as ZoneID,
 * floor, condition, work package, workflow and stage index, all as plain settable properties.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityBaseData
    {
        public int ProjectID { get; set; }
        public string ActivityType { get; set; }
        public string ZoneName { get; set; }
        public int ZoneID { get; set; }
        public string Floor { get; set; }
        public ActivityConditionEnum Condition { get; set; }
        public string WorkPackage { get; set; }
        public string Workflow { get; set; }
        public int StageIndex { get; set; }

        public APP_ActivityBaseData()
        {
        }
    }
}
