/*
 * Maps task folder filter kinds to a display rank and a localized name, decides when a folder
 * holds too many tasks to download for offline use, and lists the filter kinds of the cached
 * project's folders in display order.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Utilities;
using Field.Caching;
using Field.Service;
namespace Field.Utilities
{
	public static class TaskFolderTypeUtilities
	{
		/// <summary>
		/// Gives the rank used to sort folders. Kinds not listed here, such as Undefined or
		/// ApprovedClosedRfi, get int.MaxValue and so sort after all listed kinds.
		/// </summary>
		public static int SortOrder(FolderFilterKindEnum folder)
		{
			switch (folder)
			{
				case FolderFilterKindEnum.UnifiedInbox:
					return 0;
				case FolderFilterKindEnum.Inbox:
					return 1;
				case FolderFilterKindEnum.Ongoing:
					return 2;
				case FolderFilterKindEnum.Rejected:
					return 3;
				case FolderFilterKindEnum.Completed:
					return 4;
				case FolderFilterKindEnum.AwaitingApproval:
					return 5;
				case FolderFilterKindEnum.ApprovedFollowup:
					return 6;
				case FolderFilterKindEnum.Approved:
					return 7;
				case FolderFilterKindEnum.Discontinued:
					return 8;
				case FolderFilterKindEnum.All:
					return 9;
				default:
					return int.MaxValue;
			}
		}

		/// <summary>
		/// Most names come from the localization lookup L.T. Undefined is returned as a fixed
		/// untranslated word, and any kind not listed falls back to its enum name.
		/// </summary>
		public static string ToPrettyName(FolderFilterKindEnum folder)
		{
			switch (folder)
			{
				case FolderFilterKindEnum.Undefined:
					return "Undefined";
				case FolderFilterKindEnum.UnifiedInbox:
					return L.T("Inbox (folder)");
				case FolderFilterKindEnum.Inbox:
					return L.T("New (folder)", L.T("New"));
				case FolderFilterKindEnum.Ongoing:
					return L.T("Ongoing (folder)");
				case FolderFilterKindEnum.Rejected:
					return L.T("Rejected (folder)");
				case FolderFilterKindEnum.ApprovedClosedRfi:
					return L.T("Approved");
				case FolderFilterKindEnum.RejectedClosedRfi:
					return L.T("Rejected, closed");
				case FolderFilterKindEnum.Discontinued:
					return L.T("Discontinued (adj; a state)", "Discontinued");
				case FolderFilterKindEnum.AwaitingApproval:
					return L.T("Awaiting approval (folder)");
				case FolderFilterKindEnum.Completed:
					return L.T("Reported ready (folder)");
				case FolderFilterKindEnum.ApprovedFollowup:
					return L.T("Approved followup (folder)");
				case FolderFilterKindEnum.Approved:
					return L.T("Approved (folder)");
				case FolderFilterKindEnum.All:
					return L.T("All (folder)");
				default:
					return folder.ToString();
			}
		}

		public static bool IsFatFolder(this APP_TaskFolderTypeEnum folder, int taskCount)
		{
			// The limit is read as a localized string and parsed as an integer. If it does not
			// parse, the limit becomes int.MaxValue, so no folder counts as fat.
			if (!int.TryParse(L.T("app_offline_task_folder_download_limit"), out var downloadLimit))
				downloadLimit = int.MaxValue;
			// With a limit of 500, a count of 501 makes a folder fat and a count of 500 does not.
			// An Undefined folder is never fat.
			return taskCount > downloadLimit && folder != APP_TaskFolderTypeEnum.Undefined;
		}

		public static List<FolderFilterKindEnum> GetFilterFolders()
		{
			// Flattens the filters of every cached folder and sorts them by rank. OrderBy is
			// stable, so equal ranks keep their cache order, and duplicates are kept. A null
			// folder list gives an empty list.
			var folders = ProjectCache.Instance.TaskFolder.Folders
				?.SelectMany(folder => folder.Filters)
				?.OrderBy(SortOrder)
				?.ToList();
			return folders ?? new List<FolderFilterKindEnum>();
		}
	}
}
