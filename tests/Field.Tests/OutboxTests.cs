using System;
using System.Linq;
using FieldServer;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The outbox as a user meets it: tasks composed offline wait in More → Outbox (the More tab's
	/// badge counts them) and are sent when the phone is back online; Delete and Move to draft from
	/// the outbox; a send the server refuses stays with its error and the local notification.
	/// </summary>
	[Collection("server")]
	public class OutboxTests
	{
		readonly ServerFixture _server;

		public OutboxTests(ServerFixture server)
		{
			_server = server;
		}

		static HostSession LogInToHarbourHouse()
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.WaitFor("Cracked tile in lobby");
			return app;
		}

		static string NewTitle(string what) => what + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

		/// <summary>
		/// Composes a note for the electrician from the Home tab and sends it without a location.
		/// </summary>
		static string ComposeNote(HostSession app, string title)
		{
			app.Do("tap Home");
			app.WaitFor("Show all folders");
			app.Do("tap New registration");
			app.FillInTask("(N) Note", "Electrician", title, "Written offline.");
			Assert.Contains("-- alert No location", app.Do("tap Send"));
			return app.Do("tap Send without location");
		}

		bool OnServer(string title) => _server.Server.Store.TasksOf(101).Any(t => t.Title == title);

		[Fact]
		public void TaskComposedOfflineWaitsInTheOutboxAndIsSentOnline()
		{
			var title = NewTitle("Fix gutter");
			using (var app = LogInToHarbourHouse())
			{
				Assert.Contains("No internet connection", app.Do("offline"));
				var home = ComposeNote(app, title);
				Assert.Contains("More (local): 1", app.WaitFor("More (local): 1"));

				Assert.Contains("row: Outbox | 1 | ›", app.Do("tap More"));
				var outbox = app.Do("tap Outbox");
				Assert.StartsWith("== Outbox", outbox);
				Assert.Contains("row: # Tasks", outbox);
				Assert.Contains(title + " | Not sent", outbox);
				Assert.False(OnServer(title));

				// Tapping the row opens the task to edit it; it is still what was typed.
				app.Do("tap N " + title);
				Assert.Contains("row: Subject * | " + title, app.WaitFor("row: Subject *"));
				app.Do("back");
				if (app.Screen.Contains("-- alert"))
					app.Do("tap Save");
				app.WaitFor("== Outbox");

				app.Do("online");
				Assert.Contains("Outbox is empty", app.WaitFor("Outbox is empty"));
				for (var i = 0; i < 20 && !OnServer(title); i++)
					app.Do("show");
				var task = _server.Server.Store.TasksOf(101).Single(t => t.Title == title);
				Assert.Equal(2, task.TypeID);
				Assert.Equal(12, task.ResponsibleRoleID);
				Assert.Equal("Written offline.", task.Description);
				Assert.DoesNotContain("More (local):", app.Do("show"));
			}
		}

		[Fact]
		public void DeleteAndMoveToDraftTakeTasksOutOfTheOutbox()
		{
			var deleted = NewTitle("Delete me");
			var drafted = NewTitle("Draft me");
			using (var app = LogInToHarbourHouse())
			{
				app.Do("offline");
				ComposeNote(app, deleted);
				app.Do("tap More");
				var outbox = app.Do("tap Outbox");
				Assert.Contains(deleted + " | Not sent | button: ⋯", outbox);
				var sheet = app.Do("tap ⋯");
				Assert.Contains("button: Delete", sheet);
				Assert.Contains("button: Move to draft", sheet);
				Assert.Contains("Outbox is empty", app.Do("tap Delete"));

				// The More tab still shows the outbox.
				ComposeNote(app, drafted);
				app.Do("tap More");
				Assert.Contains(drafted + " | Not sent", app.WaitFor(drafted));
				app.Do("tap ⋯");
				Assert.Contains("Outbox is empty", app.Do("tap Move to draft"));

				// Back online nothing is sent: one was deleted, the other waits as a draft.
				app.Do("online");
				for (var i = 0; i < 5; i++)
					app.Do("show");
				Assert.Contains("Outbox is empty", app.Screen);
				Assert.False(OnServer(deleted));
				Assert.False(OnServer(drafted));
			}
		}

		[Fact]
		public void SendRefusedByTheServerStaysWithItsErrorAndANotification()
		{
			var title = NewTitle("Refused");
			var template = _server.Server.Store.TaskConfigurationOf(101).Templates.Single(t => t.TypeID == 2);
			using (var app = LogInToHarbourHouse())
			{
				try
				{
					app.Do("offline");
					ComposeNote(app, title);
					// The type is switched off on the server while the task waits in the outbox.
					template.IsActive = false;
					app.Do("online");
					var home = app.WaitFor("-- notification");
					Assert.Contains("-- notification Outbox: Failed to send registration", home);
					Assert.Contains("More (local): 1", home);

					app.Do("tap More");
					app.Do("tap Outbox");
					// Opening the outbox sends it again, and the server refuses it again.
					var outbox = app.WaitFor(title + " | Failed to send | Template not found");
					Assert.Contains(title + " | Failed to send | Template not found", outbox);
					Assert.DoesNotContain("-- notification", outbox);
					Assert.False(OnServer(title));

					// Pulled down, the outbox sends again, and now the server takes it.
					template.IsActive = true;
					app.Do("pull");
					Assert.Contains("Outbox is empty", app.WaitFor("Outbox is empty"));
					Assert.True(OnServer(title));
				}
				finally
				{
					template.IsActive = true;
				}
			}
		}

		/// <summary>
		/// The app ends mid-edit of a task; the next start offers it back: Recover reopens the
		/// editor with what was typed, Delete data discards it for good.
		/// </summary>
		[Fact]
		public void TaskLeftByTheAppsEndIsOfferedOnTheNextStart()
		{
			var title = NewTitle("Unsaved");
			string folder;
			using (var app = LogInToHarbourHouse())
			{
				folder = app.DataFolder;
				app.Do("tap New registration");
				Assert.Contains("row: Subject * | " + title, app.FillInTask("(N) Note", "Electrician", title, "Typed before the end."));
			}

			using (var app = new HostSession(folder))
			{
				var offer = app.WaitFor("-- alert Do you want to recover your task?");
				Assert.Contains("-- alert Do you want to recover your task?", offer);
				Assert.Contains("button: Recover", offer);
				Assert.Contains("button: Delete data", offer);
				app.Do("tap Recover");
				var editor = app.WaitFor("row: Subject *");
				Assert.StartsWith("== Note", editor);
				Assert.Contains("row: Subject * | " + title, editor);
				Assert.Contains("row: Responsible * | Electrician | Holm El", editor);
				Assert.Contains("Typed before the end.", editor);
			}

			using (var app = new HostSession(folder))
			{
				Assert.Contains("-- alert Do you want to recover your task?", app.WaitFor("-- alert Do you want to recover your task?"));
				var home = app.Do("tap Delete data");
				Assert.DoesNotContain("-- alert", home);
				Assert.DoesNotContain("== Note", home);
			}

			using (var app = new HostSession(folder))
			{
				var home = app.WaitFor("Cracked tile in lobby");
				for (var i = 0; i < 3; i++)
					home = app.Do("show");
				Assert.DoesNotContain("recover", home);
				Assert.False(OnServer(title));
			}
		}

		/// <summary>
		/// The app ends mid-edit of a new checklist; the next start offers it back and Recover
		/// reopens the editor with what was typed.
		/// </summary>
		[Fact]
		public void ChecklistLeftByTheAppsEndIsRecoveredOnTheNextStart()
		{
			var area = NewTitle("Slab");
			string folder;
			using (var app = LogInToHarbourHouse())
			{
				folder = app.DataFolder;
				app.Do("tap Forms");
				app.WaitFor("row: Concrete inspection");
				app.Do("tap Concrete inspection");
				app.WaitFor("toolbar: Plus");
				// The list's own Prepare for offline, with no checklist found, has nothing to download.
				app.Do("type Search nothing like this");
				Assert.Contains("No registrations selected", app.Do("tap Prepare for offline"));
				app.Do("tap Cancel");
				app.Do("tap Plus");
				app.WaitFor("row: Formwork clean");
				app.Do("type Area " + area);
				app.Do("tap Yes");
				Assert.Contains("entry [Remarks]: Typed before the end.", app.Do("type Remarks Typed before the end."));
			}

			using (var app = new HostSession(folder))
			{
				var offer = app.WaitFor("-- alert Do you want to recover your checklist?");
				Assert.Contains("-- alert Do you want to recover your checklist?", offer);
				Assert.Contains("button: Delete data", offer);
				app.Do("tap Recover");
				var editor = app.WaitFor("entry [Area]: " + area);
				Assert.StartsWith("== Concrete inspection", editor);
				Assert.Contains("entry [Area]: " + area, editor);
				Assert.Contains("button: Yes (chosen)", editor);
				Assert.Contains("entry [Remarks]: Typed before the end.", editor);
			}
		}

		/// <summary>
		/// The app ends mid-edit of an inspection plan registration, and on the next start mid-edit
		/// of a photo album; each following start offers it back and Recover reopens the editor with
		/// what was typed or added.
		/// </summary>
		[Fact]
		public void RegistrationAndPhotoAlbumLeftByTheAppsEndAreRecoveredOnTheNextStarts()
		{
			var comment = NewTitle("Spacing");
			var photo = System.IO.Path.Combine(AppContext.BaseDirectory, "files", "facade-photo.png");
			string folder;
			using (var app = LogInToHarbourHouse())
			{
				folder = app.DataFolder;
				app.Do("tap Inspection plans");
				app.WaitFor("Structure inspection plan");
				app.Do("tap Structure inspection plan");
				app.Do("tap 1.2 Rebar spacing");
				app.Do("tap Plus");
				Assert.Contains("entry [Comment]: " + comment, app.Do("type Comment " + comment));
			}

			string album;
			using (var app = new HostSession(folder))
			{
				Assert.Contains("-- alert Do you want to recover your registration?", app.WaitFor("-- alert Do you want to recover your registration?"));
				app.Do("tap Recover");
				var editor = app.WaitFor("entry [Comment]: " + comment);
				Assert.StartsWith("== Reinforcement", editor);
				Assert.Contains("row: 1.2 Rebar spacing", editor);

				// Closed without saving, it is not offered again; a photo album is begun instead.
				app.Do("tap Cancel");
				app.Do("tap Discard changes");
				app.Do("tap New registration");
				app.Do("tap Photo album");
				app.Do("tap New photo album");
				app.Do("pick " + photo);
				app.Do("tap More");
				album = app.Do("tap Add from photo library");
				Assert.Contains("1 photo", album);
			}

			using (var app = new HostSession(folder))
			{
				Assert.Contains("-- alert Do you want to recover your photo album?", app.WaitFor("-- alert Do you want to recover your photo album?"));
				app.Do("tap Recover");
				var recovered = app.WaitFor("1 photo");
				Assert.StartsWith(album.Split('\n')[0], recovered);
				Assert.Contains("1 photo", recovered);
			}
		}

		/// <summary>
		/// More → Prepare for offline: refused without a connection; online it stores the chosen
		/// task folders, checklists and a building's drawings, and offline a checklist, the dashboard, the
		/// inbox, a task's report and a drawing show what was stored, until "Clear offline content" empties the store.
		/// </summary>
		[Fact]
		public void PreparedForOfflineTheDashboardInboxReportAndChecklistShowOffline()
		{
			using (var app = LogInToHarbourHouse())
			{
				app.WaitFor("Show all folders");
				app.Do("tap Show all folders");
				app.WaitFor("row: Inbox | ");
				app.Do("back");
				app.Do("tap Forms");
				app.WaitFor("row: Concrete inspection");
				app.Do("tap More");
				app.Do("tap Prepare for offline");
				Assert.Contains("row: Tasks | Inbox | ›", app.WaitFor("row: Tasks | Inbox | ›"));
				Assert.Contains("Registrations made offline are sent when you are online again.", app.Screen);
				Assert.Contains("row: Concrete inspection (1) | switch: off", app.Do("tap Checklists"));
				app.Do("tap switch 1");
				Assert.Contains("row: Checklists | Concrete inspection | ›", app.Do("back"));
				app.Do("tap Drawings");
				app.WaitFor("Main building");
				app.Do("tap switch 1");
				Assert.Contains("row: Drawings | Main building | ›", app.Do("back"));

				app.Do("offline");
				var refused = app.Do("tap Download");
				Assert.Contains("-- alert No connection", refused);
				Assert.Contains("You cannot prepare for offline when you have no internet connection.", refused);
				app.Do("tap OK");
				app.Do("online");

				app.Do("tap Download");
				Assert.Contains("You can now use the app offline.", app.WaitFor("You can now use the app offline."));
				// The finished download closes the setup page too.
				Assert.StartsWith("== MorePage", app.Do("tap OK"));

				app.Do("offline");
				app.Do("tap Home");
				app.Do("tap Concrete inspection");
				app.Do("tap Completed");
				app.Do("tap CI-1");
				Assert.Contains("entry [Area]: Level 1 slab", app.WaitFor("entry [Area]: Level 1 slab"));
				app.Do("back");
				app.Do("back");
				var home = app.Do("back");
				Assert.Contains("No internet connection", home);
				Assert.Contains("Crane inspection on Thursday", home);
				var inbox = app.Do("tap Inbox (folder)");
				Assert.Contains("row: Cracked tile in lobby | D-1001", inbox);
				app.Do("tap Cracked tile in lobby");
				var report = app.WaitFor("Created by");
				Assert.StartsWith("== D-1001", report);
				Assert.Contains("Cracked tile in lobby", report);
				app.Do("tap Locations");
				app.Do("tap Select location");
				app.Do("tap Main building");
				app.Do("tap Level 1");
				Assert.Contains("room: 101 Lobby", app.Do("tap A-101 Plan level 1"));

				app.Do("tap More");
				app.Do("tap Prepare for offline");
				Assert.Contains("-- alert Are you sure you want to clear all offline data?", app.Do("tap Clear offline content"));
				app.Do("tap Clear");
				app.Do("back");
				app.Do("tap Home");
				app.Do("back");
				home = app.Do("back");
				Assert.DoesNotContain("Crane inspection on Thursday", home);
				Assert.Contains("No checklists", app.Do("tap Forms"));
			}
		}
	}
}
