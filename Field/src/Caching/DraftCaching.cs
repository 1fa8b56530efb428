/*
 * Stores full draft data in a SQLite table, where SaveDraft keeps one row per draft ID, and
 * fetches a draft from the Field web service only when the caller allows it and no row exists. The
 * base class loading hooks are not used: each throws NotSupportedException, so the cache is driven
 * only through its public per-draft methods. Every fetch is written through SaveDraft before it is
 * returned. The delete methods remove rows by ID, by a list of IDs or by GUID.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Utilities;
using static Field.Services.WS;
using SQLite;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Field.Caching
{
    public class DraftCache : AsyncProgramCacheBase
    {
        public DraftCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<DraftEntry>();
        }

        protected override Task LoadRemoteData(){ throw new System.NotSupportedException(); }
        protected override Task<bool> LoadFromCache() { throw new System.NotSupportedException(); }
        protected override Task SaveToCache() { throw new System.NotSupportedException(); }

        public async Task<Field.Service.APP_DraftData> GetDraftData(int draftID, bool loadFromCache = false)
        {
            var entry = (await GetEntry(draftID));
            var draftData = entry?.Data;

            // Goes to the network only when the caller did not ask for cache only, no row exists
            // and the device is online; e.g. GetDraftData(5, true) with no row returns null
            // without a request.
            if (!loadFromCache && (draftData == null) && DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                draftData = await LoadDraftDataAsync(draftID);
            }

            return draftData;
        }

        public async Task<Field.Service.APP_DraftData> LoadDraftDataAsync(int draftID)
        {
            var draftDataResult = await Services.WS.Field.GetDraftAsync(draftID);
            var draft = draftDataResult.Value;
            // Saved before returning, so the next GetDraftData call for this ID finds the row.
            await SaveDraft(draft);
            return draft;
        }

        public async Task<List<Field.Service.APP_DraftData>> LoadDraftsDataAsync(List<int> draftIDs)
        {
            var draftDatasResult = await Services.WS.Field.GetDraftsDataAsync(draftIDs);
            var drafts = draftDatasResult.Value;
            // A null list from the service skips saving and is returned as null; otherwise each
            // draft is saved as its own concurrent task.
            var saveTasks = drafts?.Select(SaveDraft) ?? Enumerable.Empty<Task>();
            await Task.WhenAll(saveTasks);
            return drafts;
        }

        public async Task SaveDraft(Field.Service.APP_DraftData draft)
        {
            await Database.ExecuteAsync(db =>
            {
                // Deleting before inserting keeps one row per DraftID when the same draft is saved
                // again.
                db.Table<DraftEntry>().Delete(x => x.DraftID == draft.DraftID);
                db.Insert(new DraftEntry(draft));
            });

        }

        Task<DraftEntry> GetEntry(int id){
            return Database.ExecuteAsync(db => db.Table<DraftEntry>().FirstOrDefault(x => x.DraftID == id));
        }

        public async Task Delete(int id)
        {
            await Database.ExecuteAsync(db => db.Table<DraftEntry>().Delete(x => x.DraftID == id));
        }

        public async Task Delete(List<int> ids)
        {
            // A null list deletes nothing; each ID's delete runs as its own task.
            var tasks = ids?.Select(Delete) ?? Enumerable.Empty<Task>();
            await Task.WhenAll(tasks);
        }

        public async Task Delete(string guid)
        {
            await Database.ExecuteAsync(db => db.Table<DraftEntry>().Delete(x => x.DraftGuid == guid));
        }

        public override void Clear()
        {
            Database.Execute(db =>
            {
                // Runs synchronously and removes every row, unlike the async delete methods.
                db.Table<DraftEntry>().Delete(x => true);
            });
        }
    }


    /// <summary>
    /// Copies DraftID, DraftGuid and Modified out of the payload into their own columns so rows can
    /// be filtered by them; the parameterless constructor lets SQLite-net create instances when
    /// reading rows.
    /// </summary>
    class DraftEntry : CacheEntry<Field.Service.APP_DraftData>
    {
        public int DraftID { get; set; }
        public string DraftGuid { get; set; }
        public System.DateTime Modified { get; set; }

        public DraftEntry() { }

        public DraftEntry(Field.Service.APP_DraftData draftData)
        {
            Data = draftData;
            DraftID = draftData.DraftID;
            DraftGuid = draftData.DraftGuid;
            Modified = draftData.Modified;
        }
    }
}
