using System;
using System.Linq;
using FieldServer;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// Tasks through the host as a user reaches them: the dashboard's inbox card, the folders and
	/// their lists, composing and sending a task, and the checks that stop a send.
	/// </summary>
	[Collection("server")]
	public class TaskTests
	{
		readonly ServerFixture _server;

		public TaskTests(ServerFixture server)
		{
			_server = server;
		}

		static HostSession LogInToHarbourHouse()
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			return app;
		}

		[Fact]
		public void InboxCardAndFoldersListTheUsersTasks()
		{
			using (var app = LogInToHarbourHouse())
			{
				var home = app.WaitFor("Cracked tile in lobby");
				Assert.Contains("Check fire door closer", home);
				Assert.DoesNotContain("Paint touch-up in corridor", home);

				app.WaitFor("Updated");
				var inbox = app.Do("tap Inbox (folder)");
				// Until the folders are in, the card says so; the user opens the folders (which
				// loads them again) and taps again.
				for (var i = 0; i < 20 && !inbox.Contains("== Inbox"); i++)
				{
					if (inbox.Contains("-- alert"))
						app.Do("tap OK");
					app.Do("tap Show all folders");
					app.WaitFor("row: Inbox |");
					app.Do("back");
					inbox = app.Do("tap Inbox (folder)");
				}
				Assert.Contains("== Inbox", inbox);
				inbox = app.WaitFor("row: Cracked tile in lobby | D-1001");
				Assert.Contains("row: Cracked tile in lobby | D-1001", inbox);
				Assert.Contains("row: Check fire door closer | N-1003", inbox);
				Assert.DoesNotContain("Missing handrail on stair B", inbox);

				app.Do("back");
				app.Do("tap Show all folders");
				// The folder counts as many tasks as the inbox lists (other tests may add to it).
				var count = inbox.Split('\n').Single(l => l.EndsWith(" tasks")).Split(' ')[0];
				var folders = app.WaitFor("row: Inbox | " + count + " | ›");
				Assert.Contains("row: Inbox | " + count + " | ›", folders);
				Assert.Contains("row: Closed | ", folders);
				app.Do("tap All");
				Assert.DoesNotContain("Gutter leaks at gym", app.WaitFor("row: Cracked tile in lobby"));
				app.Do("back");
				app.Do("tap Ongoing");
				var ongoing = app.WaitFor("row: Missing handrail on stair B | D-1002");
				Assert.Contains("row: Missing handrail on stair B | D-1002", ongoing);
				Assert.Contains("row: Loose socket in room 204 | D-1005", ongoing);
			}
		}

		[Fact]
		public void InboxIsFilteredByTypeAndASavedFilterListsItsTasks()
		{
			using (var app = LogInToHarbourHouse())
			{
				app.WaitFor("Show all folders");
				app.Do("tap Show all folders");
				app.WaitFor("row: Saved filters");
				app.Do("tap Inbox");
				app.WaitFor("row: Cracked tile in lobby");
				app.Do("tap Filter");
				app.Do("tap Task types");
				// Switches: All task types, then (D) Defect, (IR) Inspection remark, (N) Note, ...
				app.Do("tap switch");
				Assert.Contains("row: (N) Note | switch: on", app.Do("tap switch 4"));
				app.Do("back");
				// With no folder chosen (New, Rejected, Reported ready all off), Accept stays off.
				app.Do("tap switch 1");
				app.Do("tap switch 2");
				var filter = app.Do("tap switch 3");
				Assert.Contains("row: Task types | Note | ›", filter);
				Assert.Contains("toolbar: OK (off)", filter);
				Assert.DoesNotContain("toolbar: OK (off)", app.Do("tap switch 3"));
				app.Do("tap OK");
				var list = app.WaitFor("row: Check fire door closer | N-1003");
				Assert.DoesNotContain("Cracked tile in lobby", list);

				app.Do("back");
				Assert.Contains("row: Notes", app.Do("tap Saved filters"));
				app.Do("tap Notes");
				var notes = app.WaitFor("row: Check fire door closer | N-1003");
				Assert.StartsWith("== Notes", notes);
				Assert.DoesNotContain("Cracked tile in lobby", notes);
			}
		}

		[Fact]
		public void ComposedTaskIsSentToTheServerAndListed()
		{
			var title = "Replace lamp " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var photo = System.IO.Path.Combine(AppContext.BaseDirectory, "files", "facade-photo.png");
			using (var app = LogInToHarbourHouse())
			{
				app.WaitFor("Cracked tile in lobby");
				Assert.Contains("row: (N) Note", app.Do("tap New registration"));
				app.Do("tap (N) Note");
				app.Do("pick " + photo);
				app.Do("tap Add photo");
				Assert.Contains("row: Photos | facade-photo.png", app.Do("tap Photo library"));
				Assert.Contains("row: Electrician | Holm El", app.Do("tap Responsible *"));
				app.Do("tap Electrician | ⋯");
				app.Do("tap Show details");
				Assert.Contains("row: Bo Holm | Responsible", app.WaitFor("Bo Holm"));
				app.Do("back");
				app.Do("tap Electrician");
				app.Do("tap Subject *");
				app.Do("type Subject " + title);
				app.Do("tap Use \"" + title + "\"");
				app.Do("type Deadline 2030-01-15");
				var compose = app.Do("type Description The lamp on level 2 flickers.");
				Assert.Contains("row: Subject * | " + title, compose);
				Assert.Contains("row: Responsible * | Electrician | Holm El", compose);
				Assert.Contains("-- alert No location", app.Do("tap Send"));
				app.Do("tap Send without location");

				StoredTask task = null;
				for (var i = 0; i < 20 && (task = _server.Server.Store.TasksOf(101).FirstOrDefault(t => t.Title == title)) == null; i++)
					app.Do("show");
				Assert.NotNull(task);
				Assert.Equal(2, task.TypeID);
				Assert.Equal(12, task.ResponsibleRoleID);
				Assert.Equal(1, task.CreatedByUserID);
				Assert.Equal("The lamp on level 2 flickers.", task.Description);
				Assert.Equal(new DateTime(2030, 1, 15), task.Deadline);
				// The photo went into an upload slot before the commit named it.
				var attachment = Assert.Single(task.Attachments);
				Assert.Equal("Photo 1.png", attachment.FileName);
				lock (_server.Server.Store.TaskLock)
					Assert.Equal(System.IO.File.ReadAllBytes(photo), _server.Server.Store.UploadSlots[attachment.SlotGuid]);

				// A create-and-close type asks for its action on sending; Assign creates the task and hands it on.
				app.WaitFor("Show all folders");
				app.Do("tap New registration");
				app.FillInTask("(D) Defect", "Electrician", "Socket " + title, "The socket is loose.");
				Assert.Contains("button: Approved followup", app.Do("tap Send"));
				app.Do("tap Assign");
				app.Do("tap Send without location");
				StoredTask defect = null;
				for (var i = 0; i < 20 && (defect = _server.Server.Store.TasksOf(101).FirstOrDefault(t => t.Title == "Socket " + title)) == null; i++)
					app.Do("show");
				Assert.Equal(12, defect?.ResponsibleRoleID);

				app.WaitFor("Show all folders");
				app.Do("tap Show all folders");
				Assert.Contains("row: " + title + " | N-" + task.TaskID, app.Do("tap Ongoing"));
				Assert.Contains("row: Socket " + title + " | D-" + defect.TaskID, app.Screen);
				app.Do("tap " + title);
				Assert.Contains("Deadline\n2030-01-15", app.WaitFor("Photo 1.png"));
			}
		}

		[Fact]
		public void ComposeChecksStopTheSendWithTheirMessage()
		{
			var longTitle = new string('x', 101);
			using (var app = LogInToHarbourHouse())
			{
				app.WaitFor("Cracked tile in lobby");
				app.Do("tap New registration");
				app.Do("tap (IR) Inspection remark");
				var missing = app.Do("tap Send");
				Assert.Contains("-- alert Missing fields", missing);
				foreach (var field in new[] { "Responsible", "Subject", "Location", "Deadline", "Description", "Trade" })
					Assert.Contains("• " + field, missing);
				app.Do("tap OK");

				app.Do("tap Subject *");
				app.Do("type Subject " + longTitle);
				app.Do("tap Use \"" + longTitle + "\"");
				Assert.Contains("-- alert Title too long", app.Do("tap Send"));
				app.Do("tap OK");

				app.Do("tap Responsible *");
				app.Do("tap Electrician");
				app.Do("tap Subject *");
				app.Do("tap Clear");
				app.Do("type Subject Check the railing");
				app.Do("tap Use \"Check the railing\"");
				app.Do("type Description Railing wobbles.");
				missing = app.Do("tap Send");
				Assert.Contains("-- alert Missing fields", missing);
				Assert.DoesNotContain("• Subject", missing);
				Assert.DoesNotContain("• Responsible", missing);
				Assert.Contains("• Location", missing);
				app.Do("tap OK");

				// A type whose location is optional asks before it sends without one; Cancel keeps
				// the task on the page.
				Assert.Contains("alert Do you want to save your changes?", app.Do("back"));
				app.Do("tap Delete draft");
				app.WaitFor("Show all folders");
				app.Do("tap New registration");
				app.FillInTask("(N) Note", "Electrician", "Not sent yet", "Waits for a location.");
				Assert.Contains("-- alert No location", app.Do("tap Send"));
				Assert.StartsWith("== Note", app.Do("tap Cancel"));
				Assert.DoesNotContain(_server.Server.Store.TasksOf(101), t => t.Title == "Not sent yet");

				// Another type, a photo album too, is begun only once the user agrees to lose the changes.
				app.Do("tap Note");
				app.Do("tap Photo album");
				Assert.Contains("-- alert Are you sure you want to change type?", app.Do("tap New photo album"));
				app.Do("tap Cancel");
				Assert.StartsWith("== Note", app.Do("back"));

				// A subject saved as the user's quick field is sent; read back with the project, it is
				// deleted by its row's context action, and that is sent too.
				bool Saved() => _server.Server.Store.QuickFieldsOf(_server.Server.Store.Users[0]).Any(q => q.Subject == "Mind the gap");
				app.Do("tap Subject *");
				app.Do("type Subject Mind the gap");
				app.Do("tap Save \"Mind the gap\"");
				for (var i = 0; i < 20 && !Saved(); i++)
					app.Do("show");
				Assert.True(Saved());
				app.Do("tap Cancel");
				app.Do("back");
				app.Do("tap Delete draft");
				app.Do("tap More");
				app.Do("tap Project");
				app.Do("tap Harbour House");
				app.Do("tap Home");
				app.Do("tap New registration");
				app.Do("tap (N) Note");
				app.Do("tap Subject *");
				Assert.Contains("-- actions: Delete", app.Do("hold Mind the gap"));
				app.Do("tap Delete");
				app.Do("tap Delete");
				for (var i = 0; i < 20 && Saved(); i++)
					app.Do("show");
				Assert.False(Saved());
			}
		}
	}
}
