using SQLite;

namespace Common.Caching
{
	/// <summary>
	/// One named value a cache keeps beside its rows (for example LastUpdated), stored as JSON.
	/// </summary>
	public class CacheValueEntry
	{
		[PrimaryKey, AutoIncrement]
		public int EntryID { get; set; }

		[Indexed]
		public string Cache { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }
	}
}
