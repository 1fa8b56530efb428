// Stand-in server: the projects' task configuration (types, roles and who is on them) and the
// tasks, seeded and committed since, with the files uploaded into binary store slots.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedTaskConfiguration> TaskConfiguration { get; set; } = new List<SeedTaskConfiguration>();
		public List<StoredTask> Tasks { get; set; } = new List<StoredTask>();

		/// <summary>
		/// Upload slots handed out by CreateBinaryStoreUploadSlots, with the bytes sent into each.
		/// </summary>
		public Dictionary<string, byte[]> UploadSlots { get; } = new Dictionary<string, byte[]>();

		/// <summary>
		/// Drafts saved by the users, one per draft guid, each with the task as it was posted.
		/// </summary>
		public List<StoredDraft> Drafts { get; set; } = new List<StoredDraft>();

		/// <summary>
		/// The front pages a reminder can be sent as, per project (seed).
		/// </summary>
		public List<SeedFrontPageTemplate> TaskFrontPageTemplates { get; set; } = new List<SeedFrontPageTemplate>();

		/// <summary>
		/// PDF reports made by PrintPdfReport, by the key in their address.
		/// </summary>
		public Dictionary<string, byte[]> ReportPdfs { get; } = new Dictionary<string, byte[]>();

		public readonly object TaskLock = new object();

		/// <summary>
		/// The users' own task subjects (quick fields), each with its user's SiteUserID.
		/// </summary>
		public List<ViewQuickField> QuickFields { get; set; } = new List<ViewQuickField>();

		public List<ViewQuickField> QuickFieldsOf(SeedUser user)
		{
			lock (TaskLock)
				return QuickFields.Where(q => q.SiteUserID == user.UserID).ToList();
		}

		public SeedTaskConfiguration TaskConfigurationOf(int projectID) =>
			TaskConfiguration.FirstOrDefault(c => c.ProjectID == projectID) ?? new SeedTaskConfiguration { ProjectID = projectID };

		public List<StoredTask> TasksOf(int projectID)
		{
			lock (TaskLock)
				return Tasks.Where(t => t.ProjectID == projectID).ToList();
		}
	}

	public class SeedTaskConfiguration
	{
		public int ProjectID { get; set; }
		public List<APP_TaskTemplate> Templates { get; set; } = new List<APP_TaskTemplate>();
		public List<SeedRole> Roles { get; set; } = new List<SeedRole>();
		public List<APP_WorkPackage> WorkPackages { get; set; } = new List<APP_WorkPackage>();
		public List<ViewPropertyDefinition> PropertyDefinitions { get; set; } = new List<ViewPropertyDefinition>();
		public List<TaskTypePermissions> TaskTypePermissionsList { get; set; }
		public List<SeedSavedFilter> SavedFilters { get; set; } = new List<SeedSavedFilter>();

		public SeedRole Role(int roleID) => Roles.FirstOrDefault(r => r.RoleID == roleID);

		public List<int> RolesOfUser(int userID) => Roles.Where(r => r.UserIDs.Contains(userID)).Select(r => r.RoleID).ToList();
	}

	/// <summary>
	/// A saved task filter of the seed, in its folder: it picks the tasks of its types.
	/// </summary>
	public class SeedSavedFilter
	{
		public string Folder { get; set; }
		public int ViewID { get; set; }
		public string Name { get; set; }
		public List<int> TypeIDs { get; set; } = new List<int>();
	}

	/// <summary>
	/// A role of the seed with the users on it.
	/// </summary>
	public class SeedRole
	{
		public int RoleID { get; set; }
		public int ParentID { get; set; }
		public int RootRoleID { get; set; }
		public string DisplayName { get; set; }
		public string DisplayDetail { get; set; }
		public bool AllowCreateTask { get; set; }
		public RoleTypeEnum RoleType { get; set; } = RoleTypeEnum.Task;
		public int? WorkPackageID { get; set; }
		public string WorkPackageName { get; set; }
		public int? DisciplineID { get; set; }
		public int? RfiTaskTypeID { get; set; }
		public List<int> UserIDs { get; set; } = new List<int>();
	}

	/// <summary>
	/// A task as the server holds it: its state (which folder it stands in for whom follows from
	/// it), who made it, the role responsible and what was posted.
	/// </summary>
	public class StoredTask
	{
		public int ProjectID { get; set; }
		public int TaskID { get; set; }
		public string Guid { get; set; }
		public int TypeID { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Inbox (waits for the responsible), Ongoing, Rejected, Completed (waits for the creator's
		/// approval), Approved or Discontinued.
		/// </summary>
		public FolderFilterKindEnum State { get; set; } = FolderFilterKindEnum.Inbox;
		public int CreatedByUserID { get; set; }
		public int? CreatedForRoleID { get; set; }
		public int ResponsibleRoleID { get; set; }
		public DateTime? Deadline { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public int RevisionID { get; set; } = 1;
		public List<PropertyValue> Properties { get; set; } = new List<PropertyValue>();
		public List<PostLocation> Locations { get; set; } = new List<PostLocation>();
		/// <summary>
		/// The observation a safety issue was made from.
		/// </summary>
		public int? LinkToTaskID { get; set; }
		/// <summary>
		/// Attachments: the file name and the upload slot holding the bytes.
		/// </summary>
		public List<StoredAttachment> Attachments { get; set; } = new List<StoredAttachment>();
		public List<StoredLogEntry> Log { get; set; } = new List<StoredLogEntry>();
		/// <summary>
		/// The checklist item the task was made from: the checklist (by ID, or by Guid while it was
		/// new), the item's key and its repetition instance.
		/// </summary>
		public int ChecklistID { get; set; }
		public string ChecklistGuid { get; set; }
		public string ChecklistItemKey { get; set; }
		public string ChecklistItemInstanceID { get; set; }
	}

	public class StoredAttachment
	{
		public string FileName { get; set; }
		public string SlotGuid { get; set; }
		public int Size { get; set; }
	}

	/// <summary>
	/// One line of a task's log: what was done, by whom, when.
	/// </summary>
	public class StoredLogEntry
	{
		public string Title { get; set; }
		public DateTime Date { get; set; }
		public string Text { get; set; }
	}

	/// <summary>
	/// A draft as the server keeps it: whose it is and the task it holds.
	/// </summary>
	public class StoredDraft
	{
		public int DraftID { get; set; }
		public string DraftGuid { get; set; }
		public int ProjectID { get; set; }
		public int UserID { get; set; }
		public int Revision { get; set; }
		public DateTime Modified { get; set; }
		public PostTask Task { get; set; }
	}

	public class SeedFrontPageTemplate
	{
		public int ProjectID { get; set; }
		public int ID { get; set; }
		public string Name { get; set; }
	}
}
