/*
 * Caches task reports, with their task and checklist data, in a local SQLite table keyed by task
 * ID, and fetches them from the WS.Field service. The TaskID property picks which task the
 * ProgramCacheBase overrides load, save and reset, and Report, Task and SendChecklist hold the
 * current result. The Load methods request tasks by ID and can write each result to the table
 * through SaveReport. They also push each returned Item into the project's task list cache.
 * IsOutdatedOrIncomplete reports whether a stored entry lags a given revision or has attachments
 * that DataCache does not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.Caching;
using Common.Utilities;
using Field.Service;
using Field.Services;
using static Field.Services.WS;
using SQLite;
using Xamarin.Forms;

namespace Field.Caching
{
	public class TaskCache : ProgramCacheBase
	{
		/// <summary>
		/// One row per task, because SaveReport deletes any existing row for the task ID before
		/// inserting; LastUpdated holds the timestamp as a string in CalbedexDateTimeFormat.
		/// </summary>
		private class ReportEntry : CacheEntry<ReportData>
		{
			public int TaskID { get; set; }
			public bool IsInvalidated { get; set; }
			public string LastUpdated { get; set; }
			public int LatestRevisionID { get; set; }
		}

		private class ReportData
		{
			public APP_TaskReport Report { get; set; }
			public PostTask Task { get; set; }
			public SendChecklistTask SendChecklist { get; set; }
		}

		private int _TaskID;
		public int TaskID
		{
			get { return _TaskID; }
			// Switching tasks drops the current Report and resets the base cache state.
			set { _TaskID = value; Report = null; base.Reset(); }
		}

		public APP_TaskReport Report { get; private set; }
		public PostTask Task { get; private set; }
		public SendChecklistTask SendChecklist { get; private set; }

		public TaskCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<ReportEntry>();
		}

		protected override void LoadRemoteData()
		{
			Updating = true;

			// save is false, so this path writes nothing to the table; the fetched values only
			// land in the properties, which SaveToCache writes.
			LoadReport(TaskID, (r, t, c) =>
							   {
								   Report = r;
								   Task = t;
								   SendChecklist = c;
								   FinishedUpdating(true);
							   },
						LoadRemoteFailed, false
					);
		}

		protected override void SaveToCache()
		{
			SaveReport(TaskID, this.Report, this.Task, this.SendChecklist);
		}

		protected override bool LoadFromCache()
		{
			var report = GetEntry();
			if (report == null)
				return false;
			Report = report.Data.Report;
			Task = report.Data.Task;
			SendChecklist = report.Data.SendChecklist;
			// If the stored string is null or fails to parse, LastUpdated stays null, but the
			// entry still counts as loaded.
			LastUpdated = null;

			DateTime lastUpdated;
			if (DateTime.TryParseExact(report.LastUpdated, CalbedexUtil.CalbedexDateTimeFormat,
				null, System.Globalization.DateTimeStyles.None, out lastUpdated))
			{
				LastUpdated = lastUpdated;
			}

			return true;
		}

		public override void Reset()
		{
			base.Reset();
			Report = null;
			Task = null;
			SendChecklist = null;
		}

		public override void Clear()
		{
			// Removes every task's row, not only the row for the current TaskID.
			Database.Execute(db => db.Table<ReportEntry>().Delete(x => true));

			Reset();
		}

		public TaskCompactItem GetItem()
		{
			// Looks up the compact item for the current TaskID in the project's task list cache.
			return ProjectCache.Instance
				.GetTaskListCache()
				.GetItem(TaskID);
		}

		private ReportEntry GetEntry()
		{
			return GetEntry(TaskID);
		}

		public bool IsOutdatedOrIncomplete(int taskID, int latestRevisionID)
		{
			var report = GetEntry(taskID);

			return !HasNewestReport(report, latestRevisionID) ||
				   IsIncomplete(report);
		}

		private static bool HasNewestReport(ReportEntry report, int latestRevisionID)
		{
			// A missing entry makes the lifted comparison null, hence false, so it counts as
			// outdated; a stored revision of 5 against a latest of 7 also gives false.
			return report?.LatestRevisionID >= latestRevisionID;
		}

		private static bool IsIncomplete(ReportEntry report)
		{
			// A missing entry or null Entries counts as complete; the report is incomplete when
			// any attachment's RemoteFileUrl is not in DataCache.
			return (report?.Data.Report.Entries ?? new List<APP_TaskReportEntry>())
				.Any(entry => entry.Attachments != null &&
							  entry.Attachments.Any(attachment => !DataCache.Instance.Contains(attachment.RemoteFileUrl)));
		}

		public void LoadReport(
			int taskID,
			Action<APP_TaskReport, PostTask, SendChecklistTask> callback,
			Action<Exception, XElement> error,
			bool save = true)
		{
			WS.Field.BeginGetTasks(new List<int> { taskID }, error,
								   r =>
								   {
									   // Save report to cache
									   var app_task = r.Value?.FirstOrDefault();
									   var report = app_task?.Report;
									   var item = app_task?.Item;
									   var task = app_task?.Task;
									   var checklist = app_task?.SendChecklist;

									   if (save)
									   {
										   SaveReport(taskID, report, task, checklist);
									   }
									   if (item != null)
									   {
										   ProjectCache.Instance
											   .GetTaskListCache()
											   .UpdateItem(item);
									   }

									   // Finish with entry value.
									   callback(report, task, checklist);
								   });
		}

		public void LoadReports(
			List<int> taskIDs,
			Action<List<(APP_TaskReport, PostTask, SendChecklistTask)>> callback,
			Action<Exception, XElement> error,
			bool save = true)
		{
			WS.Field.BeginGetTasks(taskIDs, error,
								   r =>
								   {
									   var list = new List<(APP_TaskReport, PostTask, SendChecklistTask)>();

									   // Save report to cache
									   foreach (var app_task in r.Value)
									   {
										   // Null results are skipped, so the list can be shorter
										   // than taskIDs.
										   if (app_task == null) continue;

										   var report = app_task.Report;
										   var item = app_task.Item;
										   var task = app_task.Task;
										   var checklist = app_task.SendChecklist;

										   if (save && item != null)
										   {
											   // Rows are keyed by item.TaskID rather than by
											   // position in taskIDs, so a result without an Item
											   // is still returned but is neither saved nor pushed
											   // to the task list cache.
											   SaveReport(item.TaskID, report, task, checklist);
										   }
										   if (item != null)
										   {
											   ProjectCache.Instance
												   .GetTaskListCache()
												   .UpdateItem(item);
										   }

										   list.Add((report, task, checklist));
									   }

									   // Finish with entry value.
									   callback(list);
								   });
		}

		public async System.Threading.Tasks.Task<List<(APP_TaskReport, PostTask, SendChecklistTask)>> LoadReportsAsync(List<int> taskIDs, bool save = true)
		{
			// The processing matches LoadReports, but any exception from GetTasksAsync propagates
			// to the caller instead of going to an error callback.
			var r = await WS.Field.GetTasksAsync(taskIDs);

			// Save report to cache
			var list = new List<(APP_TaskReport, PostTask, SendChecklistTask)>();

			foreach (var app_task in r.Value)
			{
				if (app_task == null) continue;

				var report = app_task.Report;
				var item = app_task.Item;
				var task = app_task.Task;
				var checklist = app_task.SendChecklist;

				if (save && item != null)
				{
					SaveReport(item.TaskID, report, task, checklist);
				}
				if (item != null)
				{
					ProjectCache.Instance
						.GetTaskListCache()
						.UpdateItem(item);
				}

				list.Add((report, task, checklist));
			}

			return list;
		}

		public async System.Threading.Tasks.Task<(APP_TaskReport, PostTask, SendChecklistTask)> LoadReportAsync(int taskID, bool save = true)
		{
			// An empty list gives the default tuple, with all three values null.
			return (await LoadReportsAsync(new List<int>() { taskID }, save))
				.FirstOrDefault();
		}

		public void SaveReport(int taskID, APP_TaskReport report, PostTask task, SendChecklistTask checklist)
		{
			Database.Execute(db =>
							 {
								 // Deleting first keeps at most one row per task ID.
								 Delete(taskID);

								 // LatestRevisionID stores report.LastRevisionID for
								 // HasNewestReport, and LastUpdated is written in the format that
								 // LoadFromCache parses back.
								 db.Insert(new ReportEntry()
								 {
									 TaskID = taskID,
									 Data = new ReportData()
									 {
										 Report = report,
										 Task = task,
										 SendChecklist = checklist,
									 },
									 LastUpdated = LastUpdated?.ToString(CalbedexUtil.CalbedexDateTimeFormat),
									 LatestRevisionID = report.LastRevisionID
								 });
							 });
		}

		private ReportEntry GetEntry(int taskID)
		{
			return Database.Execute(db => db.Table<ReportEntry>().FirstOrDefault(x => x.TaskID == taskID));
		}

		public (APP_TaskReport, PostTask, SendChecklistTask) GetReport(int taskID)
		{
			var result = GetEntry(taskID);
			// All three values are null when no row exists for taskID.
			return (result?.Data.Report, result?.Data.Task, result?.Data.SendChecklist);
		}

		public void Delete(int taskID)
		{
			Database.Execute(db => db.Table<ReportEntry>().Delete(x => x.TaskID == taskID));
		}
	}
}
