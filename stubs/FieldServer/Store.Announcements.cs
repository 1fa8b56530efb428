// Stand-in server: the projects' announcements from the seed, and when each user last listed them.
using System;
using System.Collections.Generic;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedAnnouncement> Announcements { get; set; } = new List<SeedAnnouncement>();

		/// <summary>
		/// When a user last listed a project's announcements, by "userID/projectID"; the card's badge
		/// counts those created since.
		/// </summary>
		public readonly Dictionary<string, DateTime> AnnouncementsListed = new Dictionary<string, DateTime>();

		public readonly object AnnouncementsLock = new object();
	}

	/// <summary>
	/// An announcement of a project: active until it expires, unless deleted.
	/// </summary>
	public class SeedAnnouncement
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime? Expires { get; set; }
		public bool Deleted { get; set; }

		public bool IsActive(DateTime now) => !Deleted && (Expires == null || Expires > now);

		public APP_Announcement ToApp(DateTime now) => new APP_Announcement
		{
			ID = ID, Title = Title, Description = Description, CreatedDate = CreatedDate,
			CreatedString = CreatedDate.ToLocalTime().ToString("d MMM yyyy HH:mm"), IsActive = IsActive(now)
		};
	}
}
