/*
 * Keeps the compact list of capture items in memory and mirrors it to a SQLite table of entries
 * keyed by item ID. The base class drives the load cycle: remote loading fills the list,
 * SaveToCache replaces the whole table with it, and LoadFromCache reads the table back into
 * memory. The 360-image and photo views are filtered from the current list on each read. Reset
 * drops the in-memory list, while Clear also empties the table.
 */
using Common.Models;
using Common.Caching;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Field.Service;
using Field.Services;

using SQLite;
using Xamarin.Forms;
using Common.DependencyServices;


namespace Field.Caching
{
	public class CaptureListCache : AsyncProgramCacheBase
	{
		/// <summary>
		/// Guards only swapping the list reference, not changes to the list's contents.
		/// </summary>
		object captureLock = new object();

		List<APP_CaptureCompactItem> _CaptureItems;
		public List<APP_CaptureCompactItem> CaptureItems
		{
			get { lock (captureLock) { return _CaptureItems; } }
			private set { lock (captureLock) { _CaptureItems = value; } }
		}

		public List<APP_CaptureCompactItem> Capture360Items
		{
			get
			{
				// Reading the property once lets the filter work on one snapshot even if the list
				// is replaced meanwhile; it is null before any load.
				var list = CaptureItems;
				if (list == null) return null;
				return list.Where(x => x.Type == CaptureTypeEnum.Image360).ToList();
			}
		}

		public List<APP_CaptureCompactItem> CapturePhotoAlbumItems
		{
			get
			{
				var list = CaptureItems;
				if (list == null) return null;
				return list.Where(x => x.Type == CaptureTypeEnum.Photo).ToList();
			}
		}

		public CaptureListCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<CaptureItemEntry>();
		}

		protected async override Task LoadRemoteData()
		{
			var captureResponse = await WS.Field.GetCaptureCompactItemsAsync();
			CaptureItems = captureResponse.Value;
		}

		protected override Task<bool> LoadFromCache()
		{
			return Database.ExecuteAsync(database =>
			{
				// An empty table yields an empty list and false, which reports that no cached data
				// was found.
				var list = database.Table<CaptureItemEntry>().Select(x => x.Data).ToList();
				CaptureItems = list;
				return list != null && list.Any();
			});
		}

		protected override Task SaveToCache()
		{
			return Database.ExecuteAsync(database =>
			{
				// Deleting first makes the table an exact copy of the current list rather than an
				// append.
				database.DeleteAll<CaptureItemEntry>();
				database.InsertAll(CaptureItems.Select(x => new CaptureItemEntry(x)));
			});
		}

		public override void Reset()
		{
			base.Reset();
			CaptureItems = null;
		}

		public override void Clear()
		{
			Database.Execute(database => database.Table<CaptureItemEntry>().Delete(x => true));
			Reset();
		}

		public APP_CaptureCompactItem Get(int id)
		{
			return Database.Execute(database =>
			{
				var entry = database.Table<CaptureItemEntry>().FirstOrDefault(x => x.LocationPointID == id);
				return entry?.Data;
			});
		}
	}

	class CaptureItemEntry : CacheEntry<APP_CaptureCompactItem> 
	{
		public int LocationPointID { get; set; }
		public CaptureItemEntry() { }
		public CaptureItemEntry(APP_CaptureCompactItem item)
		{
			LocationPointID = item.ID;
			Data = item;
		}
	}
}
