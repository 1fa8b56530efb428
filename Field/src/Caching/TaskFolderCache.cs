using Common.Caching;
using Field.Services;
using static Field.Services.WS;
using System.Threading.Tasks;
using System.Collections.Generic;
using Field.Service;
using System.Linq;
namespace Field.Caching
{
	/// <summary>
    /// A cache of task folders used when viewing the task list.
    /// Folders are loaded in the beginning, from both cache and
    /// the server, to speed up the program. Folders generally
    /// have a row count that is shown on the button so we need
    /// to refresh the layout if the server has new data.
    /// </summary>
    internal class TaskFolderCache : AsyncProgramCacheBase
	{
        /// <summary>
        /// Holds data for the task folders.
        /// </summary>
        private class TaskFolderEntry : CacheEntry<APP_TaskFolder>
        { }

        private class CustomFilterFolderEntry : CacheEntry<APP_CustomTaskFilterFolder>
        {}

        /// <summary>
        /// List of task folders.
        /// </summary>
        public List<APP_TaskFolder> Folders { get; private set; }

        /// <summary>
        /// List of custom task filter folders.
        /// </summary>
        public List<APP_CustomTaskFilterFolder> CustomFilterFolders { get; set; }

        /// <summary>
        /// Number of draft tasks I have.
        /// </summary>
        public int DraftCount { get; private set; }

        /// <summary>
        /// Do I have any draft tasks.
        /// </summary>
        public bool HasDrafts { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">The database connection.</param>
        public TaskFolderCache(ExtendedSQLiteConnection database)
            : base(database)
        {
            // Both tables must exist before any load or save, since LoadFromCache reads them
            // unconditionally and an empty table then yields no folders.
            CreateTableLocked<TaskFolderEntry>();
            CreateTableLocked<CustomFilterFolderEntry>();
        }

        /// <summary>
        /// Gets a task folder.
        /// </summary>
        /// <param name="type">The folder we are looking for</param>
        /// <returns>The folder, null if not found.</returns>
        public APP_TaskFolder GetTaskFolder(APP_TaskFolderTypeEnum type)
        {
            // Returns null both before any load and after Reset, because Folders is null then, and
            // also when no folder has the requested type.
            return Folders?.FirstOrDefault(f => f.FolderType == type);
        }

        /// <summary>
        /// Loads the remote data.
        /// </summary>
        protected override async Task LoadRemoteData()
        {
            // Server nulls are replaced by empty lists so that SaveToCache and LoadFromCache can
            // enumerate without null checks.
            var output = (await WS.Field.GetTaskFolders2Async()).Value;
            Folders = output.Folders ?? new List<APP_TaskFolder>();
            CustomFilterFolders = output.CustomFilterFolders ?? new List<APP_CustomTaskFilterFolder>();
            DraftCount = output.DraftCount;
            HasDrafts = output.HasDrafts;
        }

        /// <summary>
        /// Saves data to the cache.
        /// </summary>
        protected override Task SaveToCache()
        {
            return Database.ExecuteAsync(
                db => 
                {
                    // The whole table is replaced each save, so folders the server no longer
                    // returns disappear from the cache.
                    db.DeleteAll<TaskFolderEntry>();
                    db.InsertAll(Folders.Select(entry => new TaskFolderEntry { Data = entry }));
                    db.DeleteAll<CustomFilterFolderEntry>();
                    db.InsertAll(CustomFilterFolders.Select(entry => new CustomFilterFolderEntry { Data = entry }));
                    // Draft count and flag are kept as single stored values, not rows, so they
                    // survive alongside the folder tables.
                    SaveValue(nameof(DraftCount), DraftCount);
                    SaveValue(nameof(HasDrafts), HasDrafts);
                }
            );
        }

        /// <summary>
        /// Resets the cache.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Folders = null;
            CustomFilterFolders = null;
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public override void Clear()
        {
            // Only folder rows are deleted here; custom filter folder rows and the saved draft
            // values stay until the next save replaces them.
            Database.Execute(db => db.Table<TaskFolderEntry>().Delete(x => true));
            Reset();
        }

        /// <summary>
        /// Loads data from the cache.
        /// </summary>
        /// <returns>True if data was loaded.</returns>
        protected override Task<bool> LoadFromCache()
        {
            return Database.ExecuteAsync(
                db =>
                {
                    Folders = db.Table<TaskFolderEntry>().Select(x => x.Data).ToList();
                    CustomFilterFolders = db.Table<CustomFilterFolderEntry>().Select(x => x.Data).ToList(); 
                    DraftCount = LoadValue<int>(nameof(DraftCount));
                    HasDrafts = LoadValue<bool>(nameof(HasDrafts));
                    // A cache holding only custom filter folders counts as empty, so loading is
                    // reported as failed and the server result is relied on.
                    return Folders.Any();
                }
            );
        }
    }
}
