/*
 * End-to-end checklist tests drive a HostSession with text commands (log in, tap, type, back,
 * offline, online) and read its screen back as text. They then query the shared fixture's server
 * store to see what the app sent. Reads of that store take its ChecklistLock, and also TaskLock
 * around uploads and report PDFs. Every test that creates data tags it with a fresh GUID fragment,
 * so Single can find this run's record in a store that the other tests in the "server" collection
 * also fill. xUnit runs tests of one collection one after another. Sends that pass through the
 * outbox are awaited by polling: up to 40 rounds, 250 ms apart.
 */
using System;
using System.Linq;
using System.Threading;
using FieldServer;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// Checklists (forms): browsing the folders and lists, and filling in and saving a new checklist,
	/// through the host as a user does them.
	/// </summary>
	[Collection("server")]
	public class ChecklistTests
	{
		/// <summary>
		/// Gives access to Server.Store, where the tests check what the app really saved or
		/// uploaded.
		/// </summary>
		readonly ServerFixture _server;

		public ChecklistTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Logs in to Harbour House and opens a new Concrete inspection from Forms, once it shows the text.
		/// </summary>
		static HostSession NewConcreteInspection(string text)
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap Forms");
			app.WaitFor("row: Concrete inspection");
			app.Do("tap Concrete inspection");
			app.WaitFor("toolbar: Plus");
			app.Do("tap Plus");
			// The caller picks the text to wait for, so the form has drawn the row the test needs
			// before it goes on. The caller owns the returned session and disposes it with using.
			app.WaitFor(text);
			return app;
		}

		[Fact]
		public void FormsShowsTheFoldersWithTheirCountsAndTheListSplitByStatus()
		{
			// The expected counts come from the store: checklists of type 11 that are not planned.
			// The Concrete inspection row shows them as completed/total, so 1 closed out of 3
			// reads "1/3".
			int count, completed;
			lock (_server.Server.Store.ChecklistLock)
			{
				var ofType = _server.Server.Store.Checklists.Checklists.Where(c => c.TypeID == 11 && !c.Planned).ToList();
				count = ofType.Count;
				completed = ofType.Count(c => c.Closed);
			}
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Forms");
				var folders = app.WaitFor("row: # Quality");
				// The embedded newlines fix the order: the # Quality header must be followed
				// directly by these two rows.
				Assert.Contains($"row: # Quality\nrow: Concrete inspection | {completed}/{count}\nrow: Hold point inspection", folders);
				Assert.Contains("row: # Handover\nrow: Room handover", folders);
				Assert.Contains("row: # Other checklists\nrow: Scaffold check (old)", folders);
				app.Do("tap Concrete inspection");
				var list = app.WaitFor("button: Completed (");
				Assert.Contains($"button: Completed ({completed})", list);
				app.Do("tap Completed");
				// The Completed tab must list the closed CI-1, and CI-2 must not appear on that
				// screen.
				Assert.Contains("row: CI-1 | Level 1 slab", app.WaitFor("row: CI-1 | Level 1 slab"));
				Assert.DoesNotContain("CI-2", app.Screen);
			}
		}

		[Fact]
		public void ANewChecklistIsFilledInSavedHeldByTheServerAndShowsItsAnswersWhenReopened()
		{
			// A six-hex-digit suffix makes the area unique across runs, so the Single lookup below
			// matches only this checklist.
			var area = "Slab " + Guid.NewGuid().ToString("N").Substring(0, 6);
			using (var app = NewConcreteInspection("row: Formwork clean * | button: Yes | button: No | button: N/A"))
			{
				Assert.Contains("row: Formwork clean * | button: Yes | button: No | button: N/A", app.Screen);
				app.Do("type Area " + area);
				// Answers the Formwork clean item. It is stored under key b-clean as the list
				// selection "yes", which is asserted below.
				app.Do("tap Yes");
				app.Do("type Remarks Clean and tidy");
				app.Do("type Slab thickness 200");
				app.Do("tap Save");
				var list = app.WaitFor(area);
				Assert.Contains("| " + area, list);

				StoredChecklist saved;
				// Single throws if no checklist, or more than one, has this area, so the lookup
				// also proves it was saved exactly once.
				lock (_server.Server.Store.ChecklistLock)
					saved = _server.Server.Store.Checklists.Checklists.Single(c => c.Items.Any(i => i.Key == "h-area" && i.Value == area));
				Assert.False(saved.Closed);
				Assert.Equal(111, saved.TemplateID);
				Assert.Equal("Clean and tidy", saved.Items.Single(i => i.Key == "b-remarks").Value);
				Assert.Equal("200", saved.Items.Single(i => i.Key == "b-thick").Value);
				Assert.Equal(new[] { "yes" }, saved.Items.Single(i => i.Key == "b-clean").ListSelectionValues);
				// The list row label is the type prefix CI- followed by the number the server
				// assigned.
				Assert.Contains("row: CI-" + saved.Number + " | " + area, list);

				app.Do("tap CI-" + saved.Number);
				// Reopening must read every answer back from the saved checklist, including the
				// chosen Yes button.
				var reopened = app.WaitFor("entry [Area]: " + area);
				Assert.Contains("== CI-" + saved.Number, reopened);
				Assert.Contains("entry [Area]: " + area, reopened);
				Assert.Contains("button: Yes (chosen)", reopened);
				Assert.Contains("entry [Remarks]: Clean and tidy", reopened);
				Assert.Contains("entry [Slab thickness]: 200", reopened);
			}
		}

		[Fact]
		public void AnItemGetsAPhotoACommentAndATaskThatTheServerHoldsAndTheReopenedItemShows()
		{
			var area = "Slab " + Guid.NewGuid().ToString("N").Substring(0, 6);
			// The title carries the unique area, so the task can be found among all tasks by title
			// alone.
			var title = "Fix cover " + area;
			var photo = System.IO.Path.Combine(AppContext.BaseDirectory, "files", "facade-photo.png");
			var store = _server.Server.Store;
			using (var app = NewConcreteInspection("row: Rebar cover"))
			{
				app.Do("type Area " + area);
				app.Do("tap Rebar cover");
				app.WaitFor("row: Comment | entry [Comment]:");
				// The file is picked before the taps that open the photo library, so that library
				// choice returns this image.
				app.Do("pick " + photo);
				app.Do("tap Add photo");
				app.Do("tap Photo library");
				app.Do("type Comment Cover too thin");

				// A new checklist is saved before a task is attached to its item.
				Assert.Contains("-- alert Do you want to save the checklist?", app.Do("tap Add task"));
				app.Do("tap Save and continue");
				app.WaitFor("row: (N) Note");
				app.FillInTask("(N) Note", "Electrician", title, "Add spacers");
				app.Do("tap Send");
				app.Do("tap Send without location");
				var item = app.WaitFor("row: N\n");
				Assert.Contains("row: Photos | facade-photo.png | button: Add photo", item);
				Assert.Contains("row: Comment | entry [Comment]: Cover too thin", item);
				app.Do("back");
				app.Do("tap Save");
				app.WaitFor("| " + area);

				// The checklist and the task go through the outbox each.
				StoredChecklist saved = null;
				StoredTask task = null;
				// Polls for up to about 10 seconds (40 × 250 ms) until both the checklist and the
				// task reach the server, sending "show" to the session each round.
				for (var i = 0; i < 40 && (saved == null || task == null); i++)
				{
					Thread.Sleep(250);
					app.Do("show");
					lock (store.ChecklistLock)
						saved = store.Checklists.Checklists.SingleOrDefault(c => c.Items.Any(x => x.Key == "h-area" && x.Value == area) && c.Items.Any(x => x.Key == "b-rebar" && x.Comment == "Cover too thin"));
					task = store.TasksOf(101).SingleOrDefault(t => t.Title == title);
				}
				Assert.NotNull(saved);
				Assert.NotNull(task);
				// Comparing tuples checks in one assert that the task points at this checklist's
				// Guid and at item b-rebar, and that it kept its description.
				Assert.Equal((saved.Guid, "b-rebar", "Add spacers"), (task.ChecklistGuid, task.ChecklistItemKey, task.Description));
				lock (store.ChecklistLock)
				{
					// The photo is an Attachment item under the same key b-rebar. Its
					// BinaryStoreGuid indexes the uploaded bytes, which must equal the file's
					// bytes exactly.
					var attachment = saved.Items.Single(x => x.Key == "b-rebar" && x.DataTypeEnum == Field.Service.ChecklistItemDataTypeEnum.Attachment);
					lock (store.TaskLock)
						Assert.Equal(System.IO.File.ReadAllBytes(photo), store.UploadSlots[attachment.BinaryStoreGuid]);
				}

				app.Do("tap CI-" + saved.Number);
				app.WaitFor("entry [Area]: " + area);
				app.Do("tap Rebar cover");
				var reopened = app.WaitFor("row: N-" + task.TaskID);
				Assert.Contains("row: Comment | entry [Comment]: Cover too thin", reopened);
				// On reopening, the Photos row shows the checklist's Modified date as MM/dd/yyyy
				// instead of the file name.
				Assert.Contains("row: Photos | " + saved.Modified.ToString("MM/dd/yyyy") + " | button: Add photo", reopened);
			}
		}

		[Fact]
		public void ARowsMoreButtonDownloadsTheChecklistPdfButNotWhileItWaitsInTheOutbox()
		{
			var area = "Slab " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var store = _server.Server.Store;
			using (var app = NewConcreteInspection("row: Formwork clean"))
			{
				app.Do("type Area " + area);
				app.Do("tap Yes");
				app.Do("tap Save");
				app.WaitFor("| " + area);
				app.Do("type Search " + area);
				// Takes the list line that starts with "row: CI-", drops the five characters "row:
				// " and keeps everything before the first space. For example, "row: CI-7 | Slab
				// ab12cd | button: ⋯" gives "CI-7".
				var row = app.WaitFor("| " + area + " | button: ⋯").Split('\n').Single(l => l.StartsWith("row: CI-")).Substring(5).Split(' ')[0];

				// Changed offline, the checklist waits in the outbox: no PDF.
				app.Do("tap " + row);
				app.WaitFor("entry [Area]: " + area);
				// Offline, the save cannot be sent, so the edited checklist stays in the outbox
				// and the PDF download must be refused.
				app.Do("offline");
				app.Do("type Remarks Patched");
				app.Do("tap Save");
				app.WaitFor("row: " + row);
				Assert.Contains("CI-", app.Do("tap ⋯"));
				Assert.Contains("-- alert Cannot download the PDF report while the checklist is in the outbox", app.Do("tap Download PDF"));
				app.Do("tap OK");

				// Sent, the print service renders it and the viewer shows it.
				app.Do("online");
				// Waits until the server holds this area's checklist with Remarks "Patched", which
				// shows that the outbox delivered it.
				for (var i = 0; i < 40 && !RemarksSent(area); i++)
				{
					Thread.Sleep(250);
					app.Do("show");
				}
				app.Do("tap ⋯");
				// The first tap only opens a popup offering Download PDF; the second tap, on that
				// popup, starts the download.
				Assert.Contains("-- popup Download PDF", app.Do("tap Download PDF"));
				app.Do("tap Download PDF");
				Assert.Contains("1 pages", app.WaitFor("1 pages"));
				lock (store.TaskLock)
					Assert.Contains(store.ReportPdfs.Values, pdf => System.Text.Encoding.Latin1.GetString(pdf).StartsWith("%PDF-1.4")
						&& System.Text.Encoding.Latin1.GetString(pdf).Contains(row + "  Concrete inspection")
						&& System.Text.Encoding.Latin1.GetString(pdf).Contains("Area: " + area)
						&& System.Text.Encoding.Latin1.GetString(pdf).Contains("Remarks: Patched"));
			}
		}

		[Fact]
		public void APdfTypeChecklistIsFilledInOnItsFormCompletedSavedHeldByTheServerAndShowsItsFieldsWhenReopened()
		{
			var job = "Hot work " + Guid.NewGuid().ToString("N").Substring(0, 6);
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Forms");
				app.WaitFor("row: Work permit");
				app.Do("tap Work permit");
				app.WaitFor("toolbar: Plus");
				app.Do("tap Plus");
				// A new Work permit shows empty PDF form fields: "Job" has nothing after its
				// colon.
				Assert.Contains("pdf field [Job]: \npdf field [Issued to]:", app.WaitFor("pdf field [Issued to]"));
				app.Do("type Job " + job);
				app.Do("type Issued to Bo Lind");
				// Taps the status currently shown, Started, and then chooses Completed, so the
				// checklist is saved as closed.
				app.Do("tap ● Started");
				app.Do("tap Completed");
				app.Do("back");
				app.Do("tap Save");
				// A completed checklist is listed under the Completed tab, so the test opens that
				// tab to find it.
				app.WaitFor("button: Completed (");
				app.Do("tap Completed");
				var list = app.WaitFor("| " + job);

				StoredChecklist saved;
				lock (_server.Server.Store.ChecklistLock)
					saved = _server.Server.Store.Checklists.Checklists.Single(c => c.Items.Any(i => i.Key == "p-job" && i.Value == job));
				Assert.True(saved.Closed);
				Assert.Equal(151, saved.TemplateID);
				Assert.Equal("Bo Lind", saved.Items.Single(i => i.Key == "p-to").Value);
				Assert.Contains("row: WP-" + saved.Number + " | " + job, list);

				app.Do("tap WP-" + saved.Number);
				var reopened = app.WaitFor("pdf field [Job]: " + job);
				// The trailing newline makes the header match exactly. Without it, "== WP-1" would
				// also match "== WP-12".
				Assert.Contains("== WP-" + saved.Number + "\n", reopened);
				Assert.Contains("● Completed", reopened);
				Assert.Contains("pdf field [Issued to]: Bo Lind", reopened);
			}
		}

		[Fact]
		public void EachSaveCheckStopsTheSaveWithItsMessageAndPlusIsRefusedForLinkedAndInactiveTypes()
		{
			using (var app = NewConcreteInspection("row: Completed | switch: off"))
			{

				// Completing needs the required fields and images.
				app.Do("tap switch");
				var missing = app.Do("tap Save");
				Assert.Contains("-- alert Missing fields\nThe following items are required in order to complete the checklist:", missing);
				Assert.Contains("• Formwork clean\n", missing);
				Assert.Contains("• Photo of the pour (image)\n", missing);
				app.Do("tap OK");
				app.Do("back");
				// Discarding leaves nothing saved, so the store is unchanged when the next part
				// starts.
				app.Do("tap Discard changes");

				// A completed checklist must be reopened before it is saved.
				app.Do("tap Completed");
				app.WaitFor("row: CI-1");
				app.Do("tap CI-1");
				app.WaitFor("== CI-1");
				var completed = app.Do("tap Save");
				Assert.Contains("It is not allowed to save changes to a completed checklist. In order to save the changes, reopen and then save.\nbutton: Reopen and save\nbutton: Cancel", completed);
				// Cancel must leave the page open and the checklist closed; the store lookup by ID
				// 5001 confirms that nothing was reopened.
				app.Do("tap Cancel");
				Assert.Contains("== CI-1", app.Screen);
				lock (_server.Server.Store.ChecklistLock)
					Assert.True(_server.Server.Store.Checklists.Checklists.Single(c => c.ID == 5001).Closed);
				app.Do("back");
				app.Do("back");

				// "+" is refused for a type linked to rooms, and an inactive type offers none.
				app.Do("tap Room handover");
				app.WaitFor("toolbar: Plus");
				Assert.Contains("-- alert 'Room handover' is associated with rooms", app.Do("tap Plus"));
				app.Do("tap OK");
				app.Do("back");
				app.Do("tap Scaffold check (old)");
				// Waits for the empty-list text so the page has loaded before asserting that it
				// has no Plus button.
				Assert.DoesNotContain("toolbar: Plus", app.WaitFor("You have no started checklists."));
			}
		}

		[Fact]
		public void ASignatureNeedsANameAndADrawingAndAReturnedHoldPointNeedsAMessage()
		{
			var area = "Slab " + Guid.NewGuid().ToString("N").Substring(0, 6);
			var store = _server.Server.Store;
			using (var app = NewConcreteInspection("row: Formwork clean"))
			{
				app.Do("type Area " + area);
				app.Do("tap Yes");

				// Signing: Save does nothing without a name and a drawn signature.
				app.Do("tap Add signature");
				app.Do("tap Add signature");
				app.WaitFor("entry [Name of signee]");
				// Without both a signee name and a drawn signature, Save keeps the signature modal
				// open.
				Assert.Contains("== SignaturePageModal", app.Do("tap Save"));
				app.Do("type Name of signee Anna Berg");
				Assert.Contains("== SignaturePageModal", app.Do("tap Save"));
				app.Do("draw");
				Assert.Contains("row: Inspector | Anna Berg", app.Do("tap Save"));
				app.Do("back");
				app.Do("tap Save");
				app.WaitFor("| " + area);
				lock (store.ChecklistLock)
				{
					var sign = store.Checklists.Checklists.Single(c => c.Items.Any(i => i.Key == "h-area" && i.Value == area)).Items.Single(i => i.Key == "b-sign");
					Assert.Equal("Anna Berg", sign.Comment);
					// The first four bytes 0x89 'P' 'N' 'G' are the PNG file signature, so the
					// drawn signature was stored as a PNG image.
					Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, sign.Data.Take(4));
				}

				// A hold point checklist sent to the supervisor is returned only with a message.
				app.Do("back");
				app.Do("tap Hold point inspection");
				app.WaitFor("toolbar: Plus");
				app.Do("tap Plus");
				app.WaitFor("row: Ready for inspection");
				app.Do("tap GreenDot.png");
				app.Do("tap Forward");
				app.WaitFor("row: HP-");
				StoredChecklist held;
				lock (store.ChecklistLock)
					held = store.Checklists.Checklists.Where(c => c.TypeID == 12).OrderBy(c => c.Number).Last();
				// After forwarding, the hold point is 2. The return checked below must bring it
				// back to 1.
				Assert.Equal(2, held.HoldPointCurrentID);
				app.Do("tap HP-" + held.Number);
				app.WaitFor("toolbar: Return");
				app.Do("tap Return");
				Assert.Contains("-- alert Return message cannot be empty.", app.Do("tap Send"));
				app.Do("tap Try again");
				app.Do("type Text Not ready yet");
				app.Do("tap Send");
				// held refers to the object in the store's list, so the loop sees the return
				// description once the server records it.
				for (var i = 0; i < 40 && held.HoldPointReturnDescription == null; i++)
				{
					Thread.Sleep(250);
					app.Do("show");
				}
				lock (store.ChecklistLock)
				{
					Assert.Equal("Not ready yet", held.HoldPointReturnDescription);
					Assert.Equal("Anna Berg", held.HoldPointReturnBy);
					Assert.Equal(1, held.HoldPointCurrentID);
				}
			}
		}

		/// <summary>
		/// True once the server holds this area's checklist with Remarks "Patched", meaning the
		/// offline edit has left the outbox.
		/// </summary>
		bool RemarksSent(string area)
		{
			lock (_server.Server.Store.ChecklistLock)
				return _server.Server.Store.Checklists.Checklists.Any(c => c.Items.Any(i => i.Key == "h-area" && i.Value == area) && c.Items.Any(i => i.Key == "b-remarks" && i.Value == "Patched"));
		}
	}
}
