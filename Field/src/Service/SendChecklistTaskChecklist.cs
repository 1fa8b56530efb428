namespace Field.Service
{
	/// <summary>
	/// One checklist asked for by a sent checklist task: Instance once it exists on the server,
	/// otherwise Outline, which holds the GUID the new checklist will get.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskChecklist
	{
		public SendChecklistTaskChecklistInstance Instance { get; set; }
		public SendChecklistTaskChecklistOutline Outline { get; set; }
	}
}
