using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace Common.Caching
{
	/// <summary>
	/// A SQLite database file that several caches share. Every access goes through Execute or
	/// ExecuteAsync, which lock on the connection, so one cache at a time uses it.
	/// </summary>
	public class ExtendedSQLiteConnection : SQLiteConnection
	{
		bool closed;

		public ExtendedSQLiteConnection(string databasePath)
			: base(Prepare(databasePath), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true)
		{
		}

		static string Prepare(string databasePath)
		{
			var folder = Path.GetDirectoryName(databasePath);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			return databasePath;
		}

		public void Execute(Action<SQLiteConnection> action)
		{
			lock (this)
			{
				CheckOpen();
				action(this);
			}
		}

		public T Execute<T>(Func<SQLiteConnection, T> func)
		{
			lock (this)
			{
				CheckOpen();
				return func(this);
			}
		}

		public Task ExecuteAsync(Action<SQLiteConnection> action)
		{
			return Task.Run(() => Execute(action));
		}

		public Task<T> ExecuteAsync<T>(Func<SQLiteConnection, T> func)
		{
			return Task.Run(() => Execute(func));
		}

		/// <summary>
		/// Closes the file; later calls on this connection throw ObjectDisposedException.
		/// </summary>
		public void CloseConnection()
		{
			lock (this)
			{
				closed = true;
				Close();
			}
		}

		void CheckOpen()
		{
			if (closed)
			{
				throw new ObjectDisposedException(DatabasePath);
			}
		}
	}
}
