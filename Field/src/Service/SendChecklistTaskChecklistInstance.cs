/*
 * A plain data holder with three settable properties: an integer ID, an Identification string and
 * a Closed flag, with no logic.
 */
namespace Field.Service
{
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SendChecklistTaskChecklistInstance
	{
		public int ID { get; set; }
		public string Identification { get; set; }
		public bool Closed { get; set; }
	}
}
