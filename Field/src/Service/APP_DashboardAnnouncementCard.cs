/*
 * Dashboard card of announcements with a BadgeCount, which is set on its own and not computed from
 * the list.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DashboardAnnouncementCard
    {
        public List<APP_Announcement> Announcements { get; set; }

        public int BadgeCount { get; set; }

        public APP_DashboardAnnouncementCard()
        {

        }
    }
}
