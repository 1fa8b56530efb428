/*
 * One activity as a list row: ID, Title, status held both as the ActivityStatusEnum Status and as
 * a uint StatusColor, plus condition, zone name and stage index.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityItem
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public uint StatusColor { get; set; }
        public ActivityStatusEnum Status { get; set; }
        public ActivityConditionEnum Condition { get; set; }
        public string ZoneName { get; set; }

        public int StageIndex { get; set; }

        public APP_ActivityItem()
        {
        }
    }
}
