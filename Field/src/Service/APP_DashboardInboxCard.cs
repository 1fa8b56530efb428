/*
 * Dashboard inbox card holding TaskCompactItem tasks and a BadgeCount that is set apart from the
 * list.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DashboardInboxCard
    {
        public List<TaskCompactItem> Tasks { get; set; }

        public int BadgeCount { get; set; }

        public APP_DashboardInboxCard()
        {

        }
    }
}
