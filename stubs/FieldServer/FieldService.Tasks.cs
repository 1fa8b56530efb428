// Stand-in server: tasks. The task configuration of the project as the user sees it, the folders
// and lists computed from the stored tasks for the user, the task reports, the dashboard's inbox
// card, upload slots and committed tasks.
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
		/// The folders the user sees, each with the per-user folder kinds it holds.
		/// </summary>
		static readonly (APP_TaskFolderTypeEnum Type, string Name, FolderFilterKindEnum[] Filters)[] TaskFolders =
		{
			(APP_TaskFolderTypeEnum.Inbox, "Inbox", new[] { FolderFilterKindEnum.Inbox, FolderFilterKindEnum.Rejected, FolderFilterKindEnum.Completed }),
			(APP_TaskFolderTypeEnum.Ongoing, "Ongoing", new[] { FolderFilterKindEnum.Ongoing }),
			(APP_TaskFolderTypeEnum.AwaitingApproval, "Awaiting approval", new[] { FolderFilterKindEnum.AwaitingApproval }),
			(APP_TaskFolderTypeEnum.Closed, "Closed", new[] { FolderFilterKindEnum.Approved, FolderFilterKindEnum.ApprovedFollowup, FolderFilterKindEnum.Discontinued }),
			(APP_TaskFolderTypeEnum.All, "All", new[] { FolderFilterKindEnum.All }),
		};

		static readonly Dictionary<FolderFilterKindEnum, uint> StateColors = new Dictionary<FolderFilterKindEnum, uint>
		{
			[FolderFilterKindEnum.Inbox] = 0xE53935, [FolderFilterKindEnum.Ongoing] = 0xFB8C00, [FolderFilterKindEnum.Rejected] = 0x8E24AA,
			[FolderFilterKindEnum.Completed] = 0x1E88E5, [FolderFilterKindEnum.Approved] = 0x43A047, [FolderFilterKindEnum.Discontinued] = 0x757575,
		};

		ResponseAPP_TaskConfiguration GetTaskConfiguration(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			var roles = config.Roles.Select(role => ToRole(role, r.User)).ToList();
			return new ResponseAPP_TaskConfiguration
			{
				Value = new APP_TaskConfiguration
				{
					Templates = config.Templates,
					Roles = roles,
					// Every role of the project may be chosen as responsible, as the roles allow.
					Subordinates = roles.Select(role => new APP_Subordinate { Role = role }).ToList(),
					WorkPackages = config.WorkPackages,
					QuickFields = _store.QuickFieldsOf(r.User),
					TaskTypePermissionsList = config.TaskTypePermissionsList,
					PropertyDefinitions = config.PropertyDefinitions,
					RolePropertyDefinitionsRfi = new List<APP_RolePropertyDefinitions>(),
				}
			};
		}

		ResponseAPP_TaskFolderResult GetTaskFolders2(Request r)
		{
			var items = TaskItemsFor(r);
			var drafts = DraftCount(r);
			var saved = _store.TaskConfigurationOf(r.Project.ID).SavedFilters;
			return new ResponseAPP_TaskFolderResult
			{
				Value = new APP_TaskFolderResult
				{
					Folders = TaskFolders.Select(f => new APP_TaskFolder
					{
						Name = f.Name, FolderType = f.Type, Filters = f.Filters.ToList(), Count = InFolder(items, f.Filters.ToList()).Count()
					}).ToList(),
					DraftCount = drafts,
					HasDrafts = drafts > 0,
					CustomFilterFolders = saved.GroupBy(f => f.Folder).Select(g => new APP_CustomTaskFilterFolder
					{
						Name = g.Key, Filters = g.Select(f => new APP_CustomTaskFilter { Name = f.Name, ViewID = f.ViewID }).ToList()
					}).ToList(),
				}
			};
		}

		ResponseListTaskCompactItem GetTaskCompactItems4(Request r) =>
			new ResponseListTaskCompactItem { Value = InFolder(TaskItemsFor(r), r.Arg<List<FolderFilterKindEnum>>("filters") ?? new List<FolderFilterKindEnum>()).ToList() };

		/// <summary>
		/// The user's tasks that a saved filter picks.
		/// </summary>
		ResponseListTaskCompactItem GetTaskCompactItemsByViewID(Request r)
		{
			var filter = _store.TaskConfigurationOf(r.Project.ID).SavedFilters.FirstOrDefault(f => f.ViewID == r.Arg<int>("viewID"));
			if (filter == null)
				throw new CommandException("FlowFail", "Filter not found");
			return new ResponseListTaskCompactItem { Value = TaskItemsFor(r).Where(t => filter.TypeIDs.Contains(t.TypeID)).ToList() };
		}

		ResponseListAPP_Task GetTasks(Request r)
		{
			var ids = r.Arg<List<int>>("taskIDs") ?? new List<int>();
			return new ResponseListAPP_Task { Value = _store.TasksOf(r.Project.ID).Where(t => ids.Contains(t.TaskID)).Select(t => ToTask(r, t)).ToList() };
		}

		ResponseAPP_DashboardInboxCard GetDashboardInboxCard(Request r)
		{
			var inbox = InFolder(TaskItemsFor(r), TaskFolders.First(f => f.Type == APP_TaskFolderTypeEnum.Inbox).Filters.ToList())
				.OrderByDescending(t => t.ModifiedDate).ToList();
			return new ResponseAPP_DashboardInboxCard { Value = new APP_DashboardInboxCard { Tasks = inbox.Take(5).ToList(), BadgeCount = inbox.Count } };
		}

		ResponseListString CreateBinaryStoreUploadSlots(Request r)
		{
			var count = r.Arg<int>("numberOfSlots");
			if (count < 0 || count > 100)
				return new ResponseListString { Result = RemoteResponseExecutionResultEnum.ServerError, Message = "Invalid number of slots" };
			var slots = Enumerable.Range(0, count).Select(i => Guid.NewGuid().ToString()).ToList();
			lock (_store.TaskLock)
				foreach (var slot in slots)
					_store.UploadSlots[slot] = null;
			return new ResponseListString { Value = slots };
		}

		/// <summary>
		/// A refused commit is answered as an Error, as the app's client reads a refusal: the
		/// outbox keeps the task, failed, with the message.
		/// </summary>
		ResponseAPP_Task CommitTask4(Request r)
		{
			var post = r.Arg<PostTask>("task");
			if (post == null)
				throw new CommandException("ServerError", "No task");
			var config = _store.TaskConfigurationOf(r.Project.ID);
			var now = DateTime.UtcNow;
			StoredTask task;
			lock (_store.TaskLock)
			{
				// A commit sent again (the outbox retrying) gives the task it made the first time.
				task = _store.Tasks.FirstOrDefault(t => t.ProjectID == r.Project.ID && (post.TaskID != 0 ? t.TaskID == post.TaskID : post.Guid != null && t.Guid == post.Guid));
				// A new RFI comes as ForwardRfi without a task number: the asker forwards it down to the responsible.
				// A create-and-close type's new task comes without a task number and with the action chosen on sending.
				var createClose = post.TaskID == 0 && (post.Action == TaskActionEnum.Assign || post.Action == TaskActionEnum.ApproveClose || post.Action == TaskActionEnum.ApproveFollowup);
				var creates = post.Action == TaskActionEnum.New || post.Action == TaskActionEnum.CreateObservation || post.Action == TaskActionEnum.CreateSafetyIssueFromObservation
					|| (post.Action == TaskActionEnum.ForwardRfi && post.TaskID == 0) || createClose;
				if (task == null && !creates)
					throw new CommandException("FlowFail", "Task not found");
				if (task == null)
				{
					var template = config.Templates.FirstOrDefault(t => t.TypeID == post.TypeID && t.IsActive);
					if (template == null)
						throw new CommandException("FlowFail", "Template not found");
					if (string.IsNullOrWhiteSpace(post.Title))
						throw new CommandException("FlowFail", "The task has no subject");
					if (!template.IsSafetyObservation && config.Role(post.ResponsibleRoleID) == null)
						throw new CommandException("FlowFail", "Responsible not found");
					// Observations go to the project's safety managers.
					if (template.IsSafetyObservation)
						post.ResponsibleRoleID = config.Roles.FirstOrDefault(role => role.RoleType == RoleTypeEnum.SafetyReview)?.RoleID ?? 0;
					task = new StoredTask
					{
						ProjectID = r.Project.ID,
						TaskID = _store.Tasks.Select(t => t.TaskID).DefaultIfEmpty(1000).Max() + 1,
						Guid = post.Guid ?? Guid.NewGuid().ToString(),
						TypeID = post.TypeID,
						Title = post.Title.Trim(),
						Description = post.Description,
						State = FolderFilterKindEnum.Inbox,
						CreatedByUserID = r.User.UserID,
						// A new RFI is asked from the role above its responsible, as the app reads the RFI's properties from that role.
						CreatedForRoleID = post.CreatedForRoleID ?? (template.IsRfi && config.Role(post.ResponsibleRoleID).ParentID != 0 ? config.Role(post.ResponsibleRoleID).ParentID
							: config.RolesOfUser(r.User.UserID).Cast<int?>().FirstOrDefault()),
						ResponsibleRoleID = post.ResponsibleRoleID,
						Deadline = post.Deadline,
						Created = now,
						Modified = now,
						Properties = post.Properties ?? new List<PropertyValue>(),
						Locations = post.Locations ?? new List<PostLocation>(),
						ChecklistID = post.ChecklistID,
						ChecklistGuid = post.ChecklistGuid,
						ChecklistItemKey = post.ChecklistDataClassItemID,
						ChecklistItemInstanceID = post.ChecklistDataClassItemIDDynamicInstanceID,
						LinkToTaskID = post.LinkToTaskID,
					};
					task.Log.Add(new StoredLogEntry { Title = "Created by " + r.User.FirstName + " " + r.User.LastName, Date = now, Text = post.Description });
					// The chosen action then takes the new task on, its photos with it.
					if (createClose)
						Apply(r, config, task, post, now);
					else
						AddAttachments(task, post);
					_store.Tasks.Add(task);
					// A safety issue made from an observation archives the observation.
					var observation = _store.Tasks.FirstOrDefault(t => t.ProjectID == r.Project.ID && t.TaskID == post.LinkToTaskID);
					if (observation != null && post.ArchiveAssociatedObservations)
					{
						observation.State = FolderFilterKindEnum.Archived;
						observation.Modified = now;
						observation.Log.Add(new StoredLogEntry { Title = "Archived by " + r.User.FirstName + " " + r.User.LastName, Date = now, Text = "Safety issue " + Identification(template, task) });
					}
				}
				else if (!creates)
				{
					Apply(r, config, task, post, now);
				}
			}
			RemoveCommittedDraft(r, post);
			return new ResponseAPP_Task { Value = ToTask(r, task) };
		}

		/// <summary>
		/// A workflow step on a stored task: the new state, the new responsible, the log line.
		/// </summary>
		void Apply(Request r, SeedTaskConfiguration config, StoredTask task, PostTask post, DateTime now)
		{
			switch (post.Action)
			{
				case TaskActionEnum.Assign:
					if (config.Role(post.ResponsibleRoleID) != null)
						task.ResponsibleRoleID = post.ResponsibleRoleID;
					task.State = FolderFilterKindEnum.Inbox;
					break;
				case TaskActionEnum.Complete:
					task.State = FolderFilterKindEnum.Completed;
					break;
				case TaskActionEnum.ApproveClose:
					task.State = FolderFilterKindEnum.Approved;
					break;
				case TaskActionEnum.ApproveFollowup:
					task.State = FolderFilterKindEnum.ApprovedFollowup;
					break;
				case TaskActionEnum.Reject:
					task.State = FolderFilterKindEnum.Rejected;
					break;
				case TaskActionEnum.DiscontinuedClose:
					task.State = FolderFilterKindEnum.Discontinued;
					break;
				case TaskActionEnum.ForwardRfi:
				case TaskActionEnum.RequestInfoRfi:
					if (config.Role(post.ResponsibleRoleID) != null)
						task.ResponsibleRoleID = post.ResponsibleRoleID;
					break;
				case TaskActionEnum.ApproveCloseRfi:
					task.State = FolderFilterKindEnum.ApprovedClosedRfi;
					break;
				case TaskActionEnum.RejectCloseRfi:
					task.State = FolderFilterKindEnum.RejectedClosedRfi;
					break;
				case TaskActionEnum.Update:
					if (task.State == FolderFilterKindEnum.Inbox)
						task.State = FolderFilterKindEnum.Ongoing;
					break;
			}
			if (post.Deadline.HasValue)
				task.Deadline = post.Deadline;
			if (post.Properties != null)
				task.Properties = post.Properties;
			if (post.LocationChanged && post.Locations != null)
				task.Locations = post.Locations;
			task.Modified = now;
			task.RevisionID++;
			task.Log.Add(new StoredLogEntry { Title = post.Action + " by " + r.User.FirstName + " " + r.User.LastName, Date = now, Text = post.Description });
			AddAttachments(task, post);
		}

		/// <summary>
		/// Photos sent inline are kept in a slot of their own; photos sent through the binary store
		/// name the slot they were uploaded to.
		/// </summary>
		void AddAttachments(StoredTask task, PostTask post)
		{
			foreach (var photo in post.Photos ?? new List<PostTaskPhoto>())
			{
				var slot = photo.BinaryStoreGuid;
				if (slot == null || !_store.UploadSlots.ContainsKey(slot))
				{
					slot = Guid.NewGuid().ToString();
					_store.UploadSlots[slot] = photo.Data;
				}
				// Photos come without a name; the server names them in their order on the task.
				var name = string.IsNullOrEmpty(photo.FileName) ? "Photo " + (task.Attachments.Count + 1) + "." + photo.Extension : photo.FileName;
				task.Attachments.Add(new StoredAttachment { FileName = name, SlotGuid = slot, Size = _store.UploadSlots[slot]?.Length ?? 0 });
			}
		}

		/// <summary>
		/// The tasks of the project that concern the user, each as a list row in the folder it
		/// stands in for this user.
		/// </summary>
		List<TaskCompactItem> TaskItemsFor(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			return _store.TasksOf(r.Project.ID).Where(t => Concerns(config, t, r.User.UserID)).Select(t => ToItem(r, config, t)).ToList();
		}

		/// <summary>
		/// GET /taskfiles/{slot}/{name}: the bytes uploaded into a slot of a task's attachment.
		/// </summary>
		public static IResult TaskFileDownload(Store store, string slot)
		{
			byte[] data;
			lock (store.TaskLock)
				data = store.Tasks.Any(t => t.Attachments.Any(a => a.SlotGuid == slot)) ? store.UploadSlots[slot] : null;
			return data == null ? Results.NotFound() : Results.Bytes(data);
		}

		static IEnumerable<TaskCompactItem> InFolder(List<TaskCompactItem> items, List<FolderFilterKindEnum> filters) =>
			filters.Contains(FolderFilterKindEnum.All) ? items : items.Where(t => filters.Contains(t.Folder));

		/// <summary>
		/// The user made the task, or is on its responsible role or a role above it.
		/// </summary>
		static bool Concerns(SeedTaskConfiguration config, StoredTask task, int userID) =>
			task.CreatedByUserID == userID || IsResponsible(config, task, userID) || Above(config, task.ResponsibleRoleID).Any(role => role.UserIDs.Contains(userID));

		static bool IsResponsible(SeedTaskConfiguration config, StoredTask task, int userID) => config.Role(task.ResponsibleRoleID)?.UserIDs.Contains(userID) == true;

		static IEnumerable<SeedRole> Above(SeedTaskConfiguration config, int roleID)
		{
			var seen = new HashSet<int> { roleID };
			var role = config.Role(roleID);
			while (role != null && (role = config.Role(role.ParentID)) != null && seen.Add(role.RoleID))
				yield return role;
		}

		/// <summary>
		/// Where the task stands for the user: the responsible has new and rejected tasks in the
		/// inbox, the creator the ones reported ready; the others wait.
		/// </summary>
		static FolderFilterKindEnum FolderFor(SeedTaskConfiguration config, StoredTask task, int userID)
		{
			var responsible = IsResponsible(config, task, userID);
			switch (task.State)
			{
				case FolderFilterKindEnum.Inbox:
				case FolderFilterKindEnum.Rejected:
					return responsible ? task.State : FolderFilterKindEnum.Ongoing;
				case FolderFilterKindEnum.Completed:
					return task.CreatedByUserID == userID ? FolderFilterKindEnum.Completed : FolderFilterKindEnum.AwaitingApproval;
				default:
					return task.State;
			}
		}

		TaskCompactItem ToItem(Request r, SeedTaskConfiguration config, StoredTask task)
		{
			var template = config.Templates.FirstOrDefault(t => t.TypeID == task.TypeID);
			var responsible = config.Role(task.ResponsibleRoleID);
			return new TaskCompactItem
			{
				TaskID = task.TaskID,
				TypeID = task.TypeID,
				TypeUsage = template?.IsSafetyObservation == true ? CommentTypeUsageEnum.SafetyObservation
					: template?.IsSafetyIssue == true ? CommentTypeUsageEnum.SafetyIssue : CommentTypeUsageEnum.Normal,
				IsRfi = template?.IsRfi == true,
				TaskTitle = task.Title,
				IdentificationField = Identification(template, task),
				Folder = FolderFor(config, task, r.User.UserID),
				StatusColor = StateColors.TryGetValue(task.State, out var color) ? color : 0x757575,
				Deadline = task.Deadline,
				ModifiedDate = task.Modified,
				LatestRevisionID = task.RevisionID,
				// The user acts on the task from the responsible role when on it.
				RecentUserRoleID = IsResponsible(config, task, r.User.UserID) ? task.ResponsibleRoleID : config.RolesOfUser(r.User.UserID).FirstOrDefault(),
				CreatedForRoleID = task.CreatedForRoleID,
				AssignedToRoleID = task.ResponsibleRoleID,
				AssigneeCompanyName = responsible?.DisplayDetail,
				WorkPackageID = responsible?.WorkPackageID,
				WorkPackageName = responsible?.WorkPackageName,
				WorkflowID = responsible?.DisciplineID,
				Location = ToCompactLocation(task.Locations.FirstOrDefault()),
			};
		}

		static string Identification(APP_TaskTemplate template, StoredTask task) => (template?.Prefix ?? "T") + "-" + task.TaskID;

		APP_Task ToTask(Request r, StoredTask task)
		{
			var config = _store.TaskConfigurationOf(task.ProjectID);
			var template = config.Templates.FirstOrDefault(t => t.TypeID == task.TypeID);
			var responsible = config.Role(task.ResponsibleRoleID);
			var creator = _store.Users.FirstOrDefault(u => u.UserID == task.CreatedByUserID);
			return new APP_Task
			{
				Item = ToItem(r, config, task),
				Report = new APP_TaskReport
				{
					Title = task.Title,
					TypeName = template?.Name,
					IdentificationField = Identification(template, task),
					LastRevisionID = task.RevisionID,
					ColumnA = new List<APP_TaskReportProperty>
					{
						new APP_TaskReportProperty { Key = "Type", Value = template?.Name },
						new APP_TaskReportProperty { Key = "Responsible", Value = responsible == null ? null : responsible.DisplayName + " (" + responsible.DisplayDetail + ")" },
						new APP_TaskReportProperty { Key = "Status", Value = task.State.ToString() },
					},
					ColumnB = new List<APP_TaskReportProperty>
					{
						new APP_TaskReportProperty { Key = "Created by", Value = creator == null ? null : creator.FirstName + " " + creator.LastName },
						new APP_TaskReportProperty { Key = "Deadline", Value = task.Deadline?.ToString("yyyy-MM-dd") },
					},
					CustomPropertiesColumnA = task.Properties.Select(p => new APP_TaskReportProperty { Key = p.Name, Value = p.DisplayValue ?? p.StoredValue }).ToList(),
					CustomPropertiesColumnB = new List<APP_TaskReportProperty>(),
					Entries = task.Log.Select((entry, i) => new APP_TaskReportEntry
					{
						Title = entry.Title,
						DateString = entry.Date.ToString("yyyy-MM-dd HH:mm"),
						Lines = string.IsNullOrEmpty(entry.Text) ? new List<APP_TaskReportEntryLine>()
							: new List<APP_TaskReportEntryLine> { new APP_TaskReportEntryLine { Key = "Description", Value = entry.Text, IsDescription = true } },
						Attachments = i == 0 ? task.Attachments.Select((a, n) => new APP_TaskReportEntryAttachment
						{
							ID = n + 1, Caption = a.FileName,
							RemoteFileUrl = DownloadUrl("/taskfiles/" + a.SlotGuid + "/" + Uri.EscapeDataString(a.FileName ?? "")),
						}).ToList() : new List<APP_TaskReportEntryAttachment>(),
					}).ToList(),
				},
				Task = new PostTask
				{
					ProjectID = task.ProjectID, TaskID = task.TaskID, Guid = task.Guid, Title = task.Title, TypeID = task.TypeID,
					ResponsibleRoleID = task.ResponsibleRoleID, Deadline = task.Deadline,
					CreatedForRoleID = task.CreatedForRoleID, LastRevisionID = task.RevisionID, Locations = task.Locations, Properties = task.Properties,
					RecentUserRoleID = config.RolesOfUser(r.User.UserID).FirstOrDefault(),
				},
			};
		}

		static APP_Role ToRole(SeedRole role, SeedUser user) => new APP_Role
		{
			RoleID = role.RoleID, ParentID = role.ParentID, RootRoleID = role.RootRoleID, DisplayName = role.DisplayName, DisplayDetail = role.DisplayDetail,
			AllowCreateTask = role.AllowCreateTask, RoleType = role.RoleType, WorkPackageID = role.WorkPackageID, WorkPackageName = role.WorkPackageName,
			DisciplineID = role.DisciplineID, RfiTaskTypeID = role.RfiTaskTypeID, UserOnRole = role.UserIDs.Contains(user.UserID),
		};
	}
}
