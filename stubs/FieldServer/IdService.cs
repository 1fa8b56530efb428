// Stand-in for the ID (sign-in) server: checks e-mail and password against the seed's users and
// refuses the rest.
using CalbedexID.ClientLib.Portable.Login;

namespace FieldServer
{
	public class IdService
	{
		readonly Store _store;

		public IdService(Store store)
		{
			_store = store;
		}

		public object Handle(Command command)
		{
			switch (command.Name)
			{
				case "Login":
					var auth = _store.SignIn(command.Arg<string>("email"), command.Arg<string>("password"));
					return ToIDUser(auth) ?? throw new CommandException("InvalidInput", "Unrecognized user/password");
				case "GetUser":
					return ToIDUser(command.Arg<string>("auth")) ?? throw new CommandException("InvalidInput", "Unrecognized auth");
				default:
					throw new CommandException("ServerError", "Unknown command " + command.Name);
			}
		}

		IDUser ToIDUser(string auth)
		{
			var user = _store.UserForAuth(auth);
			return user == null ? null : new IDUser { UserID = user.UserID, Guid = user.Guid, EMail = user.Email, Name = user.FirstName + " " + user.LastName, Auth = auth, IsSuperAdmin = user.IsSuperAdmin };
		}
	}
}
