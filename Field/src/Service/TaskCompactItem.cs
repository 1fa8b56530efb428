using System;

namespace Field.Service
{
	/// <summary>
	/// One row of a task list as the server sends it: enough to list, filter, colour and place a
	/// task without loading its report.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class TaskCompactItem
	{
		public int TaskID { get; set; }
		public int TypeID { get; set; }
		public CommentTypeUsageEnum TypeUsage { get; set; }
		public bool IsRfi { get; set; }
		public string TaskTitle { get; set; }
		public string IdentificationField { get; set; }
		public FolderFilterKindEnum Folder { get; set; }

		/// <summary>
		/// Unsigned like ChecklistCompactItem.StatusColor; callers add the alpha byte.
		/// </summary>
		public uint StatusColor { get; set; }
		public DateTime? Deadline { get; set; }
		public DateTime ModifiedDate { get; set; }
		public int LatestRevisionID { get; set; }

		public int RecentUserRoleID { get; set; }
		public int? CreatedForRoleID { get; set; }
		public int? AssignedToRoleID { get; set; }
		public string AssigneeCompanyName { get; set; }
		public int? WorkPackageID { get; set; }
		public string WorkPackageName { get; set; }
		public int? WorkflowID { get; set; }

		public LocationCompactItem Location { get; set; }

		/// <summary>
		/// Set on tasks that a checklist's hold points manage; ManagedChecklistID is that checklist.
		/// </summary>
		public bool IsManagedHoldPointsChecklist { get; set; }
		public int? ManagedChecklistID { get; set; }
	}
}
