/*
 * Wraps a single settable string property, ElementUniqueID, with no other logic.
 */
namespace Field.Service
{
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ViewBIMElement
	{
		public string ElementUniqueID { get; set; }
	}
}
