/*
 * Full view of one activity: identity, place, title, status and description, plus lists of road
 * block items, selected control items and files, and a nested APP_ActivityBaseData.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityOverview
    {
        public int ID { get; set; }
        public int ProjectID { get; set; }
        public string ZoneName { get; set; }
        public string Floor { get; set; }
        public string Title { get; set; }

        public ActivityStatusEnum Status { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// All three lists and BaseData are null until they are assigned; the empty constructor
        /// creates none of them.
        /// </summary>
        public List<APP_ActivityRoadBlockItem> RoadBlockItems { get; set; }

        public List<APP_ActivityControlPlanItem> SelectedControlItemCounts { get; set; }

        public List<APP_ActivityFile> Files { get; set; }

        public APP_ActivityBaseData BaseData { get; set; }
        public APP_ActivityOverview()
        {
        }
    }
}
