namespace Field.Service
{
	/// <summary>
	/// A language the user can choose for the app.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class APP_Language
	{
		public string LanguageID { get; set; }
		public string LanguageName { get; set; }
	}
}
