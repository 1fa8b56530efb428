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

		[Fact]
		public void ALinkAtStartAsksToLogInAndOpensTheTaskInItsProjectAfterLogin()
		{
			using (var app = new HostSession(null, "--link", "calbedex:opentask/1006/102"))
			{
				Assert.Contains("-- alert Log in\nYou must log in before the task can be opened.", app.WaitFor("-- alert Log in\nYou must log in before the task can be opened."));
				app.Do("tap OK");
				app.LogIn("local/anna@example.com", "anna-pass");
				var task = app.WaitFor("== D-1006");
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
				app.WaitFor("== CI-2");
				Assert.Contains("Level 3 slab", app.WaitFor("Level 3 slab"));

				// A notification's link to another project's task: that project opens, the checklist goes.
				app.Do("link " + Field.Models.AppLink.NotificationDataScheme_Android + ":opentask/1006/102");
				Assert.StartsWith("== D-1006", app.WaitFor("== D-1006"));
				Assert.StartsWith("== Home (local)\ntabs: [Home (local)] Locations (local) More (local)", app.Do("tap OK"));

				// A file (by its upload) opens over the Locations tab of its project.
				app.Do("link calbedex:openasset/3/101");
				Assert.StartsWith("== Facade east.png", app.WaitFor("== Facade east.png"));
				Assert.Contains("tabs: Home (local) [Locations (local)] Box (local) More (local)", app.Do("tap Close"));

				app.Do("link calbedex:openpref/101");
				Assert.Contains("row: First name | entry [First name]: Anna", app.WaitFor("row: First name | entry [First name]: Anna"));
				app.Do("back");
				// In the background the link waits; it opens when the app comes back.
				app.Do("sleep");
				Assert.Contains("-- the app is in the background", app.Do("link calbedex:openoutbox/101"));
				Assert.Contains("Outbox is empty", app.Do("resume"));

				// An unparsable link, or one without its project, does nothing.
				Assert.StartsWith("== Outbox", app.Do("link calbedex:opentask/x/101"));
				Assert.StartsWith("== Outbox", app.Do("link calbedex:opentask/1006"));
			}
		}

		[Fact]
		public void PushNotificationsOpenTheirAnnouncementAndActivity()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.WaitFor("Formwork level 2 slab");
				app.Do("push action=open_announcement project_id=101 announcement_id=1001");
				Assert.Contains("-- popup Crane inspection on Thursday", app.WaitFor("-- popup Crane inspection on Thursday"));
				app.Do("tap Close");
				app.Do("push action=open_activity project_id=101 activity_id=2002");
				Assert.Contains("Pour and finish the level 2 slab.", app.WaitFor("Pour and finish the level 2 slab."));
			}
		}
	}
}
