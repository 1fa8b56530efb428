// Stand-in server: FreeBIM's commands: a FreeBIM project's users and the people invited to it,
// inviting by e-mail, the module promotion and the requests for a module.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		static readonly Regex FreeBimEmail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>
		/// The project's users, its administrators marked, and those invited to it.
		/// </summary>
		ResponseListAPP_AddressBookUser GetFreeBimProjectUsers2(Request r)
		{
			var admins = FreeBimAdmins(r);
			lock (_store.FreeBimLock)
			{
				var users = _store.Users.Where(u => u.Projects.Contains(r.Project.ID)).Select(u => FreeBimUser(u, admins)).ToList();
				foreach (var invitation in _store.FreeBimInvitations.Where(i => i.ProjectID == r.Project.ID))
				{
					var known = _store.Users.FirstOrDefault(u => u.UserID == invitation.UserID);
					users.Add(known != null ? FreeBimUser(known, admins) : new APP_AddressBookUser { SiteUserID = invitation.UserID, Name = invitation.Email, Email = invitation.Email });
				}
				return new ResponseListAPP_AddressBookUser { Value = users };
			}
		}

		/// <summary>
		/// Records an invitation to the project; an address already among its users or invited is refused.
		/// </summary>
		RemoteResponse InviteFreeBimUser(Request r)
		{
			FreeBimAdmins(r);
			var email = r.Arg<string>("invitationEmail")?.Trim();
			if (email == null || !FreeBimEmail.IsMatch(email))
				throw new CommandException("InvalidUserInput", "Not a valid e-mail address");
			lock (_store.FreeBimLock)
			{
				if (_store.Users.Any(u => u.Projects.Contains(r.Project.ID) && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
					|| _store.FreeBimInvitations.Any(i => i.ProjectID == r.Project.ID && string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
					throw new CommandException("InvalidUserInput", email + " is already a user of the project");
				var known = _store.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
				_store.FreeBimInvitations.Add(new FreeBimInvitation
				{
					ProjectID = r.Project.ID, InvitedByUserID = r.User.UserID, Email = email, Sent = DateTime.UtcNow,
					UserID = known?.UserID ?? 9001 + _store.FreeBimInvitations.Count
				});
			}
			return new RemoteResponse();
		}

		ResponseAPP_FreeBimPromotion GetFreeBimPromotion(Request r)
		{
			FreeBimAdmins(r);
			return new ResponseAPP_FreeBimPromotion { Value = _store.FreeBim.Promotion };
		}

		/// <summary>
		/// Records a request for a module; e-mail, phone, role and module are required.
		/// </summary>
		RemoteResponse SendFreeBimPromotionRequest(Request r)
		{
			FreeBimAdmins(r);
			var request = r.Arg<APP_FreeBimPromotionRequest>("request") ?? throw new CommandException("InvalidUserInput", "No request");
			if (request.Email == null || !FreeBimEmail.IsMatch(request.Email.Trim()))
				throw new CommandException("InvalidUserInput", "Not a valid e-mail address");
			if (string.IsNullOrWhiteSpace(request.Phone))
				throw new CommandException("InvalidUserInput", "A phone number is required");
			if (!Enum.IsDefined(typeof(APP_FreeBimPromotionRequestRoleEnum), request.UserRole) || !Enum.IsDefined(typeof(APP_FreeBimPromotionRequestModuleEnum), request.RequestedModule))
				throw new CommandException("InvalidUserInput", "Unknown role or module");
			lock (_store.FreeBimLock)
				_store.FreeBimPromotionRequests.Add(new FreeBimPromotionRequest { ProjectID = r.Project.ID, UserID = r.User.UserID, Request = request, Sent = DateTime.UtcNow });
			return new RemoteResponse();
		}

		/// <summary>
		/// The administrators of the command's FreeBIM project; a project without FreeBIM is refused.
		/// </summary>
		List<int> FreeBimAdmins(Request r)
		{
			if (!r.Project.HasModuleFreeBim)
				throw new CommandException("PermissionFail", "The project has no FreeBIM");
			return _store.FreeBim.Projects.FirstOrDefault(p => p.ProjectID == r.Project.ID)?.AdminUserIDs ?? new List<int>();
		}

		static APP_AddressBookUser FreeBimUser(SeedUser user, List<int> admins) => new APP_AddressBookUser
		{
			UserGuid = user.Guid, SiteUserID = user.UserID, Name = (user.FirstName + " " + user.LastName).Trim(), Email = user.Email,
			Phone = user.Phone, Company = user.Company, Active = user.Password != null || user.Auth != null,
			IsAdmin = admins.Contains(user.UserID), IsProjectResponsible = admins.FirstOrDefault() == user.UserID
		};
	}
}
