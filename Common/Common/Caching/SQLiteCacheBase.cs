using System;
using Common.DependencyServices;

namespace Common.Caching
{
	/// <summary>
	/// What the SQLite caches share: the database, the status flags, the CacheChanged and Failed
	/// events, and named values (such as LastUpdated) kept per cache type in CacheValueEntry.
	/// </summary>
	public abstract class SQLiteCacheBase : ICache
	{
		const string LastUpdatedKey = "LastUpdated";

		protected readonly object StateLock = new object();

		protected SQLiteCacheBase(ExtendedSQLiteConnection database)
		{
			Database = database;
			CreateTableLocked<CacheValueEntry>();
		}

		protected ExtendedSQLiteConnection Database { get; set; }

		/// <summary>
		/// How long loaded data counts as fresh; null turns off refreshing by age.
		/// </summary>
		protected TimeSpan? ExpirationTime { get; set; } = TimeSpan.FromMinutes(30);

		public DateTime? LastUpdated { get; protected set; }

		public bool Updating { get; protected set; }

		public bool UpdateFailed { get; protected set; }

		public bool DataLoaded { get; protected set; }

		public bool LoadingLocalData { get; protected set; }

		public event EventHandler CacheChanged;

		public event EventHandler Failed;

		protected string CacheName => GetType().Name;

		protected bool Expired
		{
			get
			{
				if (!ExpirationTime.HasValue)
				{
					return false;
				}
				return !LastUpdated.HasValue || DateTime.Now - LastUpdated.Value > ExpirationTime.Value;
			}
		}

		protected static bool IsOnline()
		{
			try
			{
				return DependencyServiceFactory.AppUtils.IsInternetAvailable();
			}
			catch (Exception)
			{
				return true;
			}
		}

		protected void CreateTableLocked<T>()
		{
			Database.Execute(db => db.CreateTable<T>());
		}

		public virtual void Reset()
		{
			DataLoaded = false;
			LastUpdated = null;
			Updating = false;
			UpdateFailed = false;
		}

		/// <summary>
		/// Deletes the stored data; the subclasses say which rows.
		/// </summary>
		public virtual void Clear()
		{
		}

		public void SaveValue<T>(string key, T value)
		{
			var name = CacheName;
			var text = CacheSerializer.Serialize(value);
			Database.Execute(db =>
			{
				db.Table<CacheValueEntry>().Delete(x => x.Cache == name && x.Key == key);
				db.Insert(new CacheValueEntry { Cache = name, Key = key, Value = text });
			});
		}

		/// <summary>
		/// Gives default when the value was never saved or cannot be read.
		/// </summary>
		public T LoadValue<T>(string key)
		{
			var name = CacheName;
			try
			{
				var entry = Database.Execute(db => db.Table<CacheValueEntry>().FirstOrDefault(x => x.Cache == name && x.Key == key));
				return entry == null ? default(T) : CacheSerializer.Deserialize<T>(entry.Value);
			}
			catch (ObjectDisposedException)
			{
				throw;
			}
			catch (Exception e)
			{
				Common.Utilities.CalbedexUtil.ReportError(e);
				return default(T);
			}
		}

		protected void SaveLastUpdated()
		{
			SaveValue(LastUpdatedKey, LastUpdated);
		}

		/// <summary>
		/// After a cache read: a cache that did not set LastUpdated itself gets the stored time.
		/// </summary>
		protected void RestoreLastUpdated()
		{
			if (!LastUpdated.HasValue)
			{
				LastUpdated = LoadValue<DateTime?>(LastUpdatedKey);
			}
		}

		protected void DispatchCacheChanged()
		{
			Raise(() => CacheChanged, EventArgs.Empty);
		}

		protected void DispatchFailed()
		{
			Raise(() => Failed, EventArgs.Empty);
		}

		/// <summary>
		/// Calls each handler on its own, on the main thread as the pages that listen need, so one
		/// that throws does not stop the others or the update that raised the event. The handlers
		/// are those subscribed when it runs there: one that unsubscribed in between is not called.
		/// </summary>
		protected void Raise<TArgs>(Func<Delegate> handlers, TArgs args)
		{
			if (Xamarin.Forms.Device.IsInvokeRequired)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Raise(handlers, args));
				return;
			}
			foreach (var handler in handlers()?.GetInvocationList() ?? new Delegate[0])
			{
				try
				{
					handler.DynamicInvoke(this, args);
				}
				catch (Exception e)
				{
					Common.Utilities.CalbedexUtil.ReportError(e.InnerException ?? e);
				}
			}
		}
	}
}
