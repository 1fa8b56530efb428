/*
 * A plain, settable data holder with no logic. It groups name and contact fields, language
 * choices, e-mail notification options and the modules available to the user. Its two list
 * properties, Languages and AvailableModules, are null until assigned, so readers must check them
 * before iterating.
 */
using System.Collections.Generic;

namespace Field.Service
{
	/// <summary>
	/// The user's profile as GetUserProfile gives it and CommitUserProfile stores it.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class UserProfileData
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Company { get; set; }
		public string Phone { get; set; }
		public string Language { get; set; }
		public string ProjectLanguage { get; set; }
		public bool LanguagePerProject { get; set; }
		public List<APP_Language> Languages { get; set; }
		public bool NewTaskEmail { get; set; }
		public bool DailyTaskSummaryEmail { get; set; }
		public AutoMailMaximumTimeSpanEnum BoxFileChangesSummaryEmail { get; set; }
		public bool PhoneRequired { get; set; }
		public List<CalbedexFieldModuleEnum> AvailableModules { get; set; }
	}
}
