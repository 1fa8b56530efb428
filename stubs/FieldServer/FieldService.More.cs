// Stand-in server: the More tab: the user's profile saved and read back, the project's contacts,
// its groups and adding members to them, and the diagnostic files the app sends.
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// The languages a user may pick for the app's texts.
		/// </summary>
		static readonly List<APP_Language> Languages = new List<APP_Language>
		{
			new APP_Language { LanguageID = "da", LanguageName = "Danish" },
			new APP_Language { LanguageID = "en", LanguageName = "English" },
			new APP_Language { LanguageID = "de", LanguageName = "German" },
			new APP_Language { LanguageID = "sv", LanguageName = "Swedish" }
		};

		/// <summary>
		/// The profile as the edit page reads it: the user's own data, the e-mail settings last
		/// saved, the languages to pick from and the modules of the user's projects.
		/// </summary>
		UserProfileData StoredProfile(Request r)
		{
			lock (_store.MoreLock)
			{
				var profile = Profile(r.User);
				_store.ProfileSettings.TryGetValue(r.User.UserID, out var settings);
				profile.NewTaskEmail = settings?.NewTaskEmail ?? false;
				profile.DailyTaskSummaryEmail = settings?.DailyTaskSummaryEmail ?? false;
				profile.BoxFileChangesSummaryEmail = settings?.BoxFileChangesSummaryEmail ?? AutoMailMaximumTimeSpanEnum.NoEmail;
				profile.ProjectLanguage = r.Project?.LanguageID;
				profile.Languages = Languages;
				profile.AvailableModules = _store.ProjectsOf(r.User).SelectMany(p => p.Modules ?? new List<CalbedexFieldModuleEnum>()).Distinct().ToList();
				return profile;
			}
		}

		/// <summary>
		/// Keeps the saved profile on the user, so the project configuration and the contacts show it
		/// too; a name or a language the server doesn't have is refused.
		/// </summary>
		RemoteResponse CommitUserProfile(Request r)
		{
			var data = r.Arg<UserProfileData>("data") ?? throw new CommandException("InvalidUserInput", "No profile");
			if (string.IsNullOrWhiteSpace(data.FirstName) && string.IsNullOrWhiteSpace(data.LastName))
				throw new CommandException("InvalidUserInput", "A name is required");
			if (!data.LanguagePerProject && Languages.All(l => l.LanguageID != data.Language))
				throw new CommandException("InvalidUserInput", "Unknown language");
			lock (_store.MoreLock)
			{
				var user = r.User;
				user.FirstName = data.FirstName?.Trim();
				user.LastName = data.LastName?.Trim();
				user.Company = data.Company?.Trim();
				user.Phone = data.Phone?.Trim();
				user.LanguagePerProject = data.LanguagePerProject;
				if (!data.LanguagePerProject)
					user.Language = data.Language;
				_store.ProfileSettings[user.UserID] = new UserProfileData
				{
					NewTaskEmail = data.NewTaskEmail, DailyTaskSummaryEmail = data.DailyTaskSummaryEmail, BoxFileChangesSummaryEmail = data.BoxFileChangesSummaryEmail
				};
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// The project's users; one who never signed in (no password) shows as invited.
		/// </summary>
		ResponseListAPP_AddressBookUser GetProjectUsers2(Request r)
		{
			lock (_store.MoreLock)
				return new ResponseListAPP_AddressBookUser { Value = ProjectUsers(r.Project).Select(u => ToAddressBookUser(u, r.Project)).ToList() };
		}

		/// <summary>
		/// The project's groups the user is in or may add members to.
		/// </summary>
		ResponseListAPP_Group GetGroups(Request r)
		{
			lock (_store.MoreLock)
				return new ResponseListAPP_Group
				{
					Value = _store.Groups.Where(g => g.ProjectID == r.Project.ID && (g.UserIDs.Contains(r.User.UserID) || g.AdminUserIDs.Contains(r.User.UserID)))
						.OrderBy(g => g.Name).Select(g => ToAppGroup(g, r)).ToList()
				};
		}

		/// <summary>
		/// Adds a project user to a group the signed-in user may add to; a user whose licence doesn't
		/// cover it is not added, and the answer says an extra licence is required.
		/// </summary>
		ResponseAddUserResult AddGroupUser(Request r)
		{
			var groupID = r.Arg<int>("groupID");
			var siteUserID = r.Arg<int>("siteUserID");
			lock (_store.MoreLock)
			{
				var group = _store.Groups.FirstOrDefault(g => g.ID == groupID && g.ProjectID == r.Project.ID)
					?? throw new CommandException("InvalidUserInput", "Unknown group");
				if (!group.AdminUserIDs.Contains(r.User.UserID))
					throw new CommandException("PermissionFail", "You may not add users to this group");
				var user = ProjectUsers(r.Project).FirstOrDefault(u => u.UserID == siteUserID)
					?? throw new CommandException("InvalidUserInput", "The user is not in the project");
				if (user.NeedsExtraLicense)
					return new ResponseAddUserResult { Value = new APP_GroupAddUserResult { Group = ToAppGroup(group, r), RequiresAdditionalLicense = true } };
				if (!group.UserIDs.Contains(user.UserID))
					group.UserIDs.Add(user.UserID);
				return new ResponseAddUserResult { Value = new APP_GroupAddUserResult { Group = ToAppGroup(group, r) } };
			}
		}

		/// <summary>
		/// Keeps a diagnostic file the app sends, under its folder.
		/// </summary>
		RemoteResponse BackupFile2(Request r)
		{
			var folder = r.Arg<string>("folderName");
			var file = r.Arg<string>("fileName");
			if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(file))
				throw new CommandException("InvalidUserInput", "A folder and a file name are required");
			lock (_store.MoreLock)
				_store.DiagnosticFiles[folder + "/" + file] = r.Arg<byte[]>("fileBytes") ?? new byte[0];
			return new RemoteResponse();
		}

		List<SeedUser> ProjectUsers(ProjectItem project) => _store.Users.Where(u => u.Projects.Contains(project.ID)).ToList();

		APP_Group ToAppGroup(SeedGroup group, Request r) => new APP_Group
		{
			ID = group.ID, Name = group.Name, CanAddUsers = group.AdminUserIDs.Contains(r.User.UserID),
			Users2 = _store.Users.Where(u => group.UserIDs.Contains(u.UserID)).Select(u => ToAddressBookUser(u, r.Project)).ToList()
		};

		APP_AddressBookUser ToAddressBookUser(SeedUser user, ProjectItem project) => new APP_AddressBookUser
		{
			UserGuid = user.Guid, SiteUserID = user.UserID, Name = (user.FirstName + " " + user.LastName).Trim(), Email = user.Email,
			Phone = user.Phone, Company = user.Company, Active = user.Password != null || user.Auth != null,
			IsAdmin = _store.Groups.Any(g => g.ProjectID == project.ID && g.AdminUserIDs.Contains(user.UserID)), IsProjectResponsible = project.SiteUserID == user.UserID
		};
	}
}
