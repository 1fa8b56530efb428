/*
 * Provides a generic cache for one dashboard card's data, stored as a single row of entry type E.
 * A save deletes every row before inserting the current CardData. A load reads the first row back
 * into CardData.
 */
using Common.Caching;
using Xamarin.Forms;

namespace Field.Caching
{
    public abstract class DashboardCardCache<T, E> : AsyncProgramCacheBase where T : new() where E : CacheEntry<T>, new()
    {
        public T CardData { get; set; }

        protected DashboardCardCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<E>();
        }

        protected override System.Threading.Tasks.Task SaveToCache()
        {
            return Database.ExecuteAsync(db =>
            {
                // Emptying the table first keeps it at one row, so the load below can read any
                // first row.
                db.DeleteAll<E>();

                db.Insert(new E() {Data = CardData});
            });
        }

        public override void Clear()
        {
            Database.Execute(db => db.Table<E>().Delete(x => true));

            Reset();
        }

        protected override System.Threading.Tasks.Task<bool> LoadFromCache()
        {
            return Database.ExecuteAsync(db =>
            {
                var entry = db?.Table<E>().FirstOrDefault();
                // With no row, CardData becomes default(T).
                CardData = entry != null ? entry.Data : default(T);

                return CardData != null;
            });
        }

        public override void Reset()
        {
            base.Reset();
            CardData = default(T);
        }
    }
}
