/*
 * Keeps the time the announcement page was last opened in the project cache settings, saved as
 * UTC, and lets list items show read or unread state through their font weight.
 */
using System;
using Common.Caching;
using Common.Controls;
using Field.Caching;
using Xamarin.Forms;

namespace Field.Utilities
{
    public static class AnnouncementUtilities
    {
        public static DateTime AnnouncementBadgeLastUpdated { get; set; }

        public static DateTime LastTimeAnnouncementPageOpen
        {
            // Returns the stored time when one exists. Otherwise it stores and saves the current
            // UTC time as a first baseline and returns now. If reading or saving throws, the
            // setter tries the store again and the getter still returns now.
            get
            {
                try
                {
                    if (ProjectCache.Instance.Settings.LastTimeAnnouncementPageOpened != null)
                    {
                        return ProjectCache.Instance.Settings.LastTimeAnnouncementPageOpened.Value;
                    }
                    else
                    {
                        ProjectCache.Instance.Settings.LastTimeAnnouncementPageOpened = DateTime.UtcNow;
                        ProjectCache.Instance.Settings.Save();
                    }
                }
                catch (Exception)
                {
                    LastTimeAnnouncementPageOpen = DateTime.UtcNow;
                }

                return DateTime.UtcNow;
            }
            set
            {
                ProjectCache.Instance.Settings.LastTimeAnnouncementPageOpened = value.ToUniversalTime();
                ProjectCache.Instance.Settings.Save();
            }
        }

        public static void MarkAsRead(this ListItem cell)
        {
            cell.FontAttribute = FontAttributes.None;
        }

        public static void MarkAsUnread(this ListItem cell)
        {
            cell.FontAttribute = FontAttributes.Bold;
        }
    }
}
