// Stand-in server: the user's projects, their configuration and the user's profile.
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseListProjectCompactItem3 GetProjectCompactItems3(Request r) => new ResponseListProjectCompactItem3
		{
			Value = _store.ProjectsOf(r.User).Concat(_store.InvitationsOf(r.User)).Select(p => new ProjectCompactItem3
			{
				ID = p.ID, SiteUserID = r.User.UserID, SiteRightsID = p.SiteRightsID, Name = p.Name, LanguageID = p.LanguageID,
				IsFavorited = p.IsFavorited, Blocked = p.Blocked, HasModuleFreeBim = p.HasModuleFreeBim, IsInfrastructure = p.IsInfrastructure,
				IsInvitation = r.User.Invitations.Contains(p.ID), IsOwnerPortalUser = r.User.OwnerPortalProjects.Contains(p.ID)
			}).ToList()
		};

		/// <summary>
		/// The invitation to the command's project: accepting makes the user one of the project's, rejecting drops it.
		/// </summary>
		RemoteResponse AcceptInvitation(Request r) => AnswerInvitation(r, true);

		RemoteResponse RejectInvitation(Request r) => AnswerInvitation(r, false);

		RemoteResponse AnswerInvitation(Request r, bool accept)
		{
			lock (r.User)
			{
				if (!r.User.Invitations.Remove(r.Command.ProjectID))
					throw new CommandException("PermissionFail", "No access to the project");
				if (accept)
					r.User.Projects.Add(r.Command.ProjectID);
				return new RemoteResponse();
			}
		}

		ResponseString GetProjectServiceBaseUrl(Request r) =>
			new ResponseString { Value = _store.ProjectsOf(r.User).FirstOrDefault(p => p.ID == r.Arg<int>("requestedProjectID"))?.ServiceBaseUrl };

		ResponseUserProfileData GetUserProfile(Request r) => new ResponseUserProfileData { Value = StoredProfile(r) };

		ResponseProject2 GetProject3(Request r) =>
			new ResponseProject2 { Project = r.Project, UseProjectLanguage = r.User.LanguagePerProject, UserLanguageID = r.User.Language };

		ResponseAPP_ProjectConfiguration GetProjectConfiguration(Request r) => new ResponseAPP_ProjectConfiguration
		{
			Value = new APP_ProjectConfiguration
			{
				Project = r.Project, UseProjectLanguage = r.User.LanguagePerProject, UserLanguageID = r.User.Language,
				LanguageID = r.Project.LanguageID, UserProfileData = Profile(r.User), ZoneLayers = _store.ZoneLayersOf(r.Project.ID)
			}
		};

		static UserProfileData Profile(SeedUser user) => new UserProfileData
		{
			FirstName = user.FirstName, LastName = user.LastName, Company = user.Company, Phone = user.Phone,
			Language = user.Language, LanguagePerProject = user.LanguagePerProject
		};
	}
}
