/*
 * Keeps the version sets in memory and mirrors them into a SQLite table, using the async cache
 * base. A remote load replaces the list, and a save rewrites the whole table. A cache load reports
 * whether any rows existed. Get reads one set straight from the table by ID, so it sees only what
 * was last saved.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Field.Service;
using SQLite;

namespace Field.ModuleFileStore.Caching
{
	public class VersionSetCache : AsyncProgramCacheBase
	{
		private readonly object VersionSetLock = new object();
		/// <summary>
		/// Starts empty and becomes null after Reset. The lock guards only swapping the reference,
		/// not changes to the list itself.
		/// </summary>
		private List<APP_VersionSet> _VersionSets = new List<APP_VersionSet>();

		public List<APP_VersionSet> VersionSets
		{
			get
			{
				lock (VersionSetLock)
				{
					return _VersionSets;
				}
			}
			set
			{
				lock (VersionSetLock)
				{
					_VersionSets = value;
				}
			}
		}

		public VersionSetCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<ItemEntry>();
		}

		public APP_VersionSet Get(int id)
		{
			return Database.Execute(db => db.Table<ItemEntry>().FirstOrDefault(f => f.VersionSetID == id)?.Data);
		}

		protected override async System.Threading.Tasks.Task LoadRemoteData()
		{
			VersionSets = (await Field.Services.WS.Field.FileStoreGetVersionSetsAsync()).Value;
		}

		protected override System.Threading.Tasks.Task SaveToCache()
		{
			return Database.ExecuteAsync(db =>
			{
				// The table holds only version sets, so it is emptied fully before the current
				// list is written back.
				db.DeleteAll<ItemEntry>();
				db.InsertAll(VersionSets.Select(x => new ItemEntry(x)), true);
			});
		}

		public override void Reset()
		{
			base.Reset();
			VersionSets = null;
		}

		public override void Clear()
		{
			Database.Execute(db => db.Table<ItemEntry>().Delete(x => true));
			Reset();
		}

		protected override System.Threading.Tasks.Task<bool> LoadFromCache()
		{
			return Database.Execute(async db =>
			{
				VersionSets = db.Table<ItemEntry>().Select(x => x.Data).ToList();
				return VersionSets?.Any() ?? false;
			});
		}

		class ItemEntry : CacheEntry<APP_VersionSet>
		{
			public int VersionSetID { get; set; }

			public ItemEntry()
			{
			}

			public ItemEntry(APP_VersionSet versionSet)
			{
				Data = versionSet;
				VersionSetID = versionSet.ID;
			}
		}
	}
}
