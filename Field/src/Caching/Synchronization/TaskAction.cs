/*
 * Sends a locally created or edited task to the field service. The constructor copies the task's
 * identity, draft flag, title, type and first location from the PostTask. Process then either
 * saves the task as a draft, or uploads pending photos and commits it. After a commit it deletes
 * the draft and refreshes the task list and report caches. Any exception ends in the failure
 * event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using Common.Caching.Synchronization;
using Common.Models;
using Field.Services;
using Field.Service;
using Common.Caching;
using Realms;

namespace Field.Caching.Synchronization
{
	public class TaskAction : FieldSyncAction<PostTask>
	{
		public string DraftGuid { get; set; }
		public string IdentificationField { get; set; }
		public bool IsDraft { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// Track type id changes from every sync action
		/// </summary>
		public int TypeID { get; set; }
		public bool LocationChanged { get; set; }
		/// <summary>
		/// Used in the BIM Viewer - not permanent part
		/// </summary>
		public bool ArchiveAssociatedObservations { get; set; }

		public override string ActionName => "TaskAction" + (IsDraft ? " (Draft)" : "");

		public TaskAction()
		{
		}

		public TaskAction(PostTask task, string identificationField)
		{
			Data = task;
			ObjectID = task.TaskID;
			ObjectGuid = task.Guid;
			DraftGuid = task.DraftGuid;
			IsDraft = task.SaveAsDraft;
			ProjectID = task.ProjectID;
			IdentificationField = identificationField;
			// A blank title falls back to the identification field, so the action still has a
			// display name.
			Title = string.IsNullOrWhiteSpace(task.Title) ? IdentificationField : task.Title;
			TypeID = task.TypeID;
			ArchiveAssociatedObservations = task.ArchiveAssociatedObservations;
			// Only the first location is kept; a null or empty Locations list passes null.
			SetLocation(task.Locations?.FirstOrDefault());
		}

		/// <summary>
		/// This is async void, so nothing can await it; the try/catch turns every error into the
		/// failure event.
		/// </summary>
		public override async void Process()
		{
			try
			{
				var service = WS.GetFieldService(Auth, Data.ProjectID, 180);
				if (Data.SaveAsDraft)
				{
					await SaveDraft(service, Data);
				}
				else
				{
					// Photos without an UploadID are not yet uploaded. Each upload stores its
					// binary store guid and clears the photo's bytes before the task is committed.
					var localAttachments = Data.Photos.Where(x => x.UploadID == null);

					await TryCommitAttachments(service, localAttachments, p => p.Data, p => p.Extension,
						(p, binaryStoreGuid) =>
						{
							p.BinaryStoreGuid = binaryStoreGuid;
							p.Data = null;
						});

					await CommitTask(service, Data);
				}
				DispatchProcessSucceededEvent();
			}
			catch (Exception ex)
			{
				DispatchProcessFailedEvent(ex);
			}
		}

		private static async Task CommitTask(Service.FieldServiceMobileClient service, PostTask Data)
		{
			var r = await service.CommitTask4Async(Data);
			
			// First update cache
			await Task.Run(async () =>
			{
				// Delete draft
				if (!string.IsNullOrEmpty(Data.DraftGuid))
				{
					await ProjectCache.Instance.DraftList.DeleteDraft(Data.DraftGuid);
				}

				var item = r.Value?.Item;
				var report = r.Value?.Report;

				// Caches change only for tasks in the currently open project (WS.ProjectID).
				if (item != null && Data.ProjectID == WS.ProjectID)
				{
					var taskCache = ProjectCache.Instance.GetTaskListCache();
					// The cache may or may not already contain the task (depending on
					// current folder). However for a new task the item does not exists in the
					// cache at all!
					taskCache.UpdateItem(item);
					// The report cache is written only when the server returned a report.
					if (report != null)
					{
						var task = r.Value?.Task;
						var checklist = r.Value?.SendChecklist;
						ProjectCache.Instance.GetTaskCache().SaveReport(item.TaskID,report,task,checklist);
					}
				}
			});
		}

		private static async Task SaveDraft(Service.FieldServiceMobileClient service, PostTask Data)
		{
			// The draft returned by the server is written into the local draft list.
			var result = await service.SaveDraft2Async(Data);
			var draft = result.Value;
			await ProjectCache.Instance.DraftList.UpdateDraft(draft);
		}
	}
}
