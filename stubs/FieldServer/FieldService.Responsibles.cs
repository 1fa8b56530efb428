// Stand-in server: who stands behind a responsible role: its users, and the roles under it with
// theirs, from the seed's roles and users.
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseAPP_ResponsibleDetails GetResponsibleDetails(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			var role = config.Role(r.Arg<int>("roleID")) ?? throw new CommandException("InvalidUserInput", "Unknown role");
			return new ResponseAPP_ResponsibleDetails
			{
				Value = new APP_ResponsibleDetails
				{
					Groups = config.Roles.Where(sub => sub.ParentID == role.RoleID)
						.Select(sub => new APP_ResponsibleDetailsGroup { ID = sub.RoleID, Name = sub.DisplayName, Users = ResponsibleDetailsUsers(sub, false) }).ToList(),
					Users = ResponsibleDetailsUsers(role, true)
				}
			};
		}

		List<APP_ResponsibleDetailsUser> ResponsibleDetailsUsers(SeedRole role, bool responsible) =>
			_store.Users.Where(u => role.UserIDs.Contains(u.UserID)).Select(u => new APP_ResponsibleDetailsUser
			{
				SiteUserID = u.UserID, Name = (u.FirstName + " " + u.LastName).Trim(), Company = u.Company, Email = u.Email, Phone = u.Phone,
				IsConfirmed = u.Password != null || u.Auth != null, IsResponsible = responsible
			}).ToList();
	}
}
