using System.Collections.Generic;

namespace Field.Service
{
	/// <summary>
	/// What the user may do with one task type, and the workflows the type is used in (an empty
	/// or missing list means every workflow).
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class TaskTypePermissions
	{
		public int TypeID { get; set; }
		public bool CanCreate { get; set; }
		public List<int> WorkflowIDs { get; set; }
	}
}
