/*
 * Drives the More tab in scripted host sessions and checks both the screens and the server's store
 * under `MoreLock`. Tests that change shared seed data — a user's name, company or language, the
 * profile settings, a group's members — put it back in `finally`. This matters because every test
 * in the "server" collection sees the same store. Offline refusals are checked on screen and by
 * confirming the store kept its values. The last server test calls the mobile client directly to
 * show the rules hold without the app's own checks.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalbedexID.ClientLib.Portable.Login;
using CalbedexShared.RPC;
using Field.Service;
using FieldServer;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The More tab through the host as a user reaches it: editing the profile, the contacts with
	/// their e-mail and phone, the groups and adding a member, and the offline refusals.
	/// </summary>
	[Collection("server")]
	public class MoreTests
	{
		readonly ServerFixture _server;

		public MoreTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Shortcut to the shared server's store.
		/// </summary>
		Store Store => _server.Server.Store;

		/// <summary>
		/// Logs in, opens More and waits for the profile row, so the caller starts on a loaded
		/// page.
		/// </summary>
		static HostSession OpenMore()
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap More");
			app.WaitFor("row: Anna Berg | anna@example.com");
			return app;
		}

		[Fact]
		public void EditedProfileIsSavedOnTheServerAndReadBack()
		{
			// The store's own user object is held so the test can check it after saving and reset
			// it afterwards.
			var anna = Store.Users.Single(u => u.UserID == 1);
			try
			{
				using (var app = OpenMore())
				{
					app.Do("tap Anna Berg");
					var profile = app.WaitFor("row: First name | entry [First name]: Anna");
					Assert.Contains("row: Company | entry [Company]: Nordbyg", profile);
					// The switch starts off, so one tap on "New tasks" must save `NewTaskEmail` as
					// true.
					Assert.Contains("row: New tasks | switch: off", profile);

					app.Do("type First name Annie");
					app.Do("type Company Nordbyg A/S");
					app.Do("tap New tasks");
					var more = app.Do("tap Save");
					// Saving returns to More, where the profile row shows the new first name.
					Assert.Contains("row: Annie Berg | anna@example.com", app.WaitFor("row: Annie Berg | anna@example.com"));

					lock (Store.MoreLock)
					{
						Assert.Equal("Annie", anna.FirstName);
						Assert.Equal("Nordbyg A/S", anna.Company);
						Assert.True(Store.ProfileSettings[1].NewTaskEmail);
					}

					app.Do("tap Annie Berg");
					var again = app.WaitFor("entry [First name]: Annie");
					Assert.Contains("row: Company | entry [Company]: Nordbyg A/S", again);
					Assert.Contains("row: New tasks | switch: on", again);
				}
			}
			finally
			{
				lock (Store.MoreLock)
				{
					anna.FirstName = "Anna";
					anna.Company = "Nordbyg";
					// Removing the entry restores the state with no saved settings for this user.
					Store.ProfileSettings.Remove(1);
				}
			}
		}

		[Fact]
		public void ProfileAsksAboutUnsavedChangesAndRefusesToSaveOffline()
		{
			using (var app = OpenMore())
			{
				app.Do("tap Anna Berg");
				app.WaitFor("entry [Phone]: +45 2000 0001");
				app.Do("type Phone 123");

				// Leaving with unsaved changes asks first, and Cancel stays on the page with the
				// typed value kept.
				Assert.Contains("-- alert Do you want to save the changes?", app.Do("back"));
				Assert.Contains("entry [Phone]: 123", app.Do("tap Cancel"));

				app.Do("offline");
				Assert.Contains("-- alert No connection\nYou must be online to save.", app.Do("tap Save"));
				app.Do("tap OK");

				app.Do("back");
				// Discarding returns to More without sending, so the server still has the old
				// phone number.
				Assert.StartsWith("== MorePage", app.Do("tap Discard changes"));
				lock (Store.MoreLock)
					Assert.Equal("+45 2000 0001", Store.Users.Single(u => u.UserID == 1).Phone);

				// Offline the profile never loads, so Save stays off.
				Assert.Contains("toolbar: Save (off)", app.Do("tap Anna Berg"));
			}
		}

		[Fact]
		public void AChangedLanguageReloadsTheTabsInIt()
		{
			var anna = Store.Users.Single(u => u.UserID == 1);
			try
			{
				using (var app = OpenMore())
				{
					app.Do("tap Anna Berg");
					app.WaitFor("row: Language | English");
					app.Do("tap Language");
					// The picker's choice shows on the row before Save. Saving reloads the tabs in
					// Danish and stores "da".
					Assert.Contains("row: Language | Danish", app.Do("tap Danish"));
					app.Do("tap Save");
					Assert.Contains("tabs: Hjem (local) Lokationer (local) Box (local) [Mere (local)]", app.WaitFor("tabs: Hjem (local) Lokationer (local) Box (local) [Mere (local)]"));
					lock (Store.MoreLock)
						Assert.Equal("da", anna.Language);
				}
			}
			finally
			{
				lock (Store.MoreLock)
					anna.Language = "en";
			}
		}

		/// <summary>
		/// Only a super admin (as the ID service says at sign-in) sees Super Admin in More.
		/// </summary>
		[Fact]
		public void ASuperAdminTurnsOnDoubleTextInSuperAdmin()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/eva@example.com", "eva-pass", "Harbour House");
				app.Do("tap More");
				app.WaitFor("row: Super Admin");
				Assert.Contains("row: Show double text | switch: off", app.Do("tap Super Admin"));
				// The switch needs a reload, and after "Reload pages" the tab titles show their
				// text twice.
				Assert.Contains("-- alert A reload is required", app.Do("tap Show double text"));
				app.Do("tap Reload pages");
				Assert.Contains("tabs: Home Home (local)", app.WaitFor("tabs: Home Home (local)"));
			}
		}

		[Fact]
		public void ContactsAreSearchedAndOpenMailAndDialer()
		{
			using (var app = OpenMore())
			{
				app.Do("tap Contacts");
				var contacts = app.WaitFor("row: Eva Lund");
				Assert.Contains("row: Anna Berg | Nordbyg", contacts);
				Assert.Contains("row: Carl Dahl (invited) | Dahl VVS", contacts);
				Assert.Contains("row: Eva Lund | Lund Arkitekter", contacts);
				// A user who is not in the project is not among the contacts.
				Assert.DoesNotContain("Bo Holm", contacts);

				// Filtering is live; typing an empty query afterwards brings the full list back.
				var found = app.Do("type Search eva");
				Assert.Contains("row: Eva Lund", found);
				Assert.DoesNotContain("Carl Dahl", found);
				app.Do("type Search ");

				var card = app.Do("tap Carl Dahl (invited)");
				Assert.Contains("-- popup AddressBookUserPage", card);
				Assert.Contains("(invited)", card);
				// An opened link is the last line of the returned screen.
				Assert.EndsWith("-- opened mailto:carl@example.com", app.Do("tap E-mail"));
				Assert.EndsWith("-- opened tel:+45 2000 0004", app.Do("tap Phone"));
			}
		}

		[Fact]
		public void GroupMemberIsAddedUnlessTheServerSaysALicenceIsRequired()
		{
			// The store's group object is held so its members can be checked and reset.
			var group = Store.Groups.Single(g => g.ID == 601);
			try
			{
				using (var app = OpenMore())
				{
					app.Do("tap Groups");
					var groups = app.WaitFor("row: Site management");
					Assert.Contains("row: Plumbing", groups);

					var plumbing = app.Do("tap Plumbing");
					Assert.Contains("row: Carl Dahl (invited) | Dahl VVS", plumbing);
					// In this group the user may only look: the invited member is listed and there
					// is no Add.
					Assert.DoesNotContain("toolbar: Add", plumbing);
					app.Do("back");

					var site = app.Do("tap Site management");
					Assert.Contains("toolbar: Add", site);
					Assert.DoesNotContain("Carl Dahl", site);

					app.Do("tap Add");
					app.WaitFor("row: Eva Lund");
					// The server answers that a licence is required, the alert shows it, and the
					// member is not added.
					Assert.Contains("-- alert License required", app.Do("tap Eva Lund"));
					app.Do("tap OK");
					lock (Store.MoreLock)
						Assert.DoesNotContain(5, group.UserIDs);

					var added = app.Do("tap Carl Dahl");
					Assert.StartsWith("== Site management", added);
					Assert.Contains("row: Carl Dahl (invited) | Dahl VVS", added);
					lock (Store.MoreLock)
						Assert.Contains(4, group.UserIDs);
				}
			}
			finally
			{
				lock (Store.MoreLock)
					group.UserIDs.RemoveAll(id => id != 1);
			}
		}

		[Fact]
		public void DiagnosticDataIsSentFromTheProfileRowsLongPressAndAboutShowsTheApp()
		{
			// The app collects the outbox files below its data folder's parent: a folder of its own.
			var data = Path.Combine(Directory.CreateTempSubdirectory("field-more-").FullName, "data");
			Directory.CreateDirectory(data);
			using (var app = new HostSession(data))
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap More");
				app.WaitFor("row: Anna Berg | anna@example.com");

				// `Screen` reads the current screen without acting; an ordinary user has no Super
				// Admin row.
				Assert.DoesNotContain("Super Admin", app.Screen);
				var about = app.Do("tap About");
				Assert.Contains("-- alert About\nVersion: ", about);
				app.Do("tap OK");
				Assert.Contains("-- opened https://help.example.com/field/videos", app.Do("tap Help"));

				// A long press on the profile row offers sending diagnostic data.
				Assert.Contains("button: Send diagnostic data", app.Do("hold Anna Berg"));
				app.Do("tap Send diagnostic data");
				Assert.Contains("Diagnostic data was successfully sent", app.WaitFor("Diagnostic data was successfully sent"));
				app.Do("tap OK");

				lock (Store.MoreLock)
				{
					// Sent files are keyed by the user's e-mail and a space, then a path. The text
					// file and the outbox database must sit under the same path.
					var sent = Store.DiagnosticFiles.Where(f => f.Key.StartsWith("anna@example.com ")).ToList();
					var text = sent.Single(f => f.Key.EndsWith("/Diagnostic_data.txt"));
					Assert.Contains("User e-mail: anna@example.com", Encoding.UTF8.GetString(text.Value));
					Assert.Contains(sent, f => f.Key == text.Key.Replace("Diagnostic_data.txt", "Outbox.db3") && f.Value.Length > 0);
				}
			}
		}

		/// <summary>
		/// The server's own rules, asked as the app's client asks: only a group's admins add
		/// members, only project users are added, and a profile keeps a name and a known language.
		/// </summary>
		[Fact]
		public async Task ServerRefusesWhatItsRulesDontAllow()
		{
			var user = await new IDClient("http://localhost:54799/id/service.aspx").LoginAsync("anna@example.com", "anna-pass");
			var field = new FieldServiceMobileClient(new BasicRequestInfo { Session = new SessionRequest { Auth = user.Auth } }, 101,
				"http://localhost:54799/EntryPoints/Mobile/FieldServiceMobile.aspx");

			// `AddGroupUser` takes a user and a group. In group 602 this user may not add, so the
			// server gives PermissionFail; the two calls below fail input checks.
			Assert.Equal("PermissionFail", Assert.Throws<BaseClient.ServerException>(() => field.AddGroupUser(5, 602)).ResultCode);
			Assert.Equal("InvalidUserInput", Assert.Throws<BaseClient.ServerException>(() => field.AddGroupUser(2, 601)).ResultCode);
			Assert.Equal("InvalidUserInput", Assert.Throws<BaseClient.ServerException>(() => field.AddGroupUser(4, 603)).ResultCode);

			var profile = field.GetUserProfile().Value;
			// A second fetch gives an independent copy, so the blank names and the unknown
			// language are each refused on their own.
			var nameless = field.GetUserProfile().Value;
			nameless.FirstName = nameless.LastName = " ";
			Assert.Equal("InvalidUserInput", Assert.Throws<BaseClient.ServerException>(() => field.CommitUserProfile(nameless)).ResultCode);
			profile.Language = "xx";
			Assert.Equal("InvalidUserInput", Assert.Throws<BaseClient.ServerException>(() => field.CommitUserProfile(profile)).ResultCode);
			lock (Store.MoreLock)
			{
				Assert.Equal("Anna", Store.Users.Single(u => u.UserID == 1).FirstName);
				// Nothing refused may have reached the store: the name is unchanged, and the group
				// still has only user 1.
				Assert.Equal(new[] { 1 }, Store.Groups.Single(g => g.ID == 601).UserIDs);
			}
		}

		[Fact]
		public void ContactsGroupsAndDiagnosticsAreRefusedOffline()
		{
			using (var app = OpenMore())
			{
				app.Do("offline");
				// Offline, Contacts and Groups show a notice instead of loading, and each needs
				// back to return to More.
				Assert.Contains("No internet connection", app.Do("tap Contacts"));
				app.Do("back");
				Assert.Contains("No internet connection", app.Do("tap Groups"));
				app.Do("back");

				app.Do("hold Anna Berg");
				// Sending diagnostic data needs the network and is refused with its own alert.
				Assert.Contains("-- alert No connection\nYou must be online to send diagnostic data.", app.Do("tap Send diagnostic data"));
			}
		}
	}
}
