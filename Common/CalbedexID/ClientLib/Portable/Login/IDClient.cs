using System.Threading.Tasks;
using CalbedexShared.RPC;

namespace CalbedexID.ClientLib.Portable.Login
{
	/// <summary>
	/// The ID service: signs a user in with e-mail and password, and finds the user an auth
	/// belongs to. A refused sign-in is thrown as a BaseClient.ServerException.
	/// </summary>
	public class IDClient : BaseClient
	{
		protected int _version = 1;

		public IDClient(string serviceurl) : base(serviceurl)
		{
		}

		public Task<IDUser> LoginAsync(string email, string password) => SendCommandAsync<IDUser>(new CommandBuilder("Login", _version)
			.AddArgumentSimple("email", email)
			.AddArgumentSimple("password", password));

		public Task<IDUser> GetUserAsync(string auth) => SendCommandAsync<IDUser>(new CommandBuilder("GetUser", _version)
			.AddArgumentSimple("auth", auth));
	}
}
