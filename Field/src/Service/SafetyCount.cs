namespace Field.Service
{
	/// <summary>
	/// The answer of a safety count item: how many unsafe (red) and safe (green) observations.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SafetyCount
	{
		public int Red { get; set; }
		public int Green { get; set; }
	}
}
