/*
 * Declares the class ViewAttribute with no members, so it holds no data.
 */
namespace Field.Service
{
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ViewAttribute
	{
	}
}
