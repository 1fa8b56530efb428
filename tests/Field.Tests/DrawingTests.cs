using System.Linq;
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


		static void OpenTree(HostSession app)
		{
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap Locations");
			app.WaitFor("Select location");
			app.Do("tap Select location");
			app.WaitFor("row: Main building");
			app.Do("tap Main building");
			app.WaitFor("row: Level 2");
		}

		[Fact]
		public void ADrawingShowsItsNameRoomsLinksAndMarkups()
		{
			using (var app = new HostSession())
			{
				OpenTree(app);
				app.Do("tap Level 1");
				app.WaitFor("A-101 Plan level 1");
				app.Do("tap A-101 Plan level 1");
				var screen = app.WaitFor("room: 102 Office");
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
				app.WaitFor("A-201 Plan level 2");
				app.Do("tap A-201 Plan level 2");
				var screen = app.WaitFor("room: 201 Meeting room");
				Assert.Contains("drawing: A-201 Plan level 2", screen);
				Assert.DoesNotContain("room: 101 Lobby", screen);
				Assert.Contains("Level 2", screen);
			}
		}
	}
}
