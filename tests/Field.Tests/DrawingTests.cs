using System.Linq;
using System.Threading;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The Locations tab: choosing a building, level and drawing through the breadcrumb, and what
	/// the drawing then shows (its name, rooms, links, markups), through the host as a user does it.
	/// </summary>
	[Collection("server")]
	public class DrawingTests
	{
		readonly ServerFixture _server;

		public DrawingTests(ServerFixture server)
		{
			_server = server;
		}

		static string WaitFor(HostSession app, string text)
		{
			for (var i = 0; i < 20 && !app.Screen.Contains(text); i++)
			{
				Thread.Sleep(250);
				app.Do("show");
			}
			return app.Screen;
		}

		static void OpenTree(HostSession app)
		{
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap Locations");
			WaitFor(app, "Select location");
			app.Do("tap Select location");
			WaitFor(app, "row: Main building");
			app.Do("tap Main building");
			WaitFor(app, "row: Level 2");
		}

		[Fact]
		public void ADrawingShowsItsNameRoomsLinksAndMarkups()
		{
			using (var app = new HostSession())
			{
				OpenTree(app);
				app.Do("tap Level 1");
				WaitFor(app, "A-101 Plan level 1");
				app.Do("tap A-101 Plan level 1");
				var screen = WaitFor(app, "room: 102 Office");
				Assert.Contains("drawing: A-101 Plan level 1", screen);
				Assert.Contains("room: 101 Lobby", screen);
				Assert.Contains("markup: Cloud Check door width", screen);
				Assert.Contains("link: ", screen);
				var site = _server.Server.Store.Bim.SiteOfRights(5101);
				Assert.Equal(2, site.Buildings.Single().Levels.Single(l => l.ExternalID == "L1").Rooms.Count);
			}
		}

		[Fact]
		public void TheBreadcrumbChoosesAnotherLevelsDrawing()
		{
			using (var app = new HostSession())
			{
				OpenTree(app);
				app.Do("tap Level 2");
				WaitFor(app, "A-201 Plan level 2");
				app.Do("tap A-201 Plan level 2");
				var screen = WaitFor(app, "room: 201 Meeting room");
				Assert.Contains("drawing: A-201 Plan level 2", screen);
				Assert.DoesNotContain("room: 101 Lobby", screen);
				Assert.Contains("Level 2", screen);
			}
		}
	}
}
