/*
 * Caches checklists in a SQLite table keyed by checklist ID, copying closed state, type,
 * modification time and managing comment ID into columns beside the stored data. The base update
 * cycle works on the one checklist named by ChecklistID: remote loading uses a callback-style
 * service call that reports completion through FinishedUpdating, and saving writes that checklist.
 * Separate callback and async methods fetch one or many checklists from the service and save each
 * as it arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Common.Caching;
using Common.Models;

using Field.Service;
using System;

namespace Field.Caching
{
	class ChecklistCache : ProgramCacheBase
	{
		/// <summary>
		/// Set this before an update runs, because both remote loading and cache loading look up
		/// this ID.
		/// </summary>
		public int ChecklistID { get; set; }
		public ViewChecklist Checklist { get; private set; }

		public ChecklistCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<ChecklistEntry>();

			// We don't want this to expire since all updated checklists should be fetched from up front
			ExpirationTime = null;
		}

		protected override void LoadRemoteData()
		{
			// Service errors go to LoadRemoteFailed; on success the checklist is kept in memory
			// and completion is signalled with FinishedUpdating(true).
			Services.WS.Field.BeginGetChecklist(ChecklistID, LoadRemoteFailed, r =>
			{
				Checklist = r.Value;
				FinishedUpdating(true);
			});
		}

		protected override void SaveToCache()
		{
			SaveChecklist(Checklist);
		}

		protected override bool LoadFromCache()
		{
			return Database.Execute(database =>
			{
				// Returns false when no row exists for ChecklistID, leaving Checklist null.
				var entry = database.Table<ChecklistEntry>().FirstOrDefault(x => x.ChecklistID == ChecklistID);
				Checklist = entry?.Data;
				return entry != null;
			});
		}

		public override void Reset()
		{
			base.Reset();
			Checklist = null;
		}

		public override void Clear()
		{
			Database.Execute(database => database.Table<ChecklistEntry>().Delete(x => true));
			Reset();
		}

		public void LoadChecklists(List<int> checklistIDs, Action<List<ViewChecklist>> callback, Action<Exception, XElement> error)
		{
			Services.WS.Field.BeginGetChecklists(checklistIDs, error, r =>
			{
				// Each returned checklist is saved before the callback receives the whole list.
				foreach(var checklist in r.Value)
					SaveChecklist(checklist);

				callback(r.Value);
			});
		}

		public async System.Threading.Tasks.Task<ViewChecklist> LoadChecklistAsync(int checklistID)
		{
			var res = await Services.WS.Field.GetChecklistAsync(checklistID);
			var checklist = res.Value;
			SaveChecklist(checklist);
			return checklist;
		}

		public async System.Threading.Tasks.Task<List<ViewChecklist>> LoadChecklistsAsync(List<int> checklistIDs)
		{
			var res = await Services.WS.Field.GetChecklistsAsync(checklistIDs);
			var checklists = res.Value;
			foreach (var checklist in checklists)
				SaveChecklist(checklist);

			return checklists;
		}

		public void SaveChecklist(ViewChecklist checklist)
		{
			Database.Execute(db =>
			{
				// Removing any row with this ID first turns saving into an upsert, so refetching a
				// checklist replaces its row instead of duplicating it.
				db.Table<ChecklistEntry>().Delete(x => x.ChecklistID == checklist.ID);
				var entry = new ChecklistEntry()
				{
					Data = checklist,
					ChecklistID = checklist.ID,
					Closed = checklist.Closed,
					TypeID = checklist.TypeID,
					Modified = checklist.LogLast.DateTime,
					ManagedByCommentID = checklist.ManagedByCommentID
				};

				db.Insert(entry);
			});
		}

		public ViewChecklist GetChecklist(int id)
			=> GetEntry(id)?.Data;

		public void Delete(int id)
		{
			Database.Execute(database => database.Table<ChecklistEntry>().Delete(x => x.ChecklistID == id));
		}

		public ChecklistEntry GetEntry(int id)
		{
			return Database.Execute(database => database.Table<ChecklistEntry>().FirstOrDefault(x => x.ChecklistID == id));
		}
	}

	class ChecklistEntry : CacheEntry<ViewChecklist>
	{
		public int ChecklistID { get; set; }
		public int TypeID { get; set; }
		public bool Closed { get; set; }
		public DateTime Modified { get; set; }
		public int? ManagedByCommentID { get; set; }
	}
}
