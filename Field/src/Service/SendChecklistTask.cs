using System.Collections.Generic;

namespace Field.Service
{
	/// <summary>
	/// The checklist side of a task of the checklist kind: who sent it to whom, the checklists it
	/// asks for and its comments.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTask
	{
		public SendChecklistTaskUser Creator { get; set; }
		public SendChecklistTaskAssignee AssignedTo { get; set; }
		public SimpleDate Deadline { get; set; }
		public int ChecklistTypeID { get; set; }
		public string ChecklistTypeName { get; set; }
		public List<SendChecklistTaskChecklist> Checklists { get; set; }
		public List<SendChecklistTaskEntry> AuditTrail { get; set; }
	}
}
