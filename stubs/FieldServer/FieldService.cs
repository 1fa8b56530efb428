// Stand-in for the project server's mobile entry point: answers the app's commands for the
// signed-in user from the store.
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public class FieldService
	{
		readonly Store _store;

		public FieldService(Store store)
		{
			_store = store;
		}

		public object Handle(Command command)
		{
			var user = _store.UserForAuth(command.Auth) ?? throw new CommandException("UnknownAuthentication", "Unrecognized auth");
			var project = _store.ProjectsOf(user).FirstOrDefault(p => p.ID == command.ProjectID);
			switch (command.Name)
			{
				case "GetProjectCompactItems3":
					return new ResponseListProjectCompactItem3
					{
						Value = _store.ProjectsOf(user).Select(p => new ProjectCompactItem3
						{
							ID = p.ID, SiteUserID = user.UserID, SiteRightsID = p.SiteRightsID, Name = p.Name, LanguageID = p.LanguageID,
							IsFavorited = p.IsFavorited, Blocked = p.Blocked, HasModuleFreeBim = p.HasModuleFreeBim, IsInfrastructure = p.IsInfrastructure
						}).ToList()
					};
				case "GetProjectServiceBaseUrl":
					return new ResponseString { Value = _store.ProjectsOf(user).FirstOrDefault(p => p.ID == command.Arg<int>("requestedProjectID"))?.ServiceBaseUrl };
				case "GetUserProfile":
					return new ResponseUserProfileData { Value = Profile(user) };
			}
			if (project == null)
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "No access to the project" };
			switch (command.Name)
			{
				case "GetProject3":
					return new ResponseProject2 { Project = project, UseProjectLanguage = user.LanguagePerProject, UserLanguageID = user.Language };
				case "GetProjectConfiguration":
					return new ResponseAPP_ProjectConfiguration
					{
						Value = new APP_ProjectConfiguration
						{
							Project = project, UseProjectLanguage = user.LanguagePerProject, UserLanguageID = user.Language,
							LanguageID = project.LanguageID, UserProfileData = Profile(user)
						}
					};
				default:
					throw new CommandException("ServerError", "Unknown command " + command.Name);
			}
		}

		static UserProfileData Profile(SeedUser user) => new UserProfileData
		{
			FirstName = user.FirstName, LastName = user.LastName, Company = user.Company, Phone = user.Phone,
			Language = user.Language, LanguagePerProject = user.LanguagePerProject
		};
	}
}
