namespace Field.Service
{
	/// <summary>
	/// A user as a sent checklist task names it; the server joins name and company.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskUser
	{
		public string NameAndCompany { get; set; }
	}
}
