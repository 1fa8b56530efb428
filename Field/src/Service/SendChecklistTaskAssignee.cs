namespace Field.Service
{
	/// <summary>
	/// Whom a sent checklist task is assigned to; Responsible is null while nobody is.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskAssignee
	{
		public SendChecklistTaskUser Responsible { get; set; }
	}
}
