/*
 * Drives a host session through the inspection and test plan screens and asserts on the screen
 * text each step returns, then checks what the server's store kept after a save. Each UI test logs
 * in through the shared server fixture and moves by tapping visible labels. Where a save must
 * reach the server, the test re-renders with show until the store holds the row or a time limit
 * passes. Two tests skip the UI and call the mobile service client directly: one seeds a
 * registration for a second account to view as a PDF, the other hits the server's refusals and its
 * per-zone counts. All tests share project 101, so rows are found by a unique comment or guid
 * rather than by totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FieldServer;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// Inspection and test plans through the host as a user reaches them: the dashboard's cards, the
	/// plans of a type, a plan's items, an item's registrations, and composing a registration.
	/// </summary>
	[Collection("server")]
	public class ControlPlanTests
	{
		/// <summary>
		/// Fixture shared by the "server" collection; its Store is read directly to see what the
		/// server kept.
		/// </summary>
		readonly ServerFixture _server;

		public ControlPlanTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Every plan test starts here. Waiting for the Inspection plans card means the dashboard
		/// has loaded before the first tap.
		/// </summary>
		static HostSession LogInToHarbourHouse()
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.WaitFor("Inspection plans");
			return app;
		}

		[Fact]
		public void PlansOfEachTypeShowTheirGroupsAndItems()
		{
			using (var app = LogInToHarbourHouse())
			{
				app.Do("tap Inspection plans");
				// Waiting for the last plan, not just the header, lets the list finish loading.
				// Only inspection plans are listed, so the old plan and the test plan must be
				// absent.
				var plans = app.WaitFor("Facade inspection plan");
				Assert.StartsWith("== Inspection plans", plans);
				// Rows starting with "#" are group headers. Plain rows are plans, or items
				// numbered within their group.
				Assert.Contains("row: # Concrete works", plans);
				Assert.Contains("row: Structure inspection plan", plans);
				Assert.DoesNotContain("Old inspection plan", plans);
				Assert.DoesNotContain("Installations test plan", plans);

				var plan = app.Do("tap Structure inspection plan");
				Assert.StartsWith("== Structure inspection plan", plan);
				Assert.Contains("row: # Reinforcement", plan);
				Assert.Contains("row: 1.2 Rebar spacing", plan);
				Assert.Contains("row: # Casting", plan);
				Assert.Contains("row: 2.2 Curing", plan);

				app.Do("tap 1.1 Rebar cover");
				// The item page loads its registrations after it opens, so the test waits for one
				// of them before asserting.
				var item = app.WaitFor("row: IP-5012 1.1 Rebar cover");
				Assert.StartsWith("== 1.1", item);
				Assert.Contains("toolbar: Plus", item);
				// A registration row shows its creator and comment after the bar.
				Assert.Contains("row: IP-5011 1.1 Rebar cover | Bo Holm · Cover 40 mm in the pit", item);

				// The filter's zones come from the project's zone layers; the list keeps the registrations in them.
				app.Do("tap Filter");
				// Opening Zone returns the zone choices. After Level 0 is picked, the first OK
				// closes the zone picker and the second applies the filter.
				Assert.Contains("row: Level 0", app.Do("tap Zone"));
				app.Do("tap Level 0");
				app.Do("tap OK");
				var filtered = app.Do("tap OK");
				Assert.Contains("row: IP-5011 1.1 Rebar cover", filtered);
				Assert.DoesNotContain("IP-5012", filtered);
				// The footer gives the count and the active zone: of the two rows shown above,
				// only IP-5011 is in Level 0, so the count is 1.
				Assert.Contains("1 registration\n(Level 0)", filtered);

				// Three backs unwind the item, the plan and the plan list, so the dashboard's Test
				// plans card can be tapped.
				app.Do("back");
				app.Do("back");
				app.Do("back");
				app.Do("tap Test plans");
				var tests = app.WaitFor("Installations test plan");
				Assert.StartsWith("== Test plans", tests);
				Assert.Contains("row: # Plumbing", tests);
				// The test plan list leaves out inspection plans, just as the inspection list left
				// out the test plan.
				Assert.DoesNotContain("Structure inspection plan", tests);
				Assert.Contains("row: 1.1 Pressure test supply lines", app.Do("tap Installations test plan"));
			}
		}

		/// <summary>
		/// From a point in a zone of a drawing, the plan's items show their completion in that zone
		/// (the server counts the item's zones and the registrations in them); a registration made
		/// there fills the item's ring.
		/// </summary>
		[Fact]
		public void ItemsShowTheirCompletionInTheZoneOfARegistrationMadeThere()
		{
			using (var app = LogInToHarbourHouse())
			{
				app.Do("tap Locations");
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
				// Below the rooms, in the zone "Level 1" of the zone layer "Levels".
				app.Do("tap point 12, 10");
				app.WaitFor("New registration");
				app.Do("tap New registration");
				app.Do("tap Inspection plans");
				app.Do("tap Structure inspection plan");
				// Waiting for the last item's donut means every completion value has loaded. 1.1
				// shows "-" rather than a percentage, while the other items start at 0%.
				var plan = app.WaitFor("row: 2.2 Curing | donut:");
				Assert.Contains("row: 1.1 Rebar cover | donut: -", plan);
				Assert.Contains("row: 1.3 Slab rebar | donut: 0%", plan);
				Assert.Contains("row: 2.1 Concrete casting | donut: 0%", plan);

				app.Do("tap 1.3 Slab rebar");
				app.Do("tap New check");
				app.Do("type Comment Slab rebar checked in level 1");
				app.Do("tap Save");
				// Polls for up to two minutes, re-rendering each time, until the comment appears
				// in the store.
				var clock = System.Diagnostics.Stopwatch.StartNew();
				while (!_server.Server.Store.RegistrationsOf(101).Any(x => x.Comment == "Slab rebar checked in level 1") && clock.Elapsed < TimeSpan.FromMinutes(2))
					app.Do("show");
				var stored = _server.Server.Store.RegistrationsOf(101).Single(x => x.Comment == "Slab rebar checked in level 1");
				// The point 12, 10 lies in zone Level 1 of layer Levels, so the stored zones are
				// exactly that one name.
				Assert.Equal(new[] { "Level 1" }, stored.Zones);

				// A new check at the same point, its type chosen again: the item is complete in the zone.
				app.Do("tap point 12, 10");
				app.WaitFor("Create");
				app.Do("tap Create");
				app.Do("tap Reinforcement");
				// Choosing Reinforcement, the group of 1.3, reopens the plan from the same
				// location. 1.3 is now at 100% while 2.1 stays at 0%.
				plan = app.WaitFor("row: 1.3 Slab rebar | donut: 100%");
				Assert.Contains("row: 1.3 Slab rebar | donut: 100%", plan);
				Assert.Contains("row: 2.1 Concrete casting | donut: 0%", plan);

				// So with the Facade plan, whose item 1.2 has a checklist type: the check made next
				// is in the zone too.
				app.Do("tap < Structure inspection plan");
				app.Do("tap Facade inspection plan");
				Assert.Contains("row: 1.1 Window fixing | donut: 0%", app.WaitFor("row: 1.1 Window fixing | donut:"));
				app.Do("tap 1.1 Window fixing");
				app.Do("tap New check");
				app.Do("type Comment Window fixing checked in level 1");
				app.Do("tap Save");
				app.Do("tap point 12, 10");
				app.WaitFor("Create");
				app.Do("tap Create");
				app.Do("tap Windows");
				// 1.1 reaching 100% after choosing Windows shows the check just saved was placed
				// in Level 1 as well.
				Assert.Contains("row: 1.1 Window fixing | donut: 100%", app.WaitFor("row: 1.1 Window fixing | donut: 100%"));
			}
		}

		[Fact]
		public void RegistrationNeedsPhotoOrCommentAndAnInspectionPointAsksForLocationAndIsStored()
		{
			using (var app = LogInToHarbourHouse())
			{
				app.Do("tap Inspection plans");
				app.WaitFor("Structure inspection plan");
				app.Do("tap Structure inspection plan");
				app.Do("tap 1.2 Rebar spacing");
				// Plus is the item page's toolbar action. The compose page is titled with the
				// item's group and already holds the item.
				var compose = app.Do("tap Plus");
				Assert.StartsWith("== Reinforcement", compose);
				Assert.Contains("row: 1.2 Rebar spacing", compose);

				// Neither photo nor comment: refused.
				Assert.Contains("-- alert Photo or comment is required", app.Do("tap Save"));
				app.Do("tap OK");

				// No inspection point: refused.
				app.Do("type Comment Spacing 150 mm checked on axis B");
				// The picked file is what the photo library step takes. Add or remove then toggles
				// 1.2 off, so the save has no inspection point.
				app.Do("pick " + System.IO.Path.Combine(AppContext.BaseDirectory, "files", "facade-photo.png"));
				app.Do("tap Add photo");
				app.Do("tap Photo library");
				app.Do("tap Add or remove");
				app.Do("tap 1.2 Rebar spacing");
				app.Do("tap OK");
				Assert.Contains("-- alert No inspection points", app.Do("tap Save"));
				app.Do("tap OK");
				// Toggling 1.2 back on restores the single inspection point, so the next save gets
				// past that check.
				app.Do("tap Add or remove");
				app.Do("tap 1.2 Rebar spacing");
				app.Do("tap OK");

				// No location: asked first; cancel keeps the page.
				app.Do("tap Save");
				Assert.Contains("-- alert No location", app.WaitFor("-- alert No location"));
				Assert.StartsWith("== Reinforcement", app.Do("tap Cancel"));
				// Nothing reached the store after Cancel: the location question comes before
				// anything is sent.
				Assert.Empty(_server.Server.Store.RegistrationsOf(101).Where(x => x.Comment == "Spacing 150 mm checked on axis B"));

				app.Do("tap Save");
				// Saving without a location returns to the item's page, titled with its number.
				var list = app.Do("tap Save without location");
				Assert.StartsWith("== 1.2", list);

				StoredRegistration stored = null;
				// Polls up to 50 times at 100 ms, about five seconds in all. The match also
				// requires the photo to be attached.
				for (var i = 0; i < 50 && stored == null; i++)
				{
					Thread.Sleep(100);
					app.Do("show");
					stored = _server.Server.Store.RegistrationsOf(101).FirstOrDefault(x => x.Comment == "Spacing 150 mm checked on axis B" && x.Photos.Count > 0);
				}
				Assert.NotNull(stored);
				// Checks the stored plan, checklist type and item ids. The creator is the
				// logged-in account's display name, and the location stays null as chosen.
				Assert.Equal(201, stored.ControlPlanID);
				Assert.Equal(9101, stored.ChecklistTypeID);
				Assert.Equal(new[] { 2012 }, stored.ItemIDs);
				Assert.Equal("Anna Berg", stored.CreatedBy);
				Assert.Null(stored.Location);
				Assert.Single(stored.Photos);
				// The row query for checklist type 9101 must list the same registration, with the
				// item's title and id, so the list and the stored record agree.
				var row = _server.Server.Store.ControlPlanRegistrationRows(101, new[] { 9101 }.ToList()).Single(x => x.ID == stored.ID);
				Assert.Contains("1.2 Rebar spacing", row.Title);
				Assert.Equal(new[] { 2012 }, row.ControlPlanItemIDs);
			}
		}

		/// <summary>
		/// A user of the project who can't make registrations on its plans (a reader in the seed)
		/// gets a registration as the print service's PDF instead of the editor.
		/// </summary>
		[Fact]
		public async System.Threading.Tasks.Task AUserWithoutCreateRightsGetsTheRegistrationAsPdf()
		{
			// A random six-character suffix keeps the comment unique in the shared store, so
			// Single finds exactly this registration.
			var comment = "Spacing read " + Guid.NewGuid().ToString("N").Substring(0, 6);
			// The registration is seeded through the identity and mobile service clients rather
			// than the UI, under the first account, in project 101.
			var anna = await new CalbedexID.ClientLib.Portable.Login.IDClient("http://localhost:54799/id/service.aspx").LoginAsync("anna@example.com", "anna-pass");
			var field = new Field.Service.FieldServiceMobileClient(new Field.Service.BasicRequestInfo { Session = new Field.Service.SessionRequest { Auth = anna.Auth } }, 101,
				"http://localhost:54799/EntryPoints/Mobile/FieldServiceMobile.aspx");
			field.CommitControlPlanRegistration(new Field.Service.APP_PostControlPlanRegistration { Guid = Guid.NewGuid().ToString(), ItemIDs = new List<int> { 2012 }, ControlPlanID = 201, Comment = comment, Photos = new List<Field.Service.PostImage>() });
			// Builds the row label the way the item page renders it: "IP-", then the stored ID,
			// then the item number and title.
			var row = "IP-" + _server.Server.Store.RegistrationsOf(101).Single(x => x.Comment == comment).ID + " 1.2 Rebar spacing";

			using (var app = new HostSession())
			{
				// Logs in as another seeded account. Its item page must lack the Plus action, and
				// tapping a row opens a viewer instead.
				app.LogIn("local/eva@example.com", "eva-pass", "Harbour House");
				app.WaitFor("Inspection plans");
				app.Do("tap Inspection plans");
				app.WaitFor("Structure inspection plan");
				app.Do("tap Structure inspection plan");
				app.Do("tap 1.2 Rebar spacing");
				Assert.DoesNotContain("toolbar: Plus", app.WaitFor("row: " + row));
				app.Do("tap " + row);
				// "1 pages" appears once the viewer has rendered the document.
				var pdf = app.WaitFor("1 pages");
				Assert.StartsWith("== " + row, pdf);
				// ReportPdfs is read under TaskLock. Latin1 decoding turns the PDF bytes into a
				// string, so the row with its plan name (two spaces apart) and the comment can be
				// searched for.
				lock (_server.Server.Store.TaskLock)
					Assert.Contains(_server.Server.Store.ReportPdfs.Values, p => System.Text.Encoding.Latin1.GetString(p).Contains(row + "  Structure inspection plan")
						&& System.Text.Encoding.Latin1.GetString(p).Contains("Comment: " + comment));
			}
		}

		[Fact]
		public void PhotoAlbumIsRefusedWithoutPhotosLocationOrNameAndWithANameOver50Characters()
		{
			// Writes the embedded image bytes to a temp file, which the camera step later reads by
			// path.
			var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "controlplan-test-photo.png");
			System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
			// Count taken before the run. It must be unchanged at the end, since every save
			// attempt here is refused.
			var pointsBefore = _server.Server.Store.CapturePointsOf(101).Count;
			using (var app = LogInToHarbourHouse())
			{
				app.Do("tap New registration");
				app.Do("tap Photo album");
				var album = app.Do("tap New photo album");
				Assert.Contains("No photos", album);

				Assert.Contains("-- alert No photos", app.Do("tap Save"));
				app.Do("tap OK");

				app.Do("tap Add");
				// Sets the file the camera takes. Take photo and Done both report the single
				// photo.
				app.Do("type Photo file " + photo);
				Assert.Contains("1 photo", app.Do("tap Take photo"));
				Assert.Contains("1 photo", app.Do("tap Done"));

				// The checks run in order: photos, then location, then name. Each alert shows that
				// the checks before it passed.
				Assert.Contains("-- alert Location is required", app.Do("tap Save"));
				app.Do("tap OK");

				// A room chosen on a drawing gives the location; then the name is checked.
				app.Do("tap More");
				app.Do("tap Change location");
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 102 Office");
				app.Do("tap room 102 Office");
				app.WaitFor("Choose");
				app.Do("tap Choose");
				app.Do("tap More");
				app.Do("tap Rename");
				// Typing an empty name clears the name the room supplied, so the name check is
				// reached.
				app.Do("type Location name ");
				app.Do("tap OK");
				Assert.Contains("-- alert Name is required", app.Do("tap Save"));
				app.Do("tap OK");

				app.Do("tap More");
				app.Do("tap Rename");
				// 51 characters is one more than the 50-character limit the server also enforces.
				app.Do("type Location name " + new string('x', 51));
				app.Do("tap OK");
				Assert.Contains("-- alert Name is too long", app.Do("tap Save"));
				app.Do("tap OK");
				Assert.Equal(pointsBefore, _server.Server.Store.CapturePointsOf(101).Count);
			}
		}

		[Fact]
		public void A360PhotoTakenInARoomAndOneQuickAddedFromItsDrawingCalloutAreStoredWithThePoint()
		{
			var photo = System.IO.Path.Combine(AppContext.BaseDirectory, "files", "facade-photo.png");
			using (var app = LogInToHarbourHouse())
			{
				app.Do("tap Locations");
				app.OpenDrawing("Level 1", "A-101 Plan level 1", "room: 101 Lobby");
				app.Do("tap room 101 Lobby");
				app.WaitFor("New registration");
				app.Do("tap New registration");
				app.WaitFor("button: 360 photo");
				app.Do("tap 360 photo");
				app.WaitFor("row: New 360 photo");
				app.Do("tap New 360 photo");
				app.WaitFor("No 360 photos");

				// The 360 camera takes the picked file.
				app.Do("pick " + photo);
				// "1 of 1" confirms the capture holds one 360 photo before the save.
				Assert.Contains("1 of 1", app.Do("tap Add"));
				app.Do("tap Save");
				// The pin's sign names the point after the room, "Lobby 101", followed by
				// something in parentheses.
				app.WaitFor("sign: Lobby 101 (");
				// Re-queries the store on each call so polling sees new points. It matches by room
				// R-101 and a 360 item, and SingleOrDefault throws if two such points exist.
				StoredCapturePoint Point() => _server.Server.Store.CapturePointsOf(101).SingleOrDefault(p => p.Location?.RoomExternalID == "R-101" && p.Items.Any(i => i.Type == Field.Service.CaptureTypeEnum.Image360));
				var clock = System.Diagnostics.Stopwatch.StartNew();
				// The same clock runs on into the later poll, which therefore allows up to four
				// minutes from this start.
				while (Point() == null && clock.Elapsed < TimeSpan.FromMinutes(2))
					app.Do("show");
				Assert.Equal("Lobby 101", Point().Name);

				// The point's callout on the drawing adds a 360 photo to it.
				app.Do("tap pin Lobby 101");
				app.WaitFor("360 photos");
				app.Do("pick " + photo);
				var preview = app.Do("tap Add");
				Assert.StartsWith("== 360 photo", preview);
				// Use photo returns to the drawing page; the second photo is then polled for in
				// the store.
				Assert.StartsWith("== DrawingPage", app.Do("tap Use photo"));
				while (Point().Items.Count < 2 && clock.Elapsed < TimeSpan.FromMinutes(4))
					app.Do("show");
				// Both 360 photos sit on the same point rather than a new one, and the point keeps
				// drawing A-101.
				Assert.Equal(2, Point().Items.Count(i => i.Type == Field.Service.CaptureTypeEnum.Image360));
				Assert.Equal("A-101", Point().Location.DrawingExternalID);

				app.Do("tap pin Lobby 101");
				app.WaitFor("360 photos");
				app.Do("tap Lobby 101");
				// Opening the point shows the viewer at the second of its two photos.
				Assert.Contains("360° photo: ", app.WaitFor("2 of 2"));
			}
		}

		/// <summary>
		/// The server's side of the save checks: what a capture point and a registration need, what
		/// is kept, and how registrations count in the items' extents per zone.
		/// </summary>
		[Fact]
		public async System.Threading.Tasks.Task ServerChecksAndKeepsCapturePointsAndCountsRegistrations()
		{
			// Calls the mobile service directly, so the server's own checks run without the app's
			// checks in front of them.
			var user = await new CalbedexID.ClientLib.Portable.Login.IDClient("http://localhost:54799/id/service.aspx").LoginAsync("anna@example.com", "anna-pass");
			var field = new Field.Service.FieldServiceMobileClient(new Field.Service.BasicRequestInfo { Session = new Field.Service.SessionRequest { Auth = user.Auth } }, 101,
				"http://localhost:54799/EntryPoints/Mobile/FieldServiceMobile.aspx");
			// A location at the drawing's centre (U and V of 0.5) in zone Level 1 of layer Levels.
			// It is reused for the point and the registration.
			var location = new Field.Service.PostLocation { DrawingID = 1, MapU = 0.5, MapV = 0.5,
				LocationZones = new List<Field.Service.ZoneLayerAndZone> { new Field.Service.ZoneLayerAndZone { ZoneLayerName = "Levels", ZoneName = "Level 1" } } };
			var item = new Field.Service.APP_PostCaptureItem { Guid = Guid.NewGuid().ToString(), Type = Field.Service.CaptureTypeEnum.Photo, ImageBytes = new byte[] { 1, 2, 3 } };
			// Each call makes a fresh guid with LocationChanged set, so every attempt is posted as
			// a new point.
			Field.Service.APP_PostCaptureLocationPoint Point(string name, Field.Service.PostLocation at, params Field.Service.APP_PostCaptureItem[] items) =>
				new Field.Service.APP_PostCaptureLocationPoint { Guid = Guid.NewGuid().ToString(), Name = name, Location = at, Items = items.ToList(), LocationChanged = true };
			// A refusal comes back as the server's error, with its message.
			string Refused(Func<object> send) => Assert.Throws<CalbedexShared.RPC.BaseClient.ServerException>(send).Message;

			// Each refusal isolates one rule: no items, a null location, a blank name (a single
			// space counts as blank), and a 51-character name. After these, a valid post succeeds.
			Assert.Equal("Add at least one photo", Refused(() => field.CommitCaptureLocationPoint(Point("Stair B", location))));
			Assert.Equal("The location point has no location", Refused(() => field.CommitCaptureLocationPoint(Point("Stair B", null, item))));
			Assert.Equal("The location point has no name", Refused(() => field.CommitCaptureLocationPoint(Point(" ", location, item))));
			Assert.Equal("The name is longer than 50 characters", Refused(() => field.CommitCaptureLocationPoint(Point(new string('x', 51), location, item))));
			Assert.Equal(Field.Service.RemoteResponseExecutionResultEnum.Success, field.CommitCaptureLocationPoint(Point("Stair B", location, item)).Result);

			// The listed compact item carries the zone names the server resolved from the posted
			// location.
			var listed = field.GetCaptureCompactItems().Value.Single(p => p.Name == "Stair B");
			Assert.Equal(new[] { "Level 1" }, listed.Location.Zones);
			var point = field.GetCaptureLocationPoint(listed.ID).Value;
			Assert.Equal(item.Guid, point.Items.Single().Guid);

			// Plan 211 with item 2111 but no photo and no comment fails the content check first.
			var registration = new Field.Service.APP_PostControlPlanRegistration { Guid = Guid.NewGuid().ToString(), ItemIDs = new List<int> { 2111 }, ControlPlanID = 211, Photos = new List<Field.Service.PostImage>() };
			Assert.Equal("Add a photo or a comment", Refused(() => field.CommitControlPlanRegistration(registration)));
			registration.Comment = "Held 10 bar for 30 min";
			registration.ItemIDs = new List<int>();
			Assert.Equal("Select at least one inspection point", Refused(() => field.CommitControlPlanRegistration(registration)));
			registration.ItemIDs = new List<int> { 2011 };
			// Item 2011 is refused as not found under plan 211.
			Assert.Equal("Inspection point not found", Refused(() => field.CommitControlPlanRegistration(registration)));
			registration.ItemIDs = new List<int> { 2111 };
			registration.Location = location;
			registration.LocationAction = Field.Service.PostActionEnum.Save;
			Assert.Equal(Field.Service.RemoteResponseExecutionResultEnum.Success, field.CommitControlPlanRegistration(registration).Result);

			// Extents for test-plan items 2111 and 2112 over Level 1 and Level 2. For 2111, two
			// planned zones split into 1 closed and 1 open (2 = 1 + 1); 2112 has nothing planned.
			var extent = field.GetControlPlanItemsExtents(new List<int> { 2111, 2112 }, Field.Service.ControlPlanTypeEnum.TestPlan, new List<string> { "Level 1", "Level 2" }).Value.ItemExtents;
			Assert.Equal((2, 1, 1), extent.Where(e => e.ControlPlanItemID == 2111).Select(e => (e.PlannedCount, e.ClosedCount, e.OpenCount)).Single());
			Assert.Equal(0, extent.Single(e => e.ControlPlanItemID == 2112).PlannedCount);
			var stored = _server.Server.Store.RegistrationsOf(101).Single(x => x.Guid == registration.Guid);
			// Reading back by the stored ID returns the comment as it was posted.
			Assert.Equal("Held 10 bar for 30 min", field.GetControlPlanRegistrations(new List<int> { stored.ID }).Value.Single().PostData.Comment);
		}
	}
}
