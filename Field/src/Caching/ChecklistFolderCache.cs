/*
 * Caches the project's checklist folder tree, storing one SQLite row per top-level folder.
 * GetChecklistFolders flattens the tree depth-first, and LoadRemoteData uses the flattened count
 * to decide whether the shared checklist configuration must be refetched. LoadFromCache reports
 * success only when at least one folder was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;

namespace Field.Caching
{
	class ChecklistFolderCache : AsyncProgramCacheBase
	{
		public List<APP_ChecklistFolder> ChecklistFolders { get; private set; }


		public ChecklistFolderCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<ChecklistFolderEntry>();
		}


		protected override async Task LoadRemoteData()
		{
			var response = await global::Field.Services.WS.Field.GetChecklistFoldersAsync();

			// The count is taken before the new data replaces ChecklistFolders. With 3 folders
			// before and 4 after, the configuration is refreshed from the server; renames or moves
			// that keep the count give no refresh.
			var oldCount = GetChecklistFolders()?.Count ?? 0;
			ChecklistFolders = response.Value ?? new List<APP_ChecklistFolder>();

			if ((GetChecklistFolders()?.Count ?? 0) != oldCount)
			{
				ProjectCache.Instance.ChecklistConfiguration.Update(loadFromCache: false, force: true, triggerUpdate: true);
			}
		}

		protected override Task SaveToCache()
		{
			return Database.ExecuteAsync((db) =>
			{
				db.DeleteAll<ChecklistFolderEntry>();
				db.InsertAll(ChecklistFolders.Select(x => new ChecklistFolderEntry() { Data = x }), true);
			});
		}

		public override void Reset()
		{
			base.Reset();

			ChecklistFolders = null;
		}

		public override void Clear()
		{
			Database.Execute((db) => db.Table<ChecklistFolderEntry>().Delete(x => true));
			Reset();
		}

		protected override Task<bool> LoadFromCache()
		{
			return Database.ExecuteAsync((db) =>
			{
				var entries = db.Table<ChecklistFolderEntry>();
				ChecklistFolders = entries.Select(x => x.Data).ToList();
				return ChecklistFolders.Any();
			});
		}

		public List<APP_ChecklistFolder> GetChecklistFolders()
		{
			var result = new List<APP_ChecklistFolder>();
			GetChecklistFoldersRecursively(ChecklistFolders, result);
			return result;
		}

		/// <summary>
		/// Pre-order walk: root A with children B and C, where B has child D, gives A, B, D, C.
		/// Null child lists end that branch.
		/// </summary>
		private void GetChecklistFoldersRecursively(List<APP_ChecklistFolder> folders, List<APP_ChecklistFolder> result)
		{
			if (folders == null)
				return;

			foreach (var folder in folders)
			{
				result.Add(folder);
				GetChecklistFoldersRecursively(folder.Children, result);
			}
		}

		class ChecklistFolderEntry : CacheEntry<APP_ChecklistFolder>
		{
		}
	}
}
