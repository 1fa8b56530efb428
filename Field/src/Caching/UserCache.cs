/*
 * Opens the per-user SQLite database, named from the endpoint and email, and holds the user's
 * project list cache on it. SetUser replaces the single static instance, disposing the old
 * connection first. The constructor sets the service endpoint and then the user's auth before
 * building the cache, and the user is reported to analytics and to App Center.
 */
using System;

using Common.Caching;
using Common.DependencyServices;
using Common.Models;

using Field.Caching;
using Field.Service;
using Field.Services;
using Field.Models;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Concurrent;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace Field.Caching
{
	class UserCache : CacheBase
	{
		#region Fields, Properties, Contructor
		public ProjectListCache ProjectListCache;

		string Email { get; }
		string EndPoint { get; }

		// Getters
		public static UserCache Instance { get; private set; }

		UserCache(string auth, string email, string endPoint)
		{
			Email = email;
			EndPoint = endPoint;

			database =  DependencyService.Get<ISQLite>().GetConnection(Sanitize(EndPoint, Email) + "_User");

			Services.WS.SetEndPoint(endPoint);
			Services.WS.SetUser(auth);

			ProjectListCache = new ProjectListCache(database);
			Common.Utilities.Analytics.SetUserID(UserData.Guid);
		}
		#endregion

		public static void SetUser(string auth, string email, string endpoint)
		{
			Instance?.Dispose();
			Instance = new UserCache(auth, email, endpoint);
			AppCenter.SetUserId(email); // Set user for App center
		}
	}
}
