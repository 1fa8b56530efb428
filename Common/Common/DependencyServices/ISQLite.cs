using Common.Caching;

namespace Common.DependencyServices
{
	/// <summary>
	/// Opens the app's SQLite databases where the platform keeps them.
	/// </summary>
	public interface ISQLite
	{
		/// <summary>
		/// Opens (creating if needed) the database of that name.
		/// </summary>
		ExtendedSQLiteConnection GetConnection(string databaseName);
	}
}
