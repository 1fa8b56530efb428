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
		readonly ServerFixture _server;

		public ChecklistTests(ServerFixture server)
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

		[Fact]
		public void FormsShowsTheFoldersWithTheirCountsAndTheListSplitByStatus()
		{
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
				var folders = WaitFor(app, "row: # Quality");
				Assert.Contains($"row: # Quality\nrow: Concrete inspection | {completed}/{count}\nrow: Hold point inspection", folders);
				Assert.Contains("row: # Handover\nrow: Room handover", folders);
				Assert.Contains("row: # Other checklists\nrow: Scaffold check (old)", folders);
				app.Do("tap Concrete inspection");
				var list = WaitFor(app, "button: Completed (");
				Assert.Contains($"button: Completed ({completed})", list);
				app.Do("tap Completed");
				Assert.Contains("row: CI-1 | Level 1 slab", WaitFor(app, "row: CI-1"));
				Assert.DoesNotContain("CI-2", app.Screen);
			}
		}

		[Fact]
		public void ANewChecklistIsFilledInSavedHeldByTheServerAndShowsItsAnswersWhenReopened()
		{
			var area = "Slab " + Guid.NewGuid().ToString("N").Substring(0, 6);
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Forms");
				WaitFor(app, "row: Concrete inspection");
				app.Do("tap Concrete inspection");
				WaitFor(app, "toolbar: Plus");
				app.Do("tap Plus");
				Assert.Contains("row: Formwork clean * | button: Yes | button: No | button: N/A", WaitFor(app, "row: Formwork clean"));
				app.Do("type Area " + area);
				app.Do("tap Yes");
				app.Do("type Remarks Clean and tidy");
				app.Do("type Slab thickness 200");
				app.Do("tap Save");
				var list = WaitFor(app, area);
				Assert.Contains("| " + area, list);

				StoredChecklist saved;
				lock (_server.Server.Store.ChecklistLock)
					saved = _server.Server.Store.Checklists.Checklists.Single(c => c.Items.Any(i => i.Key == "h-area" && i.Value == area));
				Assert.False(saved.Closed);
				Assert.Equal(111, saved.TemplateID);
				Assert.Equal("Clean and tidy", saved.Items.Single(i => i.Key == "b-remarks").Value);
				Assert.Equal("200", saved.Items.Single(i => i.Key == "b-thick").Value);
				Assert.Equal(new[] { "yes" }, saved.Items.Single(i => i.Key == "b-clean").ListSelectionValues);
				Assert.Contains("row: CI-" + saved.Number + " | " + area, list);

				app.Do("tap CI-" + saved.Number);
				var reopened = WaitFor(app, "entry [Area]: " + area);
				Assert.Contains("== CI-" + saved.Number, reopened);
				Assert.Contains("entry [Area]: " + area, reopened);
				Assert.Contains("button: Yes (chosen)", reopened);
				Assert.Contains("entry [Remarks]: Clean and tidy", reopened);
				Assert.Contains("entry [Slab thickness]: 200", reopened);
			}
		}
	}
}
