/*
 * Holds the compact checklist items for one scope: a set of type IDs (Filter mode), a room, a zone
 * or a 3D element. TypeIDs acts as the cache key: assigning a different list drops the items and
 * resets the base state. Remote loads pick the service call by CacheMode. The SQLite store is
 * keyed by type ID, so LoadFromCache and SaveToCache only select or delete rows for the current
 * TypeIDs. GetChecklists repaints each item's StatusColor, showing the unsent colour for new items
 * and those with pending outbox actions.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Field.Caching
{
	public class ChecklistListCache : ProgramCacheBase
	{
		object checklistLock = new object();

		// The status colour each item had before it was first shown as unsent.
		static readonly ConditionalWeakTable<ChecklistCompactItem, StrongBox<uint>> originalColors = new ConditionalWeakTable<ChecklistCompactItem, StrongBox<uint>>();

		private List<int> _TypeIDs;
		public int? TypeID
		{
			// An empty list yields 0, not null, because FirstOrDefault on List<int> returns 0;
			// only a null list gives null.
			get => TypeIDs?.FirstOrDefault();
			set => TypeIDs = value != null ? new List<int>() { value.Value } : null;
		}
		public List<int> TypeIDs
		{
			get => _TypeIDs;
			set
			{
				// This is a reference comparison, so a new list with the same IDs still clears
				// Checklists and resets the base.
				if (value == _TypeIDs)
					return;

				_TypeIDs = value;
				Checklists = null;
				base.Reset();
			}
		}

		public ChecklistListCacheMode CacheMode;
		public string ZoneName;
		public string RoomName;
		public string ElementUniqueID;

		public int BaseBuildingID;

		private List<ChecklistCompactItem> _Checklists;
		public List<ChecklistCompactItem> Checklists
		{
			// The lock guards only swapping the list reference; callers enumerate the returned
			// list outside it.
			get { lock (checklistLock) { return _Checklists; } }
			private set { lock (checklistLock) { _Checklists = value; } }
		}

		public ChecklistListCache(ExtendedSQLiteConnection database) : base(database)
		{
			CreateTableLocked<ChecklistItemEntry>();
		}

		public static ChecklistListCache CreateForRoom(ExtendedSQLiteConnection database, int baseBuildingID, string roomName)
		{
			return new ChecklistListCache(database)
			{
				CacheMode = ChecklistListCacheMode.Room,
				BaseBuildingID = baseBuildingID,
				RoomName = roomName
			};
		}

		public static ChecklistListCache CreateForZone(ExtendedSQLiteConnection database, string zoneName)
		{
			return new ChecklistListCache(database)
			{
				CacheMode = ChecklistListCacheMode.Zone,
				ZoneName = zoneName
			};
		}

		public static ChecklistListCache CreateForElement3D(ExtendedSQLiteConnection database, int baseBuildingID, string elementUniqueID)
		{
			return new ChecklistListCache(database)
			{
				CacheMode = ChecklistListCacheMode.Element3D,
				BaseBuildingID = baseBuildingID,
				ElementUniqueID = elementUniqueID
			};
		}

		public IEnumerable<ChecklistCompactItem> GetChecklists(ChecklistStatusEnum status)
		{
			UpdateColors();
			return Checklists?.Where(x => x?.Status == status);
		}

		public int? GetCount(ChecklistFilter filter)
		{
			return Checklists?.Count(filter.IncludeItem);
		}

		private void UpdateColors()
		{
			foreach (var checklist in Checklists ?? new List<ChecklistCompactItem>())
			{
				checklist.StatusColor = GetColor(checklist);
			}
		}

		protected override bool LoadFromCache()
		{
			Database.Execute((db) =>
			{
				var checklists = new List<ChecklistCompactItem>();

				// In Room, Zone and Element3D modes TypeIDs is usually null, so this yields an
				// empty list and reports no cached data.
				if (TypeIDs != null)
				{
					foreach (var typeID in TypeIDs)
					{
						var newChecklists = db.Table<ChecklistItemEntry>()
											  .Where(x => x.TypeID == typeID)
											  .ToList()
											  .Select(x => x.Data);
						checklists.AddRange(newChecklists);
					}
				}

				Checklists = checklists;
			});
			return Checklists?.Any() == true;
		}

		protected override void LoadRemoteData()
		{
			switch (CacheMode)
			{
				case ChecklistListCacheMode.Filter:
					// With no type IDs, Filter mode finishes at once with an empty list and makes
					// no remote call.
					if (TypeIDs == null)
					{
						Checklists = new List<ChecklistCompactItem>();
						FinishedUpdating(true);
						break;
					}

					FieldSlowCall.BeginGetChecklistCompactItems3(TypeIDs, LoadRemoteFailed,
						r =>
						{
							Checklists = r.Value;
							FinishedUpdating(true);
						});
					break;
				case ChecklistListCacheMode.Room:
					FieldSlowCall.BeginGetChecklistItemsForRoom(RoomName, BaseBuildingID, LoadRemoteFailed,
						r =>
						{
							Checklists = r.Value;
							FinishedUpdating(false);
						});
					break;
				case ChecklistListCacheMode.Zone:
					FieldSlowCall.BeginGetChecklistItemsForZone(ZoneName, LoadRemoteFailed,
						r =>
						{
							Checklists = r.Value;
							FinishedUpdating(false);
						});
					break;
				case ChecklistListCacheMode.Element3D:
					FieldSlowCall.BeginGetChecklistItemsForElement(ElementUniqueID, BaseBuildingID, LoadRemoteFailed,
						r =>
						{
							Checklists = r.Value;
							FinishedUpdating(false);
						});
					break;
			}
		}

		protected override void SaveToCache()
		{
			Database.Execute(db =>
			{
				//remove the data we're about to cache
				if (TypeIDs != null)
				{
					foreach (var typeID in TypeIDs)
					{
						db.Table<ChecklistItemEntry>().Delete(x => x.TypeID == typeID);
					}
				}

				//set the new values
				db.InsertAll(Checklists.Select(x => new ChecklistItemEntry(x)), true);
			});
		}

		public override void Reset()
		{
			base.Reset();
			// Going through the property also calls base.Reset again when TypeIDs was not already
			// null. CacheMode and BaseBuildingID are kept.
			TypeIDs = null;
			Checklists = null;

			RoomName = string.Empty;
			ZoneName = string.Empty;
			ElementUniqueID = string.Empty;
		}

		public override void Clear()
		{
			Database.Execute((db) => db.Table<ChecklistItemEntry>().Delete(x => true));
			Reset();
		}

		public ChecklistCompactItem Get(int checklistID)
		{
			// Reads the stored row rather than the in-memory list, and returns null when no row
			// has that ID.
			return Database.Execute(db =>
			{
				return db.Table<ChecklistItemEntry>()
						 .FirstOrDefault(x => x.ChecklistID == checklistID)
						 ?.Data;
			});
		}

		static uint GetColor(ChecklistCompactItem checklist)
		{
			// Stores the colour seen the first time each instance is coloured. Because
			// UpdateColors overwrites StatusColor with the unsent colour, this stored value lets
			// the item go back to its own colour once its outbox action is gone. Reloaded
			// instances record their own first colour.
			var original = originalColors.GetValue(checklist, x => new StrongBox<uint>(x.StatusColor));

			if (checklist.ID == 0)
				return FieldUtilities.UnsentColor;

			if (Outbox<ChecklistAction>.Instance.ContainsAction(checklist.ID))
				return FieldUtilities.UnsentColor;

			return original.Value;
		}
	}

	class ChecklistItemEntry : CacheEntry<ChecklistCompactItem>
	{
		public int ChecklistID { get; set; }
		public int TypeID { get; set; }
		public int Status { get; set; }

		/// <summary>
		/// The parameterless constructor lets the database layer create instances when reading
		/// rows.
		/// </summary>
		public ChecklistItemEntry()
		{
		}

		/// <summary>
		/// Copies ID, TypeID and Status into their own columns so queries such as the TypeID filter
		/// can select rows without reading Data.
		/// </summary>
		public ChecklistItemEntry(ChecklistCompactItem item)
		{
			ChecklistID = item.ID;
			TypeID = item.TypeID;
			Status = (int)item.Status;
			Data = item;
		}
	}
}
