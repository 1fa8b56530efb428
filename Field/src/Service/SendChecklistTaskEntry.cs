namespace Field.Service
{
	/// <summary>
	/// One comment in a sent checklist task's audit trail.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskEntry
	{
		public SendChecklistTaskUser Author { get; set; }
		public string Description { get; set; }
		public SimpleDateTime Timestamp { get; set; }
	}
}
