/*
 * Keeps the project's distribution lists in memory and mirrors them in a local SQLite table of
 * ItemEntry rows, one row per list with its ID in a separate column. The overrides feed each
 * other. LoadRemoteData fills DistributionsLists from the file store service, SaveToCache rewrites
 * the table from that list, and LoadFromCache refills the list from the table. Get reads the table
 * rather than the in-memory list, so a list fetched remotely but not yet saved cannot be found by
 * ID.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Field.Service;
using SQLite;

namespace Field.ModuleFileStore.Caching
{
    /// <summary>
    /// The project's distribution lists, as the file store shows them.
    /// </summary>
    public class DistributionListCache : AsyncProgramCacheBase
    {
        private readonly object DistributionListLock = new object();
        /// <summary>
        /// The lock guards only swapping the list reference, not changes to the list's contents.
        /// </summary>
        private List<APP_DistributionList> _DistributionsLists = new List<APP_DistributionList>();

        public List<APP_DistributionList> DistributionsLists
        {
            get
            {
                lock (DistributionListLock)
                {
                    return _DistributionsLists;
                }
            }
            set
            {
                lock (DistributionListLock)
                {
                    _DistributionsLists = value;
                }
            }
        }

        /// <summary>
        /// The ItemEntry table is created when the cache is built, so Get and the load and save
        /// overrides can query it before anything has been saved.
        /// </summary>
        public DistributionListCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<ItemEntry>();
        }

        public APP_DistributionList Get(int id)
        {
            // Reads the stored rows, so it only sees what the last SaveToCache wrote.
            return Database.Execute(db => db.Table<ItemEntry>().FirstOrDefault(f => f.DistributionListID == id)?.Data);
        }

        protected override async System.Threading.Tasks.Task LoadRemoteData()
        {
            DistributionsLists = (await Field.Services.WS.FileStore.FileStoreGetDistributionLists2Async()).Value;
        }

        protected override System.Threading.Tasks.Task SaveToCache()
        {
            return Database.ExecuteAsync(db =>
            {
                // Replaces the whole table with the current lists.
                db.DeleteAll<ItemEntry>();
                // A null list, as Reset leaves it, writes an empty table instead of throwing. The
                // true argument runs all the inserts in one transaction.
                db.InsertAll((DistributionsLists ?? new List<APP_DistributionList>()).Select(x => new ItemEntry(x)), true);
            });
        }

        public override void Reset()
        {
            base.Reset();
            // The list is set to null, not to an empty list, so readers of DistributionsLists must
            // expect null after a reset.
            DistributionsLists = null;
        }

        public override void Clear()
        {
            // The stored rows are deleted before Reset drops the in-memory list, so no copy of the
            // data survives a Clear.
            Database.Execute(db => db.Table<ItemEntry>().Delete(x => true));
            Reset();
        }

        protected override async System.Threading.Tasks.Task<bool> LoadFromCache()
        {
            var lists = await Database.ExecuteAsync(db => db.Table<ItemEntry>().ToList().Select(x => x.Data).ToList());
            DistributionsLists = lists;
            // Returns false when the table is empty, for example before the first save or after
            // Clear; in that case the list is still set to the empty result.
            return lists.Any();
        }

        class ItemEntry : CacheEntry<APP_DistributionList>
        {
            /// <summary>
            /// A copy of Data's ID in its own column, so Get can filter rows by ID without reading
            /// every Data value.
            /// </summary>
            public int DistributionListID { get; set; }

            /// <summary>
            /// The SQLite library needs a parameterless constructor to create entries when it reads
            /// rows.
            /// </summary>
            public ItemEntry()
            {
            }

            public ItemEntry(APP_DistributionList list)
            {
                Data = list;
                DistributionListID = list.ID;
            }
        }
    }
}
