/*
 * Stores single capture location points in SQLite by ID, fetched on demand rather than through the
 * base class's load cycle, whose three hooks throw NotSupportedException.
 * LoadCaptureLocationPointAsync fetches a point from the service, saves it locally and returns it.
 * GetCaptureLocationPoint reads only the local table and yields null when no row exists. Saving
 * replaces any row with the same ID.
 */
using Common.Models;
using Common.Caching;

using System;
using System.Linq;
using System.Threading.Tasks;

using Field.Service;
using Field.Services;

using SQLite;
using Xamarin.Forms;
using Common.DependencyServices;


namespace Field.Caching
{
	public class CaptureLocationPointCache : AsyncProgramCacheBase
	{
		public CaptureLocationPointCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<CaptureLocationPointEntry>();
		}

		/// <summary>
		/// If a base-class update path calls any of these hooks, it throws; callers use the
		/// explicit load, get and save methods instead.
		/// </summary>
		protected override Task LoadRemoteData()
		{
			throw new NotSupportedException();
		}

		protected override Task<bool> LoadFromCache()
		{
			throw new NotSupportedException();
		}

		protected override Task SaveToCache()
		{
			throw new NotSupportedException();
		}

		public async Task<APP_CaptureLocationPoint> GetCaptureLocationPoint(int locationPointID)
		{
			var entry = await GetEntry(locationPointID);
			return entry?.Data;
		}

		public async Task<APP_CaptureLocationPoint> LoadCaptureLocationPointAsync(int locationPointID)
		{
			var response = await WS.GetFieldService(15).GetCaptureLocationPointAsync(locationPointID);
			var locationPoint = response.Value;
			await SaveCaptureLocationPoint(locationPoint);
			return locationPoint;
		}


		public async Task SaveCaptureLocationPoint(APP_CaptureLocationPoint locationPoint)
		{

			await Database.ExecuteAsync(db =>
			{
				var entry = new CaptureLocationPointEntry()
				{
					LocationPointID = locationPoint.ID,
					Data = (locationPoint)
				};
				// Delete then insert, both inside one ExecuteAsync call, means a repeated save
				// leaves a single row for that location point ID.
				db.Table<CaptureLocationPointEntry>().Delete(x => x.LocationPointID == locationPoint.ID);
				db.Insert(entry);
			});
		}

		public override void Clear()
		{
			Database.Execute(database => database.Table<CaptureLocationPointEntry>().Delete(x => true));
			Reset();
		}

		private Task<CaptureLocationPointEntry> GetEntry(int id)
		{
			return Database.ExecuteAsync(database => database.Table<CaptureLocationPointEntry>().FirstOrDefault(x => x.LocationPointID == id));
		}

		public async Task Delete(int id)
		{
			await Database.ExecuteAsync(database => database.Table<CaptureLocationPointEntry>().Delete(x => x.LocationPointID == id));
		}
	}

	class CaptureLocationPointEntry : CacheEntry<APP_CaptureLocationPoint>
	{
		public int LocationPointID { get; set; }
		
		public CaptureLocationPointEntry() : base() { }
	}
}
