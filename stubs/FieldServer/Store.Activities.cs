// Stand-in server: the projects' planned activities from the seed, with their roadblocks,
// control-plan links, files and comments, and the status changes and comments posted since.
using System;
using System.Collections.Generic;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedActivity> Activities { get; set; } = new List<SeedActivity>();

		public readonly object ActivitiesLock = new object();

		/// <summary>
		/// The bytes of the files posted with comments, by the file's Guid.
		/// </summary>
		public Dictionary<string, byte[]> ActivityFileData { get; } = new Dictionary<string, byte[]>();
	}

	/// <summary>
	/// An activity of a project, done by the users in UserIDs.
	/// </summary>
	public class SeedActivity
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public List<int> UserIDs { get; set; } = new List<int>();
		public string Title { get; set; }
		public string Description { get; set; }
		public ActivityStatusEnum Status { get; set; }
		public ActivityConditionEnum Condition { get; set; }
		public string ActivityType { get; set; }
		public int ZoneID { get; set; }
		public string ZoneName { get; set; }
		public string Floor { get; set; }
		public string WorkPackage { get; set; }
		public string Workflow { get; set; }
		public int StageIndex { get; set; }
		public List<APP_ActivityRoadBlockItem> RoadBlocks { get; set; } = new List<APP_ActivityRoadBlockItem>();
		public List<APP_ActivityControlPlanItem> ControlPlanItems { get; set; } = new List<APP_ActivityControlPlanItem>();
		public List<APP_ActivityFile> Files { get; set; } = new List<APP_ActivityFile>();
		public List<SeedActivityComment> Comments { get; set; } = new List<SeedActivityComment>();
	}

	/// <summary>
	/// A comment or status change in an activity's log; ProjectRoadblockID ties it to a roadblock.
	/// </summary>
	public class SeedActivityComment
	{
		public int ID { get; set; }
		public APP_ActivityCommentTypeEnum Type { get; set; }
		public int UserID { get; set; }
		public string Username { get; set; }
		public string Content { get; set; }
		public DateTime CreatedTime { get; set; }
		public List<APP_ActivityFile> Files { get; set; } = new List<APP_ActivityFile>();
		public int? ProjectRoadblockID { get; set; }
		public bool NotifyManagement { get; set; }
		public bool NotifyPreviousTeam { get; set; }
		public bool NotifyNextTeam { get; set; }
	}
}
