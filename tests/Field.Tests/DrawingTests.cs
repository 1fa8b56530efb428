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

		[Fact]
		public void ATappedRoomListsItsRegistrationsAndOpensOne()
		{
			using (var app = new HostSession())
			{
				OpenTree(app);
				app.Do("tap Level 1");
				app.WaitFor("A-101 Plan level 1");
				app.Do("tap A-101 Plan level 1");
				app.WaitFor("sign: D-1002");
				app.Do("tap room 101 Lobby");
				// The room's counts come from the server's tasks placed in it.
				var sheet = app.WaitFor("1 task · 0 checklists");
				Assert.Contains("Rooms and zones\n101 Lobby", sheet);
				Assert.Contains("D-1002\nMissing handrail on stair B", sheet);
				app.Do("tap Missing handrail on stair B");
				var report = app.WaitFor("== D-1002");
				Assert.Contains("Handrail missing between floors 2 and 3.", report);
			}
		}

		[Fact]
		public void APhotoAlbumPointMadeInARoomIsSavedWithTheDrawingsLocation()
		{
			var photo = System.IO.Path.Combine(System.AppContext.BaseDirectory, "files", "facade-photo.png");
			using (var app = new HostSession())
			{
				OpenTree(app);
				app.Do("tap Level 1");
				app.WaitFor("A-101 Plan level 1");
				app.Do("tap A-101 Plan level 1");
				app.WaitFor("room: 102 Office");
				app.Do("tap room 102 Office");
				app.WaitFor("New registration");
				app.Do("tap New registration");
				app.WaitFor("button: Photo album");
				app.Do("tap Photo album");
				app.WaitFor("row: New photo album");
				app.Do("tap New photo album");
				app.WaitFor("No photos");
				app.Do("pick " + photo);
				app.Do("tap More");
				app.Do("tap Add from photo library");
				app.WaitFor("1 photo");
				app.Do("tap Save");
				Assert.Contains("sign: Office 102", app.WaitFor("sign: Office 102"));

				var clock = System.Diagnostics.Stopwatch.StartNew();
				while (_server.Server.Store.CapturePointsOf(101).All(p => p.Location?.RoomExternalID != "R-102") && clock.Elapsed < System.TimeSpan.FromMinutes(2))
					app.Do("show");
				var point = _server.Server.Store.CapturePointsOf(101).Single(p => p.Location?.RoomExternalID == "R-102");
				Assert.StartsWith("Office 102", point.Name);
				Assert.Equal("A-101", point.Location.DrawingExternalID);
				Assert.Single(point.Items);
			}
		}
	}
}
