using System.Threading;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// App links as Android's intent hands them to the app (the host's --link argument and link
	/// command): before login, and to each page they open, across projects.
	/// </summary>
	[Collection("server")]
	public class AppLinkTests
	{
		static string WaitFor(HostSession app, string text)
		{
			for (var i = 0; i < 20 && !app.Screen.Contains(text); i++)
			{
				Thread.Sleep(250);
				app.Do("show");
			}
			return app.Screen;
		}

		[Fact]
		public void ALinkAtStartAsksToLogInAndOpensTheTaskInItsProjectAfterLogin()
		{
			using (var app = new HostSession(null, "--link", "calbedex:opentask/1006/102"))
			{
				Assert.Contains("-- alert Log in\nYou must log in before the task can be opened.", WaitFor(app, "-- alert Log in"));
				app.Do("tap OK");
				app.LogIn("local/anna@example.com", "anna-pass");
				var task = WaitFor(app, "== D-1006");
				Assert.StartsWith("== D-1006", task);
				Assert.Contains("toolbar: OK", task);
				var home = app.Do("tap OK");
				Assert.StartsWith("== Home (local)\ntabs: [Home (local)] Locations (local) More (local)", home);
			}
		}

		[Fact]
		public void LinksOpenTheirPagesAcrossProjects()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("link calbedex:openchecklist/5002/101");
				Assert.Contains("Level 3 slab", WaitFor(app, "== CI-2"));

				// A notification's link to another project's task: that project opens, the checklist goes.
				app.Do("link " + Field.Models.AppLink.NotificationDataScheme_Android + ":opentask/1006/102");
				Assert.StartsWith("== D-1006", WaitFor(app, "== D-1006"));
				Assert.StartsWith("== Home (local)\ntabs: [Home (local)] Locations (local) More (local)", app.Do("tap OK"));

				// A file (by its upload) opens over the Locations tab of its project.
				app.Do("link calbedex:openasset/3/101");
				Assert.StartsWith("== Facade east.png", WaitFor(app, "== Facade east.png"));
				Assert.Contains("tabs: Home (local) [Locations (local)] Box (local) More (local)", app.Do("tap Close"));

				app.Do("link calbedex:openpref/101");
				Assert.Contains("row: First name | entry [First name]: Anna", WaitFor(app, "== Settings"));
				app.Do("back");
				app.Do("link calbedex:openoutbox/101");
				Assert.Contains("Outbox is empty", WaitFor(app, "== Outbox"));

				// An unparsable link does nothing.
				Assert.StartsWith("== Outbox", app.Do("link calbedex:opentask/x/101"));
			}
		}
	}
}
