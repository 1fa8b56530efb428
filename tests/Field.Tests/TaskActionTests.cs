using System;
using System.Linq;
using FieldServer;
using Field.Service;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// Acting on a task from its report, the report's services (PDF, reminder, external input)
	/// and drafts, through the host as a user does them.
	/// </summary>
	[Collection("server")]
	public class TaskActionTests
	{
		readonly ServerFixture _server;

		public TaskActionTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// A task a colleague (Bo, the electrician) made for Anna's role, as the server holds it.
		/// </summary>
		StoredTask TaskForAnna(string title)
		{
			var store = _server.Server.Store;
			lock (store.TaskLock)
			{
				var task = new StoredTask
				{
					ProjectID = 101, TaskID = store.Tasks.Max(t => t.TaskID) + 1, Guid = Guid.NewGuid().ToString(), TypeID = 1, Title = title,
					Description = "Made for this test.", CreatedByUserID = 2, CreatedForRoleID = 12, ResponsibleRoleID = 11,
					Created = DateTime.UtcNow, Modified = DateTime.UtcNow,
				};
				task.Log.Add(new StoredLogEntry { Title = "Created by Bo Holm", Date = DateTime.UtcNow, Text = task.Description });
				store.Tasks.Add(task);
				return task;
			}
		}

		/// <summary>
		/// Logs in, opens the inbox and the task's report.
		/// </summary>
		static HostSession OpenReport(string title)
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.WaitFor(title);
			app.WaitFor("Updated");
			TapWhenConfigured(app, "tap Inbox (folder)");
			TapWhenConfigured(app, "tap " + title);
			app.WaitFor("button: Reply");
			return app;
		}

		/// <summary>
		/// Does the command again while the app says the project configuration is still loading.
		/// </summary>
		static string TapWhenConfigured(HostSession app, string command)
		{
			var screen = app.Do(command);
			for (var i = 0; i < 20 && screen.Contains("-- alert Project configuration is updating"); i++)
			{
				app.Do("tap OK");
				app.Do("show");
				screen = app.Do(command);
			}
			return screen;
		}

		[Fact]
		public void RejectFromTheReportNeedsAReasonAndIsSent()
		{
			var task = TaskForAnna("Broken window " + Guid.NewGuid().ToString("N").Substring(0, 6));
			using (var app = OpenReport(task.Title))
			{
				var sheet = TapWhenConfigured(app, "tap Reply");
				Assert.Contains("-- popup ActionSheet", sheet);
				foreach (var action in new[] { "Add information", "Assign", "Report ready", "Reject" })
					Assert.Contains("button: " + action, sheet);
				var compose = app.Do("tap Reject");
				Assert.Contains("entry [Reason]:", compose);
				var missing = app.Do("tap Send");
				Assert.Contains("-- alert Missing fields", missing);
				Assert.Contains("• Reason", missing);
				app.Do("tap OK");
				app.Do("type Reason Not our trade.");
				app.Do("tap Send");

				for (var i = 0; i < 20 && task.State != FolderFilterKindEnum.Rejected; i++)
					app.Do("show");
				Assert.Equal(FolderFilterKindEnum.Rejected, task.State);
				Assert.Equal("Not our trade.", task.Log.Last().Text);
				// The report opened again shows the reply the server sent back.
				app.Do("back");
				app.Do("tap " + task.Title);
				var report = app.WaitFor("Not our trade.");
				Assert.Contains("Reject by Anna Berg", report);
				Assert.Contains("Rejected", report);
			}
		}
	
		[Fact]
		public void ApproveFromTheListRowWaitsOfflineAndIsSent()
		{
			// Anna's own task that the electrician reported ready.
			var task = TaskForAnna("Fixed lamp " + Guid.NewGuid().ToString("N").Substring(0, 6));
			lock (_server.Server.Store.TaskLock)
			{
				task.CreatedByUserID = 1;
				task.CreatedForRoleID = 11;
				task.ResponsibleRoleID = 12;
				task.State = FolderFilterKindEnum.Completed;
			}
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.WaitFor("Show all folders");
				app.Do("tap Show all folders");
				app.WaitFor("row: Inbox |");
				app.Do("tap Inbox");
				app.WaitFor("row: " + task.Title);
				var sheet = TapWhenConfigured(app, "tap " + task.Title + " | ⋯");
				Assert.Contains("-- popup ActionSheet", sheet);
				Assert.Contains("button: Approve close", sheet);
				Assert.Contains("Approve close", app.Do("tap Approve close"));
				app.Do("type Description Works now.");
				app.Do("offline");
				app.Do("tap Send");

				// Queued in the outbox, the task takes no other action until it is sent.
				Assert.Contains("-- alert Pending update", app.Do("tap " + task.Title + " | ⋯"));
				app.Do("tap OK");
				// Offline, the list opened again shows the rows the cache kept.
				app.Do("back");
				app.Do("tap Inbox");
				Assert.Contains("row: " + task.Title, app.WaitFor("row: " + task.Title));
				Assert.Equal(FolderFilterKindEnum.Completed, task.State);
				app.Do("online");
				for (var i = 0; i < 20 && task.State != FolderFilterKindEnum.Approved; i++)
					app.Do("show");
				Assert.Equal(FolderFilterKindEnum.Approved, task.State);
				Assert.Equal("Works now.", task.Log.Last().Text);
			}
		}

		[Fact]
		public void RfiIsClosedAndAnObservationBecomesASafetyIssue()
		{
			var store = _server.Server.Store;
			var question = "Door height " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var title = "Open shaft " + Guid.NewGuid().ToString("N").Substring(0, 6);
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				// A new RFI to the site answers' role goes out as a forward from the design team above it.
				app.WaitFor("New registration");
				app.Do("tap New registration");
				app.WaitFor("row: (RFI) Request for information");
				app.FillInTask("(RFI) Request for information", "Site answers", question, "Which door height?");
				app.Do("tap Send");
				app.Do("tap Send without location");
				StoredTask rfi = null;
				for (var i = 0; i < 20 && (rfi = store.TasksOf(101).FirstOrDefault(t => t.Title == question)) == null; i++)
					app.Do("show");
				Assert.NotNull(rfi);
				Assert.Equal((6, 15, (int?)16), (rfi.TypeID, rfi.ResponsibleRoleID, rfi.CreatedForRoleID));

				// The dashboard's button opens an observation of the project's observation template.
				app.WaitFor("Safety observation");
				Assert.StartsWith("== Safety observation", app.Do("tap Safety observation"));
				app.Do("tap Subject *");
				app.Do("type Subject " + title);
				app.Do("tap Use \"" + title + "\"");
				app.Do("type Description No cover on the shaft.");
				app.Do("tap Send");
				app.Do("tap Send without location");
				StoredTask observation = null;
				for (var i = 0; i < 20 && (observation = store.TasksOf(101).FirstOrDefault(t => t.Title == title)) == null; i++)
					app.Do("show");
				Assert.NotNull(observation);
				Assert.Equal((3, 17), (observation.TypeID, observation.ResponsibleRoleID));

				app.WaitFor("Show all folders");
				app.Do("tap Show all folders");
				app.WaitFor("row: Inbox |");
				app.Do("tap Inbox");
				Assert.Contains("row: " + question + " | RFI-" + rfi.TaskID, app.WaitFor("row: " + title + " | SO-" + observation.TaskID));
				var sheet = TapWhenConfigured(app, "tap " + rfi.Title + " | ⋯");
				Assert.Contains("button: Request info", sheet);
				app.Do("tap Approve, close");
				app.Do("type Description Use 2.1 m doors.");
				app.Do("tap Send");

				// The observation, made a safety issue for the safety crew.
				Assert.Contains("button: Create safety issue", app.Do("tap " + title + " | ⋯"));
				app.Do("tap Create safety issue");
				var compose = app.WaitFor("row: Archive linked observation | switch: on");
				Assert.Contains("row: Responsible * | Safety crew | Holm El", compose);
				Assert.Contains("entry [Description]: No cover on the shaft.", compose);
				app.Do("tap Send");
				StoredTask issue = null;
				for (var i = 0; i < 20 && ((issue = store.TasksOf(101).FirstOrDefault(t => t.Title == title && t.TypeID == 7)) == null || rfi.State == FolderFilterKindEnum.Inbox); i++)
					app.Do("show");
				Assert.NotNull(issue);
				Assert.Equal((18, observation.TaskID), (issue.ResponsibleRoleID, issue.LinkToTaskID));
				Assert.Equal(FolderFilterKindEnum.Archived, observation.State);
				Assert.Equal(FolderFilterKindEnum.ApprovedClosedRfi, rfi.State);
				Assert.Equal("Use 2.1 m doors.", rfi.Log.Last().Text);

				app.Do("back");
				app.Do("tap Ongoing");
				Assert.Contains("row: " + title + " | SI-" + issue.TaskID, app.WaitFor("row: " + title + " | SI-" + issue.TaskID));
			}
		}

		[Fact]
		public void ReportDownloadsItsPdfRemindsAndRequestsExternalInput()
		{
			var task = TaskForAnna("Blocked drain " + Guid.NewGuid().ToString("N").Substring(0, 6));
			var store = _server.Server.Store;
			using (var app = OpenReport(task.Title))
			{
				// Download PDF: the print settings, then the viewer with the report the print service made.
				Assert.Contains("-- popup Download PDF", app.Do("tap Download PDF"));
				app.Do("tap Download PDF");
				Assert.Contains("Downloaded", app.WaitFor("Downloaded"));
				lock (store.TaskLock)
					Assert.Contains(store.ReportPdfs.Values, pdf => System.Text.Encoding.Latin1.GetString(pdf).StartsWith("%PDF-1.4") && System.Text.Encoding.Latin1.GetString(pdf).Contains(task.Title));
				Assert.Contains("button: Reply", app.Do("back"));

				// A reminder without recipients is refused; one to Carl is logged on the task.
				app.Do("tap Send reminder");
				var reminder = app.WaitFor("button: Carl Dahl");
				Assert.Contains(task.Title, reminder);
				Assert.Contains("button: Overdue notice", reminder);
				var refused = app.Do("tap Send");
				Assert.Contains("-- alert Missing fields", refused);
				Assert.Contains("Recipients", refused);
				app.Do("tap OK");
				app.Do("tap Carl Dahl");
				app.Do("type Message Please clear it today.");
				app.Do("tap Send");
				app.WaitFor("Please clear it today.");
				Assert.Contains("Reminder from Anna Berg to Carl Dahl", app.Screen);
				Assert.Equal("Please clear it today.", task.Log.Last().Text);

				// External input: an invalid e-mail and empty fields are refused, then the request is logged.
				Assert.Contains("Request input from external party", app.Do("tap Request input"));
				app.Do("type E-mail not-an-address");
				Assert.Contains("-- alert Please enter a valid email address.", app.Do("tap Send request"));
				app.Do("tap OK");
				app.Do("type E-mail tom@tiles.example");
				Assert.Contains("-- alert Required fields are not filled in", app.Do("tap Send request"));
				app.Do("tap OK");
				app.Do("type Name Tom Tiler");
				app.Do("type Company name Tiles Ltd");
				app.Do("type Message Can you look at the drain?");
				app.Do("tap Send request");
				var report = app.WaitFor("Can you look at the drain?");
				Assert.Contains("External input requested by Anna Berg from Tom Tiler (Tiles Ltd) <tom@tiles.example>", report);
				Assert.DoesNotContain("-- popup", report);
				Assert.Equal("Can you look at the drain?", task.Log.Last().Text);
			}
		}
	
		[Fact]
		public void DraftIsSavedListedReopenedAndSent()
		{
			var title = "Draft lamp " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var store = _server.Server.Store;
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.WaitFor("Show all folders");
				app.Do("tap New registration");
				app.FillInTask("(N) Note", "Electrician", title, "Half done.");
				app.Do("tap Save draft");

				StoredDraft draft = null;
				for (var i = 0; i < 20 && (draft = store.Drafts.FirstOrDefault(d => d.Task.Title == title)) == null; i++)
					app.Do("show");
				Assert.NotNull(draft);
				Assert.Equal(1, draft.UserID);
				Assert.Equal("Half done.", draft.Task.Description);

				app.WaitFor("Show all folders");
				var folders = app.Do("tap Show all folders");
				// Anna's drafts and those of Carl, a colleague on her role.
				var draftsRow = "row: Drafts | " + store.Drafts.Count(d => d.ProjectID == 101 && (d.UserID == 1 || d.UserID == 4)) + " | ›";
				for (var i = 0; i < 20 && !folders.Contains(draftsRow); i++)
					folders = app.Do("show");
				Assert.Contains(draftsRow, folders);
				var drafts = app.Do("tap Drafts");
				drafts = app.WaitFor(title);
				Assert.Contains("row: # Personal drafts", drafts);
				Assert.Contains("row: " + title + " | Note · Electrician", drafts);
				Assert.Contains("row: # Colleagues' drafts\nrow: Check scaffold ties | Note · Electrician · Carl Dahl", drafts);

				// Reopened, the draft is the task as it was left; sent, it takes the draft's place.
				var compose = app.Do("tap " + title);
				compose = app.WaitFor("Half done.");
				Assert.Contains("row: Subject * | " + title, compose);
				Assert.Contains("row: Responsible * | Electrician | Holm El", compose);
				app.Do("tap Send");
				StoredTask task = null;
				// A reopened draft whose save is still in the outbox is sent without the location question.
				for (var i = 0; i < 20 && (task = store.TasksOf(101).FirstOrDefault(t => t.Title == title)) == null; i++)
					app.Do(app.Screen.Contains("-- alert No location") ? "tap Send without location" : "show");
				Assert.NotNull(task);
				Assert.Equal(12, task.ResponsibleRoleID);
				Assert.DoesNotContain(store.Drafts, d => d.DraftGuid == draft.DraftGuid);
			}
		}
	}
}
