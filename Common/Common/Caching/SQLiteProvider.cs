using System.IO;
using Common.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(Common.Caching.SQLiteProvider))]

namespace Common.Caching
{
	/// <summary>
	/// The ISQLite dependency service: keeps each database as "name.db3" in the app's root data
	/// folder, where the cache clean-up looks for files ending in _User and _Project.
	/// </summary>
	public class SQLiteProvider : ISQLite
	{
		public static string GetPath(string name)
		{
			return Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, name + ".db3");
		}

		public ExtendedSQLiteConnection GetConnection(string databaseName)
		{
			return new ExtendedSQLiteConnection(GetPath(databaseName));
		}
	}
}
