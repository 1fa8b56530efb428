/*
 * Drives the app through a HostSession and asserts on the text of the screen it returns: screen
 * headings, rows, tabs, alerts and popups. Each session keeps its state in a data folder. A second
 * HostSession opened on the same folder acts as a restart, which lets the tests check what
 * survives a restart: the login, the last opened project, or nothing after logging out.
 */
using System;
using System.Linq;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The start, log in, choosing a project and logging out, through the host as a user does them.
	/// </summary>
	[Collection("server")]
	public class StartTests
	{
		/// <summary>
		/// Injected by the "server" collection, which these tests share with ServiceLayerTests, so
		/// xUnit does not run them concurrently.
		/// </summary>
		readonly ServerFixture _server;

		public StartTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void StartShowsLoginUntilLoggedInThenOpensTheLastProject()
		{
			string folder;
			using (var app = new HostSession())
			{
				// Kept so the second session below restarts on the same stored state.
				folder = app.DataFolder;
				Assert.StartsWith("== Log in", app.Screen);

				var projects = app.LogIn("local/anna@example.com", "anna-pass");
				Assert.Contains("row: Harbour House", projects);
				Assert.Contains("row: School Extension", projects);
				Assert.DoesNotContain("Ring Road Bridge", projects);

				// Each special row answers differently: the closed project shows an alert and then
				// a popup, the Owners Portal project shows its own alert, and the invitation asks
				// to accept it, where rejecting removes the row.
				Assert.Contains("-- alert Project has been closed", app.Do("tap Old Depot"));
				Assert.Contains("-- popup", app.Do("tap OK"));
				Assert.Contains("-- alert Owners Portal project", app.Do("tap Canal Park"));
				app.Do("tap OK");
				Assert.Contains("Do you accept the invitation to the project Mill Lofts?", app.Do("tap Mill Lofts"));
				Assert.DoesNotContain("Mill Lofts", app.Do("tap Reject"));
				Assert.Contains("tabs: [Home", app.Do("tap Harbour House"));
			}
			using (var app = new HostSession(folder))
			{
				// After the restart the app opens straight into the last project's tabs, with no
				// login, and Home is selected.
				Assert.Contains("tabs: [Home (local)] Locations (local) Box (local) More (local)", app.Screen);
				Assert.Contains("Harbour House", app.Do("tap More"));
				app.Do("tap Project");
				app.Do("tap Quay Offices");
				app.Do("tap Accept");
				// The switch after accepting is checked with WaitFor instead of the text returned
				// by the tap.
				Assert.Contains("row: Project | Quay Offices", app.WaitFor("row: Project | Quay Offices"));
				var projects = app.Do("tap Project");
				// Once the only pending invitation is accepted, the invitations heading disappears
				// from the list.
				Assert.DoesNotContain("# Invitations", projects);
				Assert.Contains("row: Quay Offices", projects);
			}
		}

		[Fact]
		public void LogInRefusesEmptyEmailUnknownEndpointAndWrongPassword()
		{
			using (var app = new HostSession())
			{
				Assert.Contains("Please enter your e-mail address.", app.Do("tap Log in"));
				// The part before the slash picks the endpoint; "nowhere" is not one, so the login
				// fails before any password check.
				Assert.Contains("Endpoint does not exist", app.LogIn("nowhere/anna@example.com", "anna-pass"));
				var refused = app.LogIn("local/anna@example.com", "bo-pass");
				Assert.Contains("Wrong e-mail or password.", refused);
				Assert.DoesNotContain("-- popup", refused);
			}
		}

		[Fact]
		public void MoreSwitchesProjectAndLogsOut()
		{
			// A small gen0 budget: the host collects garbage often, and the dialogs still show.
			Environment.SetEnvironmentVariable("DOTNET_GCgen0size", "0x100000");
			var started = new HostSession();
			Environment.SetEnvironmentVariable("DOTNET_GCgen0size", null);
			using (var app = started)
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap More");
				app.Do("tap Project");
				var switched = app.Do("tap School Extension");
				Assert.Contains("row: Project | School Extension", switched);
				// Only the tabs line is checked, because the Box tab must be missing for School
				// Extension.
				Assert.DoesNotContain("Box (local)", switched.Split('\n').First(l => l.StartsWith("tabs:")));

				// The first tap only asks for confirmation; the second tap confirms and returns to
				// the login screen.
				Assert.Contains("Are you sure you want to log out?", app.Do("tap Log out"));
				Assert.StartsWith("== Log in", app.Do("tap Log out"));
				// A restart on the same folder shows the login again, so logging out also cleared
				// the stored session.
				using (var restarted = new HostSession(app.DataFolder))
					Assert.StartsWith("== Log in", restarted.Screen);
			}
		}
	}
}
