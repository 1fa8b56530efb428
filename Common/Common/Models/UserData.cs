using CalbedexID.ClientLib.Portable.Login;

namespace Common.Models
{
	/// <summary>
	/// The signed-in user and the chosen project, kept in the settings file UserData.json.
	/// Changes are kept only after SaveSettings.
	/// </summary>
	public static class UserData
	{
		public static string EndPoint { get; set; }
		public static string Email { get; set; }
		public static string Auth { get; set; }
		public static int UserID { get; set; }
		public static string Guid { get; set; }
		public static string DisplayedName { get; set; }
		public static string PhoneNumber { get; set; }
		public static string Company { get; set; }
		public static int ProjectID { get; set; }
		public static bool IsDemoUser { get; set; }
		public static bool IsSuperAdmin { get; set; }
		public static bool IsImpersonator { get; set; }
		public static string ImpersonatorEmail { get; set; }
		public static string UserLanguageID { get; set; }
		public static bool UseProjectLanguage { get; set; }

		public static bool IsLoggedIn => !string.IsNullOrEmpty(Auth) && !string.IsNullOrEmpty(Email);

		public static void LoadSettings()
		{
			SettingsBase.LoadStatic(typeof(UserData));
		}

		public static void SaveSettings()
		{
			SettingsBase.SaveStatic(typeof(UserData));
		}

		/// <summary>
		/// Takes the user the ID service returned as the signed-in user and saves.
		/// </summary>
		public static void SetUser(IDUser user)
		{
			UserID = user.UserID;
			Guid = user.Guid;
			Email = user.EMail;
			DisplayedName = user.Name;
			Auth = user.Auth;
			IsDemoUser = false;
			IsSuperAdmin = user.IsSuperAdmin;
			SaveSettings();
		}

		public static void SetProject(int projectID)
		{
			ProjectID = projectID;
			SaveSettings();
		}

		/// <summary>
		/// Forgets the sign-in and the project; the e-mail and endpoint stay for the next sign-in.
		/// </summary>
		public static void LogOut()
		{
			Auth = null;
			UserID = 0;
			Guid = null;
			DisplayedName = null;
			PhoneNumber = null;
			Company = null;
			ProjectID = 0;
			IsDemoUser = false;
			IsSuperAdmin = false;
			IsImpersonator = false;
			ImpersonatorEmail = null;
			UserLanguageID = null;
			UseProjectLanguage = false;
			SaveSettings();
		}
	}
}
