/*
 * Drives the Locations tab through the host session over the seeded building: opening drawings,
 * following drawing links, measuring, choosing through the breadcrumb, scanning QR codes, tapping
 * rooms and their landing pages, saving photo album points and loading the 3D model. Drawing
 * content renders as prefixed lines such as "room:", "link:", "markup:" and "sign:", which the
 * asserts match. When a save must reach the server, the test polls the store. Content the server
 * supplies is compared with the store's seed: site rights, BIM models and report PDFs.
 */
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

		/// <summary>
		/// The common start for the drawing tests: log in and open Locations, after which the
		/// caller opens a drawing.
		/// </summary>
		static void OpenLocations(HostSession app)
		{
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap Locations");
		}

		[Fact]
		public void ADrawingShowsItsNameRoomsLinksAndMarkups()
		{
			// Kept so a second session can start on the first session's local data.
			string folder;
			using (var app = new HostSession())
			{
				folder = app.DataFolder;
				OpenLocations(app);
				var screen = app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
				Assert.Contains("drawing: A-101 Plan level 1", screen);
				Assert.Contains("room: 101 Lobby", screen);
				Assert.Contains("markup: Cloud Check door width", screen);
				// A link's label ends with its position. A tap at 18.5, 6.5, just inside it,
				// offers the link.
				Assert.Contains("link: A-201 Plan level 2 (18, 6)", screen);
				var site = _server.Server.Store.Bim.SiteOfRights(5101);
				// The site seen with rights 5101 has two rooms on level L1, matching the rooms
				// drawn.
				Assert.Equal(2, site.Buildings.Single().Levels.Single(l => l.ExternalID == "L1").Rooms.Count);
				// The link opens the drawing it leads to.
				app.Do("tap point 18.5, 6.5");
				app.WaitFor("Drawing links");
				app.Do("tap A-201 Plan level 2");
				Assert.Contains("room: 201 Meeting room", app.WaitFor("drawing: A-201 Plan level 2"));
			}

			// The next start shows the last drawing again, the one the link opened.
			using (var app = new HostSession(folder))
			{
				app.Do("tap Locations");
				Assert.Contains("drawing: A-201 Plan level 2", app.WaitFor("room: 201 Meeting room"));
			}
		}

		[Fact]
		public void MeasuringOnADrawingShowsDistancesAndTheAreaOnItsScale()
		{
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
				app.Do("tap More.png");
				app.Do("tap Measure");
				// The corners of 101 Lobby, a room of 10 by 8 metres on the drawing (80 m² on the server).
				app.Do("tap point 0, 0");
				// From 0,0 to 10,0 reads 10.00 m, labelled at the midpoint (5, 0).
				Assert.Contains("sign: 10.00 m (5, 0)", app.Do("tap point 10, 0"));
				app.Do("tap point 10, 8");
				var screen = app.Do("tap point 0, 8");
				// The side from 10,0 to 10,8 reads 8.00 m at (10, 4). Closing the shape at 0,8
				// gives 10 × 8 = 80.00 m².
				Assert.Contains("sign: 8.00 m (10, 4)", screen);
				Assert.Contains("sign: 80.00 m² ", screen);
			}
		}

		[Fact]
		public void TheBreadcrumbChoosesAnotherLevelsDrawing()
		{
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.Do("tap Select location");
				app.WaitFor("row: Main building");
				app.Do("tap Main building");
				// A search that finds nothing leaves the tree to the next search.
				app.Do("type Search X-999");
				app.Do("type Search A-201");
				app.WaitFor("A-201 Plan level 2");
				app.Do("tap A-201 Plan level 2");
				var screen = app.WaitFor("room: 201 Meeting room");
				Assert.Contains("drawing: A-201 Plan level 2", screen);
				Assert.DoesNotContain("room: 101 Lobby", screen);
				Assert.Contains("Level 2", screen);
			}
		}

		/// <summary>
		/// Opens the scanner, types the code and returns the screen after Scan.
		/// </summary>
		static string Scan(HostSession app, string code)
		{
			app.Do("tap Scan QR code");
			app.Do("type QR code " + code);
			return app.Do("tap Scan");
		}

		[Fact]
		public void AScannedDrawingSaysWhetherItIsUpToDateAndOpensTheLatest()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap More (local)");
				// A drawing's QR code links to the version it was printed from.
				Scan(app, "http://localhost:54799/qr/drawing/8");
				// Drawing 8's code is the current version, so Show latest is not offered.
				var popup = app.WaitFor("This drawing is up to date.");
				Assert.Contains("Up-to-date\nA-101 Plan level 1.pdf", popup);
				Assert.DoesNotContain("Show latest", popup);
				app.Do("tap Close");
				Scan(app, "http://localhost:54799/qr/drawing/1");
				// Drawing 1's code is an older version. Show latest opens version 2.
				Assert.Contains("Expired\nSite plan level 1.pdf", app.WaitFor("There is an update for this drawing."));
				app.Do("tap Show latest");
				Assert.Contains("Version\n2", app.WaitFor("Revised after the fire review."));
				app.Do("tap Close");

				// A newer version in a project the user is not in, a room of another project, a code of no known kind.
				Scan(app, "http://localhost:54799/qr/drawing/1101");
				app.WaitFor("B-001 Bridge deck.pdf");
				Assert.Contains("-- alert This drawing is in a project that you do not have access to.", app.Do("tap Show latest"));
				app.Do("tap OK");
				app.Do("tap Close");
				// This room code is refused with the wrong-project alert.
				Scan(app, "LandingPage|?103|?Room|?8101|?R-101|?101 Lobby");
				Assert.Contains("You are not in the project that the QR code belongs to.", app.WaitFor("-- alert Wrong project"));
				app.Do("tap OK");
				Assert.Contains("This QR code is not recognized.", Scan(app, "LandingPage|?101|?Asset2D|?8"));

				// An element's code opens its landing page, with the element's properties from the building's model.
				app.Do("type QR code LandingPage|?101|?Element3D|?8101|?2Slab9pQR3YZsU6f7gK0cC|?Floor slab: Level 2");
				app.Do("tap Scan");
				app.WaitFor("row: Properties");
				app.Do("tap Properties");
				Assert.Contains("-- popup ElementInfoPage\nrow: IfcGUID | 2Slab9pQR3YZsU6f7gK0cC\nrow: Type | IfcSlab\nrow: Concrete | C30/37\nrow: Level | Level 2",
					app.WaitFor("row: Level | Level 2"));
			}
		}

		[Fact]
		public void ATappedRoomListsItsRegistrationsAndOpensOne()
		{
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "sign: D-1002");
				app.Do("tap room 101 Lobby");
				// The room's counts come from the server's tasks placed in it.
				var sheet = app.WaitFor("1 task · 0 checklists");
				Assert.Contains("Rooms and zones\n101 Lobby", sheet);
				Assert.Contains("D-1002\nMissing handrail on stair B", sheet);
				app.Do("tap Missing handrail on stair B");
				var report = app.WaitFor("== D-1002");
				Assert.Contains("Handrail missing between floors 2 and 3.", report);

				// A room in a zone offers the zone's landing page; its plan's item with a checklist type
				// lists the planned checklist there, which opens as a new checklist of the plan.
				app.Do("back");
				app.Do("tap room 102 Office");
				// Room 102 lies in the Office wing area, which is offered as a landing page.
				app.WaitFor("Office wing\nAreas");
				app.Do("tap Office wing");
				Assert.StartsWith("== Office wing", app.WaitFor("row: # Inspection plans\nrow: Facade inspection plan"));
				app.Do("tap Facade inspection plan");
				app.Do("tap 1.2 Sill check");
				// Planned (1) counts the checklist planned for the item there. CI-3 opens as a new
				// checklist of the Facade plan.
				app.WaitFor("button: Planned (1)");
				app.Do("tap Planned");
				app.WaitFor("row: CI-3");
				app.Do("tap CI-3");
				Assert.Contains("Inspection plan:\nFacade inspection plan", app.WaitFor("row: Formwork clean *"));
			}
		}

		[Fact]
		public void ARoomsLandingPageListsItsRegistrationsAndPrintsItsBuildingPartButNotOffline()
		{
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "sign: D-1002");
				app.Do("tap room 101 Lobby");
				app.WaitFor("1 task · 0 checklists");
				app.Do("tap 101 Lobby");
				// The count comes from the server's tasks placed in the room, the building part from its seed.
				var landing = app.WaitFor("row: Lobby fit-out");
				Assert.StartsWith("== 101 Lobby", landing);
				Assert.Contains("row: # Registrations\nrow: Tasks | 1\nrow: # Building parts\nrow: Lobby fit-out", landing);
				app.Do("tap Tasks");
				Assert.Contains("row: Missing handrail on stair B | D-1002", app.WaitFor("row: Missing handrail on stair B | D-1002"));
				app.Do("back");
				app.WaitFor("row: Lobby fit-out");
				app.Do("tap Lobby fit-out");
				Assert.StartsWith("== Lobby fit-out", app.WaitFor("1 pages"));
				var store = _server.Server.Store;
				lock (store.TaskLock)
					Assert.Contains(store.ReportPdfs.Values, pdf => System.Text.Encoding.Latin1.GetString(pdf).Contains("(Floor: 80 m2 porcelain tiles) Tj"));

				app.Do("back");
				app.Do("tap OK");
				// Offline, the room's landing page shows the no-connection notice and no
				// registration counts.
				app.Do("offline");
				app.Do("tap room 101 Lobby");
				app.WaitFor("Rooms and zones\n101 Lobby");
				var offline = app.Do("tap 101 Lobby");
				Assert.StartsWith("== 101 Lobby\ntoolbar: OK\nNo internet connection", offline);
				Assert.DoesNotContain("row: Tasks | 1", offline);
			}
		}

		[Fact]
		public void APhotoAlbumPointMadeInARoomIsSavedWithTheDrawingsLocation()
		{
			var photo = System.IO.Path.Combine(System.AppContext.BaseDirectory, "files", "facade-photo.png");
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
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
				// Polls for up to two minutes, until a point placed in room R-102 reaches the
				// store.
				while (_server.Server.Store.CapturePointsOf(101).All(p => p.Location?.RoomExternalID != "R-102") && clock.Elapsed < System.TimeSpan.FromMinutes(2))
					app.Do("show");
				var point = _server.Server.Store.CapturePointsOf(101).Single(p => p.Location?.RoomExternalID == "R-102");
				// The name is matched by its prefix only.
				Assert.StartsWith("Office 102", point.Name);
				Assert.Equal("A-101", point.Location.DrawingExternalID);
				Assert.Single(point.Items);
			}
		}

		[Fact]
		public void TheModelLoadsTheServersElementsAndAnElementsInfoShowsItsProperties()
		{
			// The door element from the seeded model of building 8101 gives the rows the info
			// popup must show.
			var door = _server.Server.Store.BimModels.Single(m => m.BuildingBaseID == 8101).Elements.Single(e => e.Name == "Single door: D-1");
			using (var app = new HostSession())
			{
				OpenLocations(app);
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
				// Offline, the model download is refused; back online, it is offered and loads all
				// three elements.
				app.Do("offline");
				app.Do("tap ThreeD");
				Assert.Contains("-- alert No connection\nYou must be online to download the model.", app.WaitFor("You must be online to download the model."));
				app.Do("tap OK");
				app.Do("online");
				app.Do("tap ThreeD");
				app.WaitFor("-- alert Download model");
				app.Do("tap Download");
				var model = app.WaitFor("element: Floor slab: Level 2");
				Assert.Contains("3D model: 3 of 3 elements shown\nelement: Basic Wall: Exterior 300\nelement: Single door: D-1\nelement: Floor slab: Level 2", model);
				app.Do("tap element Single door: D-1");
				app.WaitFor("element 2 selected");
				app.Do("tap Info");
				// The info rows list native properties, then properties, then references, each as
				// key and value, in that order.
				var rows = door.NativesProperties.Concat(door.Properties).Concat(door.References).Select(p => "row: " + p.Key + " | " + p.Value);
				Assert.Contains("-- popup ElementInfoPage\n" + string.Join("\n", rows), app.WaitFor(rows.Last()));
			}
		}
	}
}
