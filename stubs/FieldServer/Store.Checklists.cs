// Stand-in server: the projects' checklist setup (templates, folders, work descriptions, hold point
// roles) and the checklists, seeded and committed since, with their answers.
using System;
using System.Collections.Generic;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public SeedChecklists Checklists { get; set; } = new SeedChecklists();

		public readonly object ChecklistLock = new object();
	}

	public class SeedChecklists
	{
		public List<SeedChecklistTemplate> Templates { get; set; } = new List<SeedChecklistTemplate>();
		public List<SeedChecklistFolder> Folders { get; set; } = new List<SeedChecklistFolder>();
		public List<ViewWorkDescription> WorkDescriptions { get; set; } = new List<ViewWorkDescription>();
		public List<APP_ChecklistHoldPointRole> HoldPointRoles { get; set; } = new List<APP_ChecklistHoldPointRole>();
		public List<StoredChecklist> Checklists { get; set; } = new List<StoredChecklist>();
	}

	/// <summary>
	/// A template of the seed and the project it belongs to.
	/// </summary>
	public class SeedChecklistTemplate : APP_ChecklistTemplate
	{
		public int ProjectID { get; set; }
	}

	/// <summary>
	/// A folder of the seed: a named folder with children, or, with a TypeID, the checklists of a type.
	/// </summary>
	public class SeedChecklistFolder
	{
		public int ProjectID { get; set; }
		public string Name { get; set; }
		public int? TypeID { get; set; }
		public List<SeedChecklistFolder> Children { get; set; } = new List<SeedChecklistFolder>();
	}

	/// <summary>
	/// A checklist as the server keeps it: the answers as posted, who made and changed it, its hold point.
	/// </summary>
	public class StoredChecklist
	{
		public int ID { get; set; }
		public string Guid { get; set; }
		public int ProjectID { get; set; }
		public int TypeID { get; set; }
		public int TemplateID { get; set; }
		public int Number { get; set; }
		public bool Closed { get; set; }
		public bool Planned { get; set; }
		public int CommitLogID { get; set; }
		public string CreatedBy { get; set; }
		public DateTime Created { get; set; }
		public string ModifiedBy { get; set; }
		public DateTime Modified { get; set; }
		public PostLocation Location { get; set; }
		public List<PostChecklistItem> Items { get; set; } = new List<PostChecklistItem>();
		public int? HoldPointCurrentID { get; set; }
		public string HoldPointReturnBy { get; set; }
		public string HoldPointReturnDescription { get; set; }
	}
}
