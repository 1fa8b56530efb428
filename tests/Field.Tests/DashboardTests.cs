/*
 * Drives the app through HostSession as a user would: it logs in to Harbour House, taps and types,
 * and reads the printed screens. Results are checked on the screen and also directly in the test
 * server's Store, which is reached through the shared ServerFixture. Store collections are read
 * and changed under the store's own locks. The test that changes a server value puts it back in a
 * finally block, so later tests in the "server" collection see the seed data again.
 */
using System.Linq;
using Field.Service;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The dashboard's announcement and activity cards, reading an announcement and setting an
	/// activity's status, through the host as a user does them.
	/// </summary>
	[Collection("server")]
	public class DashboardTests
	{
		/// <summary>
		/// Shared by every test class in the "server" collection, so what one test changes in its
		/// Store, another test sees.
		/// </summary>
		readonly ServerFixture _server;

		public DashboardTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void DashboardShowsTheActiveAnnouncementsAndCurrentActivitiesWithTheirBadges()
		{
			// Opening the Announcements page records an entry here and clears the badge. Emptying
			// it first makes the badge count both active announcements, whichever tests ran
			// before.
			lock (_server.Server.Store.AnnouncementsLock)
				_server.Server.Store.AnnouncementsListed.Clear();
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				var home = app.WaitFor("Formwork level 2 slab");
				// The count line "2" between the title and "›" is the badge. Only the two current
				// announcements count; the other two seeded titles must not appear at all.
				Assert.Contains("Announcements\n2\n›\nNew access route via gate 3", home);
				Assert.Contains("Crane inspection on Thursday", home);
				Assert.DoesNotContain("Christmas lunch", home);
				Assert.DoesNotContain("Wrong delivery date", home);
				// Same card layout as announcements: two current activities, with the first one's
				// stage shown under it.
				Assert.Contains("Activities\n2\n›\nFormwork level 2 slab\nStage: 3", home);
				Assert.DoesNotContain("Install windows level 1", home);
			}
		}

		[Fact]
		public void AnnouncementsPageOpensAnAnnouncementAndClearsTheBadge()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Announcements");
				var list = app.WaitFor("row: Crane inspection on Thursday");
				Assert.Contains("row: New access route via gate 3 |", list);
				Assert.DoesNotContain("Christmas lunch", list);

				var details = app.Do("tap Crane inspection on Thursday");
				Assert.Contains("-- popup Crane inspection on Thursday", details);
				Assert.Contains("The tower crane is inspected on Thursday", details);

				app.Do("tap Close");
				app.Do("back");
				// With the badge cleared, "›" follows the title directly, with no count line in
				// between.
				var home = app.WaitFor("Announcements\n›");
				Assert.Contains("Announcements\n›", home);
				// The listing is recorded under the key "1/101"; this is what the first test
				// clears.
				lock (_server.Server.Store.AnnouncementsLock)
					Assert.True(_server.Server.Store.AnnouncementsListed.ContainsKey("1/101"));
			}
		}

		[Fact]
		public void ActivityStatusIsSetAfterTheConfirmationAndTheListShowsIt()
		{
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Activities");
				var list = app.WaitFor("row: Pour level 2 slab");
				// Rows are grouped under a "#" header per status, and each row shows its stage and
				// zone.
				Assert.Contains("row: # Ready activities\nrow: Pour level 2 slab | Stage: 4 | Zone: Zone A", list);

				app.Do("tap Pour level 2 slab");
				Assert.Contains("Pour and finish the level 2 slab.", app.WaitFor("Pour and finish the level 2 slab."));
				// A change that fails offline, then a cancel back to the status kept, leave the next tap asking again.
				app.Do("offline");
				app.Do("tap Started");
				app.Do("tap Change");
				// Confirmation is asked before any status change, even the one made offline.
				Assert.Contains("-- alert Are you sure you want to change the status?", app.Do("tap Planned"));
				app.Do("tap Cancel");
				app.Do("online");
				Assert.Contains("-- alert Are you sure you want to change the status?", app.Do("tap Started"));
				// Online, the confirmed change goes through with no further alert.
				Assert.DoesNotContain("-- alert", app.Do("tap Change"));

				// The record is found outside the lock; its fields are read only inside it.
				var activity = _server.Server.Store.Activities.Single(a => a.ID == 2002);
				lock (_server.Server.Store.ActivitiesLock)
				{
					Assert.Equal(ActivityStatusEnum.Started, activity.Status);
					Assert.Contains(activity.Comments, c => c.Type == APP_ActivityCommentTypeEnum.StatusChange && c.Content.EndsWith("Started"));
				}

				app.Do("back");
				// Pour level 2 slab has moved under the Started header next to Formwork, so the
				// Ready group disappears.
				var updated = app.WaitFor("Formwork level 2 slab | Stage: 3 | Zone: Zone A\nrow: Pour level 2 slab");
				Assert.Contains("row: # Started activities\nrow: Formwork level 2 slab | Stage: 3 | Zone: Zone A\nrow: Pour level 2 slab", updated);
				Assert.DoesNotContain("# Ready activities", updated);
			}
		}

		[Fact]
		public void RoadblockOpenedInTheChatWithAPhotoIsStoredAndShownOnTheActivity()
		{
			// A fixture image copied beside the test assembly; its bytes are compared with what
			// the server stored.
			var photo = System.IO.Path.Combine(System.AppContext.BaseDirectory, "files", "facade-photo.png");
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Activities");
				app.WaitFor("row: Formwork level 2 slab");
				app.Do("tap Formwork level 2 slab");
				app.WaitFor("Set up the slab formwork");
				app.Do("tap Add roadblock");
				app.WaitFor("row: Bo Holm");
				Assert.Contains("Creating new roadblock", app.Screen);
				// The file is staged before the Photo library is opened, and the attachment takes
				// it from there.
				app.Do("pick " + photo);
				app.Do("tap Attachment");
				app.Do("tap Photo library");
				// Choosing Management as the recipient is what sets NotifyManagement on the stored
				// comment.
				app.Do("tap To:");
				app.Do("tap Management");
				app.Do("tap OK");
				app.Do("type Describe the roadblock Crane out of order");
				// Sends the roadblock message; the chat then turns to "Creating new comment".
				app.Do("tap Login");
				// The message shown keeps its photo after the input is cleared for the next one.
				app.WaitFor("| Crane out of order | facade-photo.png\nCreating new comment");
				app.Do("type Write a comment    ");
				Assert.Contains("| Crane out of order | facade-photo.png\nCreating new comment", app.Do("tap Login"));

				app.Do("back");
				var page = app.WaitFor("Crane out of order");
				var activity = _server.Server.Store.Activities.Single(a => a.ID == 2001);
				lock (_server.Server.Store.ActivitiesLock)
				{
					var roadblock = activity.RoadBlocks.Single(b => b.Comment == "Crane out of order");
					// The new roadblock is numbered by its ProjectLevelID, after the seeded
					// roadblock #1.
					Assert.Contains($"Roadblocks\nRoadblock #1\nProps for the east half not delivered\nRoadblock #{roadblock.ProjectLevelID}\nCrane out of order", page);
					var comment = activity.Comments.Last();
					// After this roadblock the activity holds three comments, and the last one
					// carries the roadblock's ID and the photo.
					Assert.Equal(3, activity.Comments.Count);
					Assert.Equal(("Crane out of order", (int?)roadblock.ProjectLevelID, true), (comment.Content, comment.ProjectRoadblockID, comment.NotifyManagement));
					Assert.Equal("facade-photo.png", comment.Files.Single().FileName);
					// File data is kept apart from the comment, keyed by the file's Guid.
					Assert.Equal(System.IO.File.ReadAllBytes(photo), _server.Server.Store.ActivityFileData[comment.Files.Single().Guid]);
				}
				// The reload kept the status, and a status tap after it still asks.
				Assert.Contains("-- alert Are you sure you want to change the status?", app.Do("tap Finished"));
				// Cancel leaves the status unchanged for the checks that follow.
				app.Do("tap Cancel");

				// An open roadblock's chat takes photos too.
				app.Do("tap Props for the east half not delivered");
				app.WaitFor("Updating roadblock #1");
				Assert.StartsWith("== Take photo", app.Do("tap Photos"));
			}
		}

		[Fact]
		public void ActivityDetailsShowTheBaseDataAndAPullAsksForThisActivity()
		{
			// Taken before the session, so the finally block can restore it even if login fails.
			var activity = _server.Server.Store.Activities.Single(a => a.ID == 2003);
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				app.Do("tap Activities");
				app.WaitFor("row: Install windows level 1");
				app.Do("tap Install windows level 1");
				app.WaitFor("No description");
				// Tapping the title on the activity page opens its Details.
				var details = app.Do("tap Install windows level 1");
				Assert.Contains("== Details", details);
				Assert.Contains("Activity type\nFacade\nZone\nZone B\nFloor\nLevel 1\nCondition\nDraft\nWork package\nFacade\nWorkflow\nWindows\nStage\n5", details);

				// Changed on the server since the page opened: a pull shows this activity's base data anew.
				lock (_server.Server.Store.ActivitiesLock)
					activity.Workflow = "Windows and doors";
				// Workflow is restored in any case, so later tests still read "Windows".
				try
				{
					app.Do("pull");
					Assert.Contains("Workflow\nWindows and doors\nStage\n5", app.WaitFor("Workflow\nWindows and doors\nStage\n5"));
				}
				finally
				{
					lock (_server.Server.Store.ActivitiesLock)
						activity.Workflow = "Windows";
				}
			}
		}
	}
}
