/*
 * Checks the Field mobile service directly over RPC, without the host. Each test logs in through
 * the ID service to get an auth token. It then calls the Field endpoint with that token, and
 * sometimes with a project ID, through the Field helper. The tests check which projects each user
 * sees, which logins and tokens are refused, and that project-level calls fail for a project the
 * user does not belong to.
 */
using System.Linq;
using System.Threading.Tasks;
using CalbedexID.ClientLib.Portable.Login;
using CalbedexShared.RPC;
using Field.Service;
using Xunit;

namespace Field.Tests
{
	[Collection("server")]
	public class ServiceLayerTests
	{
		const string IDEndpoint = "http://localhost:54799/id/service.aspx";
		const string FieldEndpoint = "http://localhost:54799/EntryPoints/Mobile/FieldServiceMobile.aspx";

		/// <summary>
		/// Wraps the auth token in the request's session info; projectID defaults to 0 for calls
		/// such as the project list that are not tied to one project.
		/// </summary>
		static FieldServiceMobileClient Field(string auth, int projectID = 0) =>
			new FieldServiceMobileClient(new BasicRequestInfo { Session = new SessionRequest { Auth = auth } }, projectID, FieldEndpoint);

		[Fact]
		public async Task SignedInUserGetsExactlyHisProjects()
		{
			// The e-mail is capitalised here and lower-case in the other tests, so the login must
			// match the address regardless of case.
			var user = await new IDClient(IDEndpoint).LoginAsync("Anna@example.com", "anna-pass");

			var projects = Field(user.Auth).GetProjectCompactItems3().Value;

			// Her projects come first (then those she is invited to or reaches through the Owners Portal); none of Bo's.
			Assert.Equal(new[] { "Harbour House", "School Extension", "Old Depot" }, projects.Select(p => p.Name).Take(3));
			Assert.DoesNotContain(projects, p => p.Name == "Ring Road Bridge");
			var other = await new IDClient(IDEndpoint).LoginAsync("bo@example.com", "bo-pass");
			Assert.Equal(new[] { 103 }, (await Field(other.Auth).GetProjectCompactItems3Async()).Value.Select(p => p.ID));
		}

		[Fact]
		public async Task WrongPasswordAndUnknownAuthAreRefused()
		{
			// Anna's e-mail with Bo's valid password is refused, so the password is checked
			// against the account named.
			var refused = await Assert.ThrowsAsync<BaseClient.ServerException>(() => new IDClient(IDEndpoint).LoginAsync("anna@example.com", "bo-pass"));
			Assert.Equal("InvalidInput", refused.ResultCode);

			var unknown = Assert.Throws<BaseClient.ServerException>(() => Field("not-an-auth").GetProjectCompactItems3());
			Assert.Equal("UnknownAuthentication", unknown.ResultCode);
		}

		[Fact]
		public async Task ProjectCommandsAnswerOnlyForTheUsersProjects()
		{
			var user = await new IDClient(IDEndpoint).LoginAsync("anna@example.com", "anna-pass");

			var project = await Field(user.Auth, 101).GetProject3Async();
			// Project 103 is Bo's only project, so Anna's valid token still fails at the
			// permission check.
			var foreign = Assert.Throws<BaseClient.ServerException>(() => Field(user.Auth, 103).GetProjectConfiguration());

			Assert.Equal("Harbour House", project.Project.Name);
			Assert.Contains(CalbedexFieldModuleEnum.FileStore, project.Project.Modules);
			Assert.Equal("PermissionFail", foreign.ResultCode);
		}
	}
}
