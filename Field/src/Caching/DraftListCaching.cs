/*
 * Holds the list of draft summaries both in memory as Drafts and in a SQLite table, filled from
 * the Field web service or from that table through the base class hooks and written back by
 * replacing the whole table. Deleting or updating a draft changes the table and the in-memory list
 * inside one database callback, and deleting also removes the full draft data kept by
 * ProjectCache.Instance.Draft. DeleteDraftIfOutdated compares a list entry with that full draft to
 * decide whether the stored draft must be discarded.
 */
using Common.Caching;
using Common.DependencyServices;
using static Field.Services.WS;
using Field.Utilities;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Field.Caching
{
    public class DraftListCache : AsyncProgramCacheBase
    {
        List<Field.Service.APP_Draft> _Drafts;
        readonly object draftLock = new object();

        public DraftListCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<DraftItemEntry>();
        }

        /// <summary>
        /// The lock covers reading and replacing the list reference only; changes made through the
        /// returned list are not guarded by it.
        /// </summary>
        public List<Field.Service.APP_Draft> Drafts
        {
            get { lock (draftLock) { return _Drafts; } }
            private set { lock (draftLock) { _Drafts = value; } }
        }

        protected override async Task LoadRemoteData()
        {
            var draftsResult = await Services.WS.Field.GetDraftsAsync();
            Drafts = draftsResult.Value;
        }

        protected override Task<bool> LoadFromCache()
        {
            return Database.ExecuteAsync(db =>
            {
                Drafts = db.Table<DraftItemEntry>().Select(x => x.Data).ToList();
                // True only when the table held at least one draft, so an empty table counts as a
                // miss.
                return Drafts?.Any() == true;
            });
        }

        protected override Task SaveToCache()
        {
            return Database.ExecuteAsync(db =>
            {
                // The table is emptied and refilled to mirror Drafts exactly; InsertAll's true
                // argument runs the inserts in one transaction.
                db.DeleteAll<DraftItemEntry>();
                db.InsertAll(Drafts.Select(x => new DraftItemEntry(x)), true);
            });
        }

        public override void Reset(){
            base.Reset();
            Drafts = null;
        }

        async Task<DraftItemEntry> GetEntry(int id)
        {
            return await Database.ExecuteAsync(db => db.Table<DraftItemEntry>().FirstOrDefault(x => x.DraftID == id));
        }

        public async Task<bool> DeleteDraftIfOutdated(int draftID)
        {
            var remote = await GetEntry(draftID);
            var draftCache = ProjectCache.Instance.Draft;
            // Passing true reads only the stored full draft and never the network, so a missing
            // row gives null.
            var local = await draftCache.GetDraftData(draftID, true);

            var isOutdated = RegistrationUtilities.IsOutdated(local?.Modified, remote?.Data.Modified, false);

            if (isOutdated)
            {
                await draftCache.Delete(draftID);
            }

            // True means no usable local full draft remains, either because it was discarded or
            // because there never was one.
            return isOutdated || local == null;
        }

        public async Task DeleteDraft(int draftID)
        {
            await Database.ExecuteAsync(db =>
            {
                db.Table<DraftItemEntry>().Delete(entry => entry.DraftID == draftID);
                // Drafts is null before any load; the list is then left alone and only the table
                // changes.
                Drafts?.RemoveAll(draft => draft.DraftID == draftID);
            });

            await ProjectCache.Instance.Draft.Delete(draftID);
        }

        public async Task DeleteDraft(string draftGuid)
        {
            await Database.ExecuteAsync(db =>
            {
                db.Table<DraftItemEntry>().Delete(entry => entry.DraftGuid == draftGuid);
                Drafts?.RemoveAll(draft => draft.DraftGuid == draftGuid);
            });

            await ProjectCache.Instance.Draft.Delete(draftGuid);
        }

        public async Task UpdateDraft(Field.Service.APP_Draft draft){
            await Database.ExecuteAsync(db =>
            {
                // Matched by GUID, so the updated draft replaces the old row and moves to the end
                // of the in-memory list.
                db.Table<DraftItemEntry>().Delete(x => x.DraftGuid == draft.DraftGuid);
                db.Insert(new DraftItemEntry(draft));
                Drafts?.RemoveAll(x => x.DraftGuid == draft.DraftGuid);
                Drafts?.Add(draft);
            });
        }

        public override void Clear()
        {
            Database.Execute(db =>
            {
                db.Table<DraftItemEntry>().Delete(x => true);
            });

            // Reset after deleting the rows also drops the in-memory list, so Drafts stays null
            // until the next load.
            Reset();
        }
    }

    /// <summary>
    /// Same column layout as DraftEntry, but wrapping the summary type that fills the list.
    /// </summary>
    class DraftItemEntry : CacheEntry<Field.Service.APP_Draft>
    {
        public int DraftID { get; set; }
        public string DraftGuid { get; set; }
        public System.DateTime Modified { get; set; }

        public DraftItemEntry() { }

        public DraftItemEntry(Field.Service.APP_Draft draft)
        {
            Data = draft;
            DraftID = draft.DraftID;
            DraftGuid = draft.DraftGuid;
            Modified = draft.Modified;
        }
    }
}
