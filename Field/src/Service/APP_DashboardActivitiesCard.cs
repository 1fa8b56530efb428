/*
 * Dashboard card listing activities with a BadgeCount; the count is a separate int and is not
 * derived from Activities here.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DashboardActivitiesCard
    {
        public List<APP_ActivityItem> Activities { get; set; }
        public int BadgeCount { get; set; }
        public APP_DashboardActivitiesCard()
        {

        }
    }
}
