/*
 * One road block item on an activity, with its ID, a ProjectLevelID and a free-text Comment.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityRoadBlockItem
    {
        public int ID { get; set; }
        public int ProjectLevelID { get; set; }
        public string Comment { get; set; }
        public APP_ActivityRoadBlockItem()
        {
        }
    }
}
