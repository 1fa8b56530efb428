using System;
using System.Xml.Linq;

namespace Common.Caching
{
	/// <summary>
	/// Base of the caches whose remote load is callback based: LoadRemoteData starts the request and
	/// its callbacks end in FinishedUpdating or LoadRemoteFailed. Reading and writing the store is
	/// synchronous.
	/// </summary>
	public abstract class ProgramCacheBase : SQLiteCacheBase
	{
		protected ProgramCacheBase(ExtendedSQLiteConnection database) : base(database)
		{
		}

		protected abstract void LoadRemoteData();

		protected abstract void SaveToCache();

		protected abstract bool LoadFromCache();

		/// <summary>
		/// Raised when Updating, UpdateFailed or LoadingLocalData change.
		/// </summary>
		public event EventHandler StatusChanged;

		/// <param name="loadFromCache">Read the stored data first, so listeners get it before the server answers</param>
		/// <param name="force">Ask the server even when the loaded data has not expired</param>
		public void Update(bool loadFromCache = false, bool force = true)
		{
			if (loadFromCache)
			{
				Poke(false);
			}

			lock (StateLock)
			{
				// A running update already brings the newest data.
				if (Updating)
				{
					return;
				}
				if (!force && DataLoaded && !Expired)
				{
					return;
				}
				Updating = IsOnline();
			}

			DispatchStatusChanged();
			if (!Updating)
			{
				return;
			}

			try
			{
				LoadRemoteData();
			}
			catch (Exception e)
			{
				LoadRemoteFailed(e, null);
			}
		}

		/// <summary>
		/// Reads the stored data once (again with forceCacheLoad), then updates from the server if
		/// allowed and the data is missing or expired. Unless forced, the stored data is not read
		/// while an update runs, and no update starts during the read, so older rows never replace
		/// what the server just gave.
		/// </summary>
		public void Poke(bool canUpdate = true, bool forceCacheLoad = false)
		{
			if (!DataLoaded || forceCacheLoad)
			{
				var read = false;
				var loaded = false;
				lock (StateLock)
				{
					if (!Updating || forceCacheLoad)
					{
						read = true;
						LoadingLocalData = true;
						DispatchStatusChanged();
						try
						{
							loaded = LoadFromCache();
							if (loaded)
							{
								RestoreLastUpdated();
							}
						}
						catch (ObjectDisposedException)
						{
							// The database was closed (another project or user was opened).
						}
						catch (Exception e)
						{
							Common.Utilities.CalbedexUtil.ReportError(e);
						}
					}
				}

				if (read)
				{
					LoadingLocalData = false;
					DispatchStatusChanged();
				}

				if (loaded)
				{
					DataLoaded = true;
					DispatchCacheChanged();
				}
			}

			if (canUpdate && (Expired || !DataLoaded))
			{
				Update();
			}
		}

		/// <summary>
		/// Ends a successful remote load. With saveToCache the new data is written to the store
		/// before listeners hear of it.
		/// </summary>
		protected void FinishedUpdating(bool saveToCache)
		{
			try
			{
				if (saveToCache)
				{
					SaveToCache();
				}
				LastUpdated = DateTime.Now;
				SaveLastUpdated();
			}
			catch (ObjectDisposedException)
			{
				// The database was closed (another project or user was opened).
			}
			catch (Exception e)
			{
				Common.Utilities.CalbedexUtil.ReportError(e);
			}

			DataLoaded = true;
			UpdateFailed = false;
			Updating = false;
			DispatchCacheChanged();
			DispatchStatusChanged();
		}

		/// <summary>
		/// Ends a failed remote load; the loaded data stays. Fits the error callbacks of the
		/// service calls.
		/// </summary>
		protected void LoadRemoteFailed(Exception e, XElement x)
		{
			UpdateFailed = true;
			Updating = false;
			DispatchFailed();
			DispatchStatusChanged();
		}

		protected void DispatchStatusChanged()
		{
			Raise(() => StatusChanged, EventArgs.Empty);
		}
	}
}
