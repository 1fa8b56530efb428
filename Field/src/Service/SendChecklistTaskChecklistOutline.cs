/*
 * Holds one settable string property, InstanceGuid, with no other data or logic.
 */
namespace Field.Service
{
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskChecklistOutline
	{
		public string InstanceGuid { get; set; }
	}
}
