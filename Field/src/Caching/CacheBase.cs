/*
 * Holds the SQLite connection shared by the per-user and per-project caches, closes it under a
 * lock, and builds lowercase, trimmed, length-capped database names from an endpoint and email.
 */
using System;
using SQLite;

using Common.Caching;

namespace Field.Caching
{
	class CacheBase
	{
		protected ExtendedSQLiteConnection database;

		protected void Dispose()
		{
			if (database != null)
			{
				lock (database)
				{
					database.CloseConnection();
					database.Dispose();
				}
			}
		}

		public static string Sanitize(string endpoint, string email)
		{
			var scopeID = endpoint?.ToLower()?.Trim();
			var userID = email?.ToLower()?.Trim();

			// A null endpoint or email adds an empty part, so only the underscore separator is
			// certain to appear.
			var res = scopeID + "_" + userID;
			if (res.Length > 100)
				res = res.Substring(0, 100);

			return res;
		}
	}
}
