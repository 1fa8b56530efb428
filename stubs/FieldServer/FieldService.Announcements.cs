// Stand-in server: a project's announcements, listed, read one by one, and as the dashboard card.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// The newest active announcements; the badge counts those created since the user last
		/// listed them.
		/// </summary>
		ResponseAPP_DashboardAnnouncementCard GetDashboardAnnouncementCard(Request r)
		{
			var now = DateTime.UtcNow;
			lock (_store.AnnouncementsLock)
			{
				var active = ActiveAnnouncements(r, now);
				var listed = _store.AnnouncementsListed.TryGetValue(ListedKey(r), out var time) ? time : DateTime.MinValue;
				return new ResponseAPP_DashboardAnnouncementCard
				{
					Value = new APP_DashboardAnnouncementCard
					{
						Announcements = active.Take(3).Select(a => a.ToApp(now)).ToList(),
						BadgeCount = active.Count(a => a.CreatedDate > listed)
					}
				};
			}
		}

		ResponseListAPP_Announcement GetActiveAnnouncements(Request r)
		{
			var now = DateTime.UtcNow;
			lock (_store.AnnouncementsLock)
			{
				_store.AnnouncementsListed[ListedKey(r)] = now;
				return new ResponseListAPP_Announcement { Value = ActiveAnnouncements(r, now).Select(a => a.ToApp(now)).ToList() };
			}
		}

		/// <summary>
		/// A deleted or unknown announcement comes back as no value; an expired one as inactive.
		/// </summary>
		ResponseAPP_Announcement GetAnnouncement(Request r)
		{
			var id = r.Arg<int>("announcementID");
			lock (_store.AnnouncementsLock)
			{
				var announcement = _store.Announcements.FirstOrDefault(a => a.ID == id && a.ProjectID == r.Project.ID && !a.Deleted);
				return new ResponseAPP_Announcement { Value = announcement?.ToApp(DateTime.UtcNow) };
			}
		}

		List<SeedAnnouncement> ActiveAnnouncements(Request r, DateTime now) =>
			_store.Announcements.Where(a => a.ProjectID == r.Project.ID && a.IsActive(now)).OrderByDescending(a => a.CreatedDate).ToList();

		static string ListedKey(Request r) => r.User.UserID + "/" + r.Project.ID;
	}
}
