using System;
using System.Threading.Tasks;

namespace Common.Caching
{
	/// <summary>
	/// Base of the caches whose loading and storing are tasks. Updates run in the background;
	/// StatusChanged tells whether the last step failed.
	/// </summary>
	public abstract class AsyncProgramCacheBase : SQLiteCacheBase
	{
		TaskCompletionSource<bool> updateCompletion = CompletedSource();
		// Reading the stored data and taking the server's answer take turns: a read that ends
		// after an answer would otherwise put the older data back.
		readonly System.Threading.SemaphoreSlim dataTurn = new System.Threading.SemaphoreSlim(1, 1);

		protected AsyncProgramCacheBase(ExtendedSQLiteConnection database) : base(database)
		{
		}

		protected abstract Task LoadRemoteData();

		protected abstract Task SaveToCache();

		protected abstract Task<bool> LoadFromCache();

		/// <summary>
		/// Raised when Updating or LoadingLocalData change; the argument is true when an update
		/// failed.
		/// </summary>
		public event EventHandler<bool> StatusChanged;

		/// <param name="loadFromCache">Read the stored data first, so listeners get it before the server answers</param>
		/// <param name="force">Ask the server even when the loaded data has not expired</param>
		/// <param name="triggerUpdate">Ask the server at all; false only reads the stored data</param>
		public void Update(bool loadFromCache = false, bool force = true, bool triggerUpdate = true)
		{
			var remote = false;
			var offline = false;
			TaskCompletionSource<bool> completion = null;
			if (triggerUpdate)
			{
				lock (StateLock)
				{
					// A running update already brings the newest data.
					if (!Updating)
					{
						if (IsOnline())
						{
							// Set at once, so Updating is true as soon as Update returns.
							Updating = remote = true;
							updateCompletion = completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
						}
						else
						{
							offline = true;
						}
					}
				}
			}

			Task.Run(async () =>
			{
				if (loadFromCache)
				{
					// Data read before is handed to the listeners again, as a first read would.
					if (DataLoaded)
					{
						DispatchCacheChanged();
					}
					else
					{
						await PokeAsync(false);
					}
				}
				if (offline)
				{
					DispatchStatusChanged(false);
				}
				if (remote)
				{
					await UpdateRemote(force, completion);
				}
			});
		}

		async Task UpdateRemote(bool force, TaskCompletionSource<bool> completion)
		{
			if (!force && !DataLoaded)
			{
				await PokeAsync(false);
			}
			if (!force && DataLoaded && !Expired)
			{
				Updating = false;
				completion.TrySetResult(true);
				DispatchStatusChanged(false);
				return;
			}

			DispatchStatusChanged(false);
			try
			{
				await dataTurn.WaitAsync();
				try
				{
					await LoadRemoteData();
					await SaveToCache();
				}
				finally
				{
					dataTurn.Release();
				}
				LastUpdated = DateTime.Now;
				SaveLastUpdated();

				DataLoaded = true;
				UpdateFailed = false;
				Updating = false;
				completion.TrySetResult(true);
				DispatchCacheChanged();
				DispatchStatusChanged(false);
			}
			catch (Exception e)
			{
				if (!(e is ObjectDisposedException))
				{
					Common.Utilities.CalbedexUtil.ReportError(e);
				}
				UpdateFailed = true;
				Updating = false;
				completion.TrySetResult(false);
				DispatchFailed();
				DispatchStatusChanged(true);
			}
		}

		/// <summary>
		/// Reads the stored data once (again with forceCacheLoad) in the background, then updates
		/// from the server if allowed and the data is missing or expired.
		/// </summary>
		public void Poke(bool canUpdate = true, bool forceCacheLoad = false)
		{
			Task.Run(async () =>
			{
				await PokeAsync(forceCacheLoad);
				if (canUpdate && (Expired || !DataLoaded))
				{
					Update();
				}
			});
		}

		async Task PokeAsync(bool forceCacheLoad)
		{
			if (DataLoaded && !forceCacheLoad)
			{
				return;
			}

			LoadingLocalData = true;
			DispatchStatusChanged(false);

			var loaded = false;
			await dataTurn.WaitAsync();
			try
			{
				loaded = await LoadFromCache();
				if (loaded)
				{
					RestoreLastUpdated();
				}
			}
			catch (Exception e)
			{
				if (!(e is NotSupportedException) && !(e is ObjectDisposedException))
				{
					Common.Utilities.CalbedexUtil.ReportError(e);
				}
			}
			finally
			{
				dataTurn.Release();
			}

			LoadingLocalData = false;
			DispatchStatusChanged(false);

			if (loaded)
			{
				DataLoaded = true;
				DispatchCacheChanged();
			}
		}

		/// <summary>
		/// Completes once data is loaded: from the store, or else from the server (an update is
		/// started if none runs). Gives whether data is there.
		/// </summary>
		public async Task<bool> IsCacheDataReady()
		{
			await PokeAsync(false);
			if (!DataLoaded && !Updating)
			{
				Update();
			}

			Task<bool> running;
			lock (StateLock)
			{
				running = updateCompletion.Task;
			}
			await running;
			return DataLoaded;
		}

		protected void DispatchStatusChanged(bool failed)
		{
			Raise(() => StatusChanged, failed);
		}

		static TaskCompletionSource<bool> CompletedSource()
		{
			var source = new TaskCompletionSource<bool>();
			source.SetResult(true);
			return source;
		}
	}
}
