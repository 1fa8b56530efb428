/*
 * Drives the host started with `--freebim` through the Users and More features tabs, the demo
 * login and sign-up. Every step is checked on screen and, where the server keeps a record, in the
 * store under `FreeBimLock`. Checks made by the client, such as a bad e-mail address or a missing
 * role or consent, must leave the store untouched. Checks made by the server, such as a duplicate
 * invitation or a known e-mail, must come back as alerts that carry the server's reason.
 */
using System.Linq;
using Field.Service;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// FreeBIM's Users tab (the project's users, inviting by e-mail) and its "More features" tab
	/// (the modules' features, a request for a module), through the host started as FreeBIM.
	/// </summary>
	[Collection("server")]
	public class FreeBimTests
	{
		readonly ServerFixture _server;

		public FreeBimTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void AnAdministratorInvitesAUserAndRequestsAModule()
		{
			var store = _server.Server.Store;
			// No data folder is given, and the extra argument starts the host in FreeBIM mode.
			using (var app = new HostSession(null, "--freebim"))
			{
				app.LogIn("local/frida@example.com", "frida-pass", "Garden Studio");
				app.Do("tap Users (local)");
				var users = app.WaitFor("row: Frida Nygaard");
				Assert.Contains("row: # Administrators\nrow: Frida Nygaard | Nygaard Tegnestue", users);

				// An address that isn't one is refused before anything is sent.
				app.Do("tap New");
				// The field is addressed by its placeholder text. An address without "@" is
				// refused on the client, so no invitation reaches the store.
				app.Do("type Enter email address... carl.example.com");
				Assert.Contains("-- alert Please enter a valid email address.", app.Do("tap Invite"));
				app.Do("tap OK");
				lock (store.FreeBimLock)
					Assert.DoesNotContain(store.FreeBimInvitations, i => i.Email == "carl.example.com");

				app.Do("tap New");
				app.Do("type Enter email address... carl@example.com");
				app.Do("tap Invite");
				Assert.Contains("row: # Users\nrow: Carl Dahl (invited) | Dahl VVS", app.WaitFor("row: # Users\nrow: Carl Dahl (invited) | Dahl VVS"));
				lock (store.FreeBimLock)
					Assert.Single(store.FreeBimInvitations, i => i.ProjectID == 106 && i.Email == "carl@example.com" && i.InvitedByUserID == 6 && i.UserID == 4);

				// The server refuses a second invitation of the same person and says why.
				app.Do("tap New");
				app.Do("type Enter email address... carl@example.com");
				app.Do("tap Invite");
				// The repeat passes the client's checks and is refused by the server, and the
				// alert carries the server's reason under its own title.
				Assert.Contains("-- alert Invitation failed\ncarl@example.com is already a user of the project", app.WaitFor("-- alert Invitation failed\ncarl@example.com is already a user of the project"));
				app.Do("tap OK");

				app.Do("tap More features (local)");
				var features = app.WaitFor("button: Request Design");
				// Each module shows its title and tagline, then its features as buttons, then its
				// request button.
				Assert.Contains("Design\nCoordinate the design\nbutton: Clash detection\nbutton: Model comments\nbutton: Request Design", features);
				Assert.Contains("-- popup UpgradeDetailPopupPage\nModel comments", app.Do("tap Model comments"));
				app.Do("back");

				// E-mail and phone come from the profile; role and consent are required.
				var form = app.Do("tap Request Design");
				Assert.Contains("row: Email * | entry [Email]: frida@example.com\nrow: Phone number * | entry [Phone number]: +45 2000 0006", form);
				// The role is checked before consent, so two failed sends are needed to see both
				// alerts.
				Assert.Contains("-- alert Please select your role in the company.", app.Do("tap Send"));
				app.Do("tap OK");
				app.Do("tap Role");
				Assert.Contains("row: Role * | Advisor", app.Do("tap Advisor"));
				Assert.Contains("-- alert Please accept that Calbedex may contact you by phone or email.", app.Do("tap Send"));
				app.Do("tap OK");
				// After the refused sends, no request for this user may be in the store.
				lock (store.FreeBimLock)
					Assert.DoesNotContain(store.FreeBimPromotionRequests, q => q.UserID == 6);
				// Turns on the consent switch; with role and consent set, the next send goes
				// through.
				app.Do("tap switch 1");
				app.Do("tap Send");
				Assert.Contains("-- alert Thank you\nWe will contact you soon.", app.WaitFor("-- alert Thank you\nWe will contact you soon."));
				lock (store.FreeBimLock)
				{
					var request = Assert.Single(store.FreeBimPromotionRequests, q => q.UserID == 6).Request;
					// A tuple compares all four stored fields in one assertion.
					Assert.Equal(("frida@example.com", "+45 2000 0006", APP_FreeBimPromotionRequestRoleEnum.Advisor, APP_FreeBimPromotionRequestModuleEnum.Design),
						(request.Email, request.Phone, request.UserRole, request.RequestedModule));
				}
			}
		}

		[Fact]
		public void TheDemoUserIsToldToCreateAProjectAndCannotInvite()
		{
			using (var app = new HostSession(null, "--freebim"))
			{
				// Only the endpoint prefix is typed, which is enough for the demo login.
				app.Do("type E-mail local/");
				app.Do("tap Try demo");
				app.WaitFor("row: Demo House");
				app.Do("tap Demo House");
				var users = app.Do("tap Users (local)");
				// The demo project shows this notice instead of a user list and offers no way to
				// invite.
				Assert.Contains("Thank you for trying Calbedex BIM Viewer\nThis is just a demo project, but you can add as many people as you want by creating your own free project.", users);
				Assert.DoesNotContain("toolbar: New", users);
				Assert.DoesNotContain("row: Demo User", users);
			}
		}

		[Fact]
		public void SignUpIsOnOnceALanguageIsPickedChecksTheEmailPasswordAndNetworkAndTakesANewEmail()
		{
			using (var app = new HostSession(null, "--freebim"))
			{
				// The endpoint typed in front of the e-mail is the one signed up at.
				app.Do("type E-mail local/");
				app.Do("tap Sign up");
				app.Do("type First name Frida");
				app.Do("type Last name Holm");
				app.Do("type Company Holm Byg");
				app.Do("type E-mail frida.holm");
				app.Do("type Password abcdefg1");
				// Sign up stays off until a language is picked, even with all fields filled.
				Assert.Contains("button: Sign up (off)", app.Do("tap Language"));
				Assert.Contains("picker [Language]: Danish\n", app.Do("tap Danish"));
				// The e-mail address is checked first, then the password, then the network, and
				// each failure needs OK before the next try.
				Assert.Contains("-- alert Please enter a valid email address.", app.Do("tap Sign up"));
				app.Do("tap OK");
				app.Do("type E-mail frida.holm@example.com");
				// An all-lower-case password of 8 characters is refused with this message, and the
				// same one with a capital letter passes.
				Assert.Contains("-- alert Password has to be at least 8 characters", app.Do("tap Sign up"));
				app.Do("tap OK");
				app.Do("type Password Abcdefg1");
				app.Do("offline");
				Assert.Contains("-- alert No internet connection available.", app.Do("tap Sign up"));
				app.Do("tap OK");

				// The service refuses the e-mail of a user it has and says why; it takes a new one.
				app.Do("online");
				app.Do("type E-mail frida@example.com");
				app.Do("tap Sign up");
				// The e-mail belongs to an existing user, so the service refuses it and the alert
				// shows the field and the service's reason.
				Assert.Contains("-- alert Email\nAn account with this e-mail address already exists", app.WaitFor("-- alert Email"));
				app.Do("tap OK");
				app.Do("type E-mail frida.holm@example.com");
				app.Do("tap Sign up");
				app.WaitFor("Thank you for signing up");
				lock (_server.Server.Store.FreeBimLock)
					Assert.Single(_server.Server.Store.FreeBimSignups, f => f["email"] == "frida.holm@example.com" && f["company"] == "Holm Byg" && f["password"] == "Abcdefg1");
				// Back to login carries the new address into the login's e-mail field.
				Assert.Contains("entry [E-mail]: frida.holm@example.com", app.Do("tap Back to login"));
			}
		}
	}
}
