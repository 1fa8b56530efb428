using SQLite;

namespace Common.Caching
{
	/// <summary>
	/// A cache row: Data is kept serialized in the Serialized column and read back on first use.
	/// Subclasses add their own columns to look rows up by.
	/// </summary>
	public class CacheEntry<T>
	{
		string serialized;
		T data;
		bool hasData;

		[PrimaryKey, AutoIncrement]
		public int EntryID { get; set; }

		/// <summary>
		/// While Data is set, this is made from it, so changes made to Data are saved on update.
		/// </summary>
		public string Serialized
		{
			get => hasData ? CacheSerializer.Serialize(data) : serialized;
			set
			{
				serialized = value;
				data = default(T);
				hasData = false;
			}
		}

		[Ignore]
		public T Data
		{
			get
			{
				if (!hasData)
				{
					data = CacheSerializer.Deserialize<T>(serialized);
					hasData = true;
				}
				return data;
			}
			set
			{
				data = value;
				hasData = true;
			}
		}
	}
}
