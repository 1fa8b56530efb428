namespace Field.Service
{
	/// <summary>
	/// A calendar date with no time of day and no time zone.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SimpleDate
	{
		public int Year { get; set; }
		public int Month { get; set; }
		public int Day { get; set; }
	}
}
