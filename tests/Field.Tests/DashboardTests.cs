using System.Linq;
using System.Threading;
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
		readonly ServerFixture _server;

		public DashboardTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Shows the screen again until it holds the text; the app loads some pages in the background.
		/// </summary>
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
		public void DashboardShowsTheActiveAnnouncementsAndCurrentActivitiesWithTheirBadges()
		{
			lock (_server.Server.Store.AnnouncementsLock)
				_server.Server.Store.AnnouncementsListed.Clear();
			using (var app = new HostSession())
			{
				app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
				var home = WaitFor(app, "Formwork level 2 slab");
				Assert.Contains("Announcements\n2\n›\nNew access route via gate 3", home);
				Assert.Contains("Crane inspection on Thursday", home);
				Assert.DoesNotContain("Christmas lunch", home);
				Assert.DoesNotContain("Wrong delivery date", home);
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
				var list = WaitFor(app, "row: Crane inspection on Thursday");
				Assert.Contains("row: New access route via gate 3 |", list);
				Assert.DoesNotContain("Christmas lunch", list);

				var details = app.Do("tap Crane inspection on Thursday");
				Assert.Contains("-- popup Crane inspection on Thursday", details);
				Assert.Contains("The tower crane is inspected on Thursday", details);

				app.Do("tap Close");
				app.Do("back");
				var home = WaitFor(app, "Announcements\n›");
				Assert.Contains("Announcements\n›", home);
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
				var list = WaitFor(app, "row: Pour level 2 slab");
				Assert.Contains("row: # Ready activities\nrow: Pour level 2 slab | Stage: 4 | Zone: Zone A", list);

				app.Do("tap Pour level 2 slab");
				Assert.Contains("Pour and finish the level 2 slab.", WaitFor(app, "Pour and finish"));
				Assert.Contains("-- alert Are you sure you want to change the status?", app.Do("tap Started"));
				Assert.DoesNotContain("-- alert", app.Do("tap Change"));

				var activity = _server.Server.Store.Activities.Single(a => a.ID == 2002);
				lock (_server.Server.Store.ActivitiesLock)
				{
					Assert.Equal(ActivityStatusEnum.Started, activity.Status);
					Assert.Contains(activity.Comments, c => c.Type == APP_ActivityCommentTypeEnum.StatusChange && c.Content.EndsWith("Started"));
				}

				app.Do("back");
				var updated = WaitFor(app, "Formwork level 2 slab | Stage: 3 | Zone: Zone A\nrow: Pour level 2 slab");
				Assert.Contains("row: # Started activities\nrow: Formwork level 2 slab | Stage: 3 | Zone: Zone A\nrow: Pour level 2 slab", updated);
				Assert.DoesNotContain("# Ready activities", updated);
			}
		}
	}
}
