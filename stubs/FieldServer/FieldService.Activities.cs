// Stand-in server: a project's activities for the signed-in user, their overview, base data,
// status and comment log, and the dashboard card.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;
using Microsoft.AspNetCore.Http;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// The user's current activities: started ones, then ready ones; the badge counts them.
		/// </summary>
		ResponseAPP_DashboardActivitiesCard GetDashboardActivitiesCard(Request r)
		{
			lock (_store.ActivitiesLock)
			{
				var current = UserActivities(r).Where(a => a.Status == ActivityStatusEnum.Started)
					.Concat(UserActivities(r).Where(IsReady)).ToList();
				return new ResponseAPP_DashboardActivitiesCard
				{
					Value = new APP_DashboardActivitiesCard { Activities = current.Select(ToItem).ToList(), BadgeCount = current.Count }
				};
			}
		}

		/// <summary>
		/// Started, ready (planned and ready) and upcoming (planned, still draft); finished ones are left out.
		/// </summary>
		ResponseAPP_UserActivities GetUserActivities(Request r)
		{
			lock (_store.ActivitiesLock)
			{
				var mine = UserActivities(r);
				return new ResponseAPP_UserActivities
				{
					Value = new APP_UserActivities
					{
						StartedActivityItemsGroup = mine.Where(a => a.Status == ActivityStatusEnum.Started).Select(ToItem).ToList(),
						ReadyActivityItemsGroup = mine.Where(IsReady).Select(ToItem).ToList(),
						UpcomingActivityItemsGroup = mine.Where(a => a.Status == ActivityStatusEnum.Planned && a.Condition == ActivityConditionEnum.Draft).Select(ToItem).ToList()
					}
				};
			}
		}

		ResponseAPP_ActivityOverview GetActivityOverview(Request r)
		{
			lock (_store.ActivitiesLock)
			{
				var a = Activity(r, r.Arg<int>("activityID"));
				return new ResponseAPP_ActivityOverview
				{
					Value = new APP_ActivityOverview
					{
						ID = a.ID, ProjectID = a.ProjectID, ZoneName = a.ZoneName, Floor = a.Floor, Title = a.Title, Status = a.Status,
						Description = a.Description, RoadBlockItems = a.RoadBlocks.ToList(), SelectedControlItemCounts = a.ControlPlanItems.ToList(),
						Files = a.Files.ToList(), BaseData = BaseData(a)
					}
				};
			}
		}

		ResponseAPP_ActivityBaseData GetActivityBaseData(Request r)
		{
			lock (_store.ActivitiesLock)
				return new ResponseAPP_ActivityBaseData { Value = BaseData(Activity(r, r.Arg<int>("activityID"))) };
		}

		/// <summary>
		/// Stores the new status and logs the change in the activity's comments.
		/// </summary>
		RemoteResponse SetStatusForActivity(Request r)
		{
			var status = r.Arg<ActivityStatusEnum>("status");
			if (!Enum.IsDefined(typeof(ActivityStatusEnum), status))
				throw new CommandException("ServerError", "Unknown status " + status);
			lock (_store.ActivitiesLock)
			{
				var a = Activity(r, r.Arg<int>("activityId"));
				a.Status = status;
				AddComment(a, r.User, APP_ActivityCommentTypeEnum.StatusChange, "changed the status to " + status, null, null);
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// The activity's log grouped by day, oldest first.
		/// </summary>
		ResponseListAPP_ViewActivityComments GetCommentsForActivity(Request r)
		{
			lock (_store.ActivitiesLock)
			{
				var a = Activity(r, r.Arg<int>("activityId"));
				return new ResponseListAPP_ViewActivityComments
				{
					Value = a.Comments.OrderBy(c => c.CreatedTime).GroupBy(c => c.CreatedTime.Date).Select(day => new APP_ViewActivityComments
					{
						TimeStamp = day.Key,
						ActivityComments = day.Select(c => new APP_ViewActivityComment
						{
							ID = c.ID, Type = c.Type, Content = c.Content, Username = c.Username, CreatedTime = c.CreatedTime,
							IsOwnComment = c.UserID == r.User.UserID, Files = c.Files.ToList(), ProjectRoadblockID = c.ProjectRoadblockID,
							RoadblockIsActive = c.ProjectRoadblockID != null && a.RoadBlocks.Any(b => b.ProjectLevelID == c.ProjectRoadblockID)
						}).ToList()
					}).ToList()
				};
			}
		}

		/// <summary>
		/// Stores the comment with its files; AddRoadBlock opens a roadblock with it, RemoveRoadBlock
		/// closes the roadblock RoadblockId (both set: the roadblock is closed).
		/// </summary>
		RemoteResponse AddCommentToActivity(Request r)
		{
			var post = r.Arg<APP_PostActivityComment>("postActivityComment") ?? throw new CommandException("ServerError", "No comment");
			if (string.IsNullOrWhiteSpace(post.Comment))
				throw new CommandException("ServerError", "Empty comment");
			lock (_store.ActivitiesLock)
			{
				var a = Activity(r, post.ActivityID);
				int? projectRoadblockID = null;
				var roadblock = a.RoadBlocks.FirstOrDefault(b => b.ID == post.RoadblockId);
				if (post.RemoveRoadBlock)
				{
					if (roadblock == null)
						throw new CommandException("ServerError", "Unknown roadblock " + post.RoadblockId);
					a.RoadBlocks.Remove(roadblock);
					projectRoadblockID = roadblock.ProjectLevelID;
				}
				else if (post.AddRoadBlock)
				{
					var projectRoadblocks = _store.Activities.Where(x => x.ProjectID == a.ProjectID)
						.SelectMany(x => x.Comments.Select(c => c.ProjectRoadblockID ?? 0).Concat(x.RoadBlocks.Select(b => b.ProjectLevelID))).ToList();
					roadblock = new APP_ActivityRoadBlockItem
					{
						ID = Math.Max(_lastRoadblockID, _store.Activities.SelectMany(x => x.RoadBlocks).Select(b => b.ID).DefaultIfEmpty(0).Max()) + 1,
						ProjectLevelID = projectRoadblocks.DefaultIfEmpty(0).Max() + 1,
						Comment = post.Comment
					};
					_lastRoadblockID = roadblock.ID;
					a.RoadBlocks.Add(roadblock);
					projectRoadblockID = roadblock.ProjectLevelID;
				}
				else if (roadblock != null)
				{
					projectRoadblockID = roadblock.ProjectLevelID;
				}
				var fileID = _store.Activities.SelectMany(x => x.Comments).SelectMany(c => c.Files).Select(f => f.ID).DefaultIfEmpty(0).Max();
				var files = (post.Files ?? new List<APP_ActivityFile>()).Select(f => CommentFile(f, ++fileID)).ToList();
				AddComment(a, r.User, APP_ActivityCommentTypeEnum.Comment, post.Comment, files, projectRoadblockID);
				var comment = a.Comments.Last();
				comment.NotifyManagement = post.NotifyManagement;
				comment.NotifyPreviousTeam = post.NotifyPreviousTeam;
				comment.NotifyNextTeam = post.NotifyNextTeam;
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// A posted file as the comment keeps it: its bytes are stored and served at its URL.
		/// </summary>
		APP_ActivityFile CommentFile(APP_ActivityFile posted, int id)
		{
			var file = new APP_ActivityFile
			{
				ID = id, FileName = posted.FileName, Extension = System.IO.Path.GetExtension(posted.FileName ?? ""), Guid = Guid.NewGuid().ToString(), UploadID = posted.UploadID
			};
			if (posted.Data != null)
			{
				_store.ActivityFileData[file.Guid] = posted.Data;
				file.URL = file.ThumbnailURL = DownloadUrl("/activityfiles/" + file.Guid + "/" + Uri.EscapeDataString(file.FileName ?? ""));
			}
			return file;
		}

		/// <summary>
		/// A file posted with a comment, by the Guid in its URL.
		/// </summary>
		public static IResult ActivityFileDownload(Store store, string guid)
		{
			byte[] data;
			lock (store.ActivitiesLock)
				store.ActivityFileData.TryGetValue(guid ?? "", out data);
			return data == null ? Results.NotFound() : Results.Bytes(data);
		}

		/// <summary>
		/// The last roadblock opened, so a closed one's ID is not given again.
		/// </summary>
		int _lastRoadblockID;

		static void AddComment(SeedActivity a, SeedUser user, APP_ActivityCommentTypeEnum type, string content, List<APP_ActivityFile> files, int? projectRoadblockID) =>
			a.Comments.Add(new SeedActivityComment
			{
				ID = a.Comments.Select(c => c.ID).DefaultIfEmpty(a.ID * 1000).Max() + 1, Type = type, UserID = user.UserID,
				Username = user.FirstName + " " + user.LastName, Content = content, CreatedTime = DateTime.UtcNow,
				Files = files ?? new List<APP_ActivityFile>(), ProjectRoadblockID = projectRoadblockID
			});

		static bool IsReady(SeedActivity a) => a.Status == ActivityStatusEnum.Planned && a.Condition == ActivityConditionEnum.Ready;

		List<SeedActivity> UserActivities(Request r) =>
			_store.Activities.Where(a => a.ProjectID == r.Project.ID && a.UserIDs.Contains(r.User.UserID)).OrderBy(a => a.StageIndex).ThenBy(a => a.ID).ToList();

		SeedActivity Activity(Request r, int id) =>
			_store.Activities.FirstOrDefault(a => a.ID == id && a.ProjectID == r.Project.ID) ?? throw new CommandException("ServerError", "Unknown activity " + id);

		static APP_ActivityItem ToItem(SeedActivity a) => new APP_ActivityItem
		{
			ID = a.ID, Title = a.Title, Status = a.Status, Condition = a.Condition, ZoneName = a.ZoneName, StageIndex = a.StageIndex,
			StatusColor = a.Status == ActivityStatusEnum.Finished ? 0xFF4CAF50u : a.Status == ActivityStatusEnum.Started ? 0xFFFF9800u : 0xFF9E9E9Eu
		};

		static APP_ActivityBaseData BaseData(SeedActivity a) => new APP_ActivityBaseData
		{
			ProjectID = a.ProjectID, ActivityType = a.ActivityType, ZoneName = a.ZoneName, ZoneID = a.ZoneID, Floor = a.Floor,
			Condition = a.Condition, WorkPackage = a.WorkPackage, Workflow = a.Workflow, StageIndex = a.StageIndex
		};
	}
}
