using System.Collections.Generic;

namespace Field.Service
{
	/// <summary>
	/// Who sends a request: the signed-in user's auth and the features the app supports.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SessionRequest
	{
		public string Auth { get; set; }
		public List<FeatureEnum> Flags { get; set; }
	}
}
