using System.IO;
using System.Linq;
using Common.DependencyServices;
using Field.Caching.Synchronization;

namespace Common.Caching.Synchronization
{
	/// <summary>
	/// Where the outboxes keep their data, and the task outbox's draft lookup.
	/// </summary>
	public static class OutboxExtensions
	{
		static readonly object DatabaseLock = new object();
		static ExtendedSQLiteConnection database;

		/// <summary>
		/// Files that queued actions carry (photos), one folder per action.
		/// </summary>
		public static string OutboxBinaryFolderPath => Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Outbox");

		/// <summary>
		/// The database file all outboxes share.
		/// </summary>
		public static string OutboxDatabasePath => Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Outbox.db3");

		/// <summary>
		/// The open outbox database; opened again when the data folder has changed.
		/// </summary>
		internal static ExtendedSQLiteConnection Database
		{
			get
			{
				lock (DatabaseLock)
				{
					var path = OutboxDatabasePath;
					if (database == null || database.DatabasePath != path)
					{
						database = new ExtendedSQLiteConnection(path);
					}
					return database;
				}
			}
		}

		/// <summary>
		/// The queued task action made from the draft, or null.
		/// </summary>
		public static TaskAction GetDraft(this Outbox<TaskAction> outbox, string draftGuid)
		{
			if (string.IsNullOrEmpty(draftGuid))
			{
				return null;
			}
			return outbox.GetActions(a => a.DraftGuid == draftGuid || a.Data?.DraftGuid == draftGuid).LastOrDefault();
		}
	}
}
