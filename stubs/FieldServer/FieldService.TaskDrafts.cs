// Stand-in server: task drafts. A draft is kept per user and project under its guid; the user
// sees their own drafts and those of colleagues (users on one of the user's roles).
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseAPP_Draft SaveDraft2(Request r)
		{
			var post = r.Arg<PostTask>("draft");
			if (post == null)
				return new ResponseAPP_Draft { Result = RemoteResponseExecutionResultEnum.ServerError, Message = "No draft" };
			var config = _store.TaskConfigurationOf(r.Project.ID);
			if (!config.Templates.Any(t => t.TypeID == post.TypeID && t.IsActive))
				return new ResponseAPP_Draft { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Template not found" };
			StoredDraft draft;
			lock (_store.TaskLock)
			{
				draft = post.DraftGuid == null ? null : _store.Drafts.FirstOrDefault(d => d.ProjectID == r.Project.ID && d.DraftGuid == post.DraftGuid);
				if (draft != null && !Sees(config, draft, r.User.UserID))
					return new ResponseAPP_Draft { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "The draft is not yours" };
				if (draft == null)
				{
					draft = new StoredDraft
					{
						DraftID = _store.Drafts.Select(d => d.DraftID).DefaultIfEmpty(500).Max() + 1,
						DraftGuid = post.DraftGuid ?? Guid.NewGuid().ToString(),
						ProjectID = r.Project.ID,
						UserID = r.User.UserID,
					};
					_store.Drafts.Add(draft);
				}
				draft.Revision++;
				draft.Modified = DateTime.UtcNow;
				post.ProjectID = r.Project.ID;
				post.DraftGuid = draft.DraftGuid;
				post.DraftRevision = draft.Revision;
				draft.Task = post;
				return new ResponseAPP_Draft { Value = ToDraft(r, config, draft) };
			}
		}

		ResponseListAPP_Draft GetDrafts(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			lock (_store.TaskLock)
				return new ResponseListAPP_Draft { Value = VisibleDrafts(r, config).OrderByDescending(d => d.Modified).Select(d => ToDraft(r, config, d)).ToList() };
		}

		ResponseData GetDraft(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			lock (_store.TaskLock)
			{
				var draft = VisibleDrafts(r, config).FirstOrDefault(d => d.DraftID == r.Arg<int>("draftID"));
				return draft == null ? new ResponseData { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Draft not found" }
					: new ResponseData { Value = ToDraftData(draft) };
			}
		}

		ResponseListData GetDraftsData(Request r)
		{
			var ids = r.Arg<List<int>>("draftIDs") ?? new List<int>();
			var config = _store.TaskConfigurationOf(r.Project.ID);
			lock (_store.TaskLock)
				return new ResponseListData { Value = VisibleDrafts(r, config).Where(d => ids.Contains(d.DraftID)).Select(ToDraftData).ToList() };
		}

		/// <summary>
		/// Only the user's own drafts can be deleted; deleting one that is gone already succeeds.
		/// </summary>
		RemoteResponse DeleteDraft(Request r)
		{
			var guid = r.Arg<string>("draftGuid");
			lock (_store.TaskLock)
			{
				var draft = _store.Drafts.FirstOrDefault(d => d.ProjectID == r.Project.ID && d.DraftGuid == guid);
				if (draft != null && draft.UserID != r.User.UserID)
					return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "The draft is not yours" };
				if (draft != null)
					_store.Drafts.Remove(draft);
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// A task committed from a draft takes the draft's place.
		/// </summary>
		void RemoveCommittedDraft(Request r, PostTask post)
		{
			if (!string.IsNullOrEmpty(post.DraftGuid))
				lock (_store.TaskLock)
					_store.Drafts.RemoveAll(d => d.ProjectID == r.Project.ID && d.DraftGuid == post.DraftGuid);
		}

		int DraftCount(Request r)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			lock (_store.TaskLock)
				return VisibleDrafts(r, config).Count();
		}

		IEnumerable<StoredDraft> VisibleDrafts(Request r, SeedTaskConfiguration config) =>
			_store.Drafts.Where(d => d.ProjectID == r.Project.ID && Sees(config, d, r.User.UserID)).ToList();

		static bool Sees(SeedTaskConfiguration config, StoredDraft draft, int userID) =>
			draft.UserID == userID || config.RolesOfUser(draft.UserID).Intersect(config.RolesOfUser(userID)).Any();

		APP_Draft ToDraft(Request r, SeedTaskConfiguration config, StoredDraft draft)
		{
			var template = config.Templates.FirstOrDefault(t => t.TypeID == draft.Task.TypeID);
			var responsible = config.Role(draft.Task.ResponsibleRoleID);
			var owner = _store.Users.FirstOrDefault(u => u.UserID == draft.UserID);
			var detail = new[] { template?.Name, responsible?.DisplayName, draft.UserID == r.User.UserID ? null : owner?.FirstName + " " + owner?.LastName };
			return new APP_Draft
			{
				DraftID = draft.DraftID,
				TaskID = draft.Task.TaskID,
				DraftGuid = draft.DraftGuid,
				Title = string.IsNullOrWhiteSpace(draft.Task.Title) ? "(no subject)" : draft.Task.Title,
				Detail = string.Join(" · ", detail.Where(d => !string.IsNullOrWhiteSpace(d))),
				Modified = draft.Modified,
				IsPersonal = draft.UserID == r.User.UserID,
				TypeID = draft.Task.TypeID,
			};
		}

		static APP_DraftData ToDraftData(StoredDraft draft) => new APP_DraftData
		{
			DraftID = draft.DraftID, DraftGuid = draft.DraftGuid, Modified = draft.Modified, Task = draft.Task, FileStoreFileData = new List<APP_DraftFileStoreFileInformation>(),
		};
	}
}
