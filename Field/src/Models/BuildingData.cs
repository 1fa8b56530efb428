/*
 * Holds one building's levels, models, drawing tree and per-level room data, and answers lookups
 * over them. Drawing lookups walk the hierarchy depth-first. A model is found by matching a
 * drawing's fragment against each model's fragments. Rooms are fetched per level, either all at
 * once on worker threads or through a callback, and each result passes through AddRooms, which
 * replaces that level's entry under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BIMProxy;
using Calbedex.Shared.Geometry3D;
using Calbedex.Shared.Util;
using Field.Caching;
using Field.Utilities;

namespace Field.Models
{
	public class BuildingData
	{		
		public ViewBuilding Building { get; set; }
		public List<ViewLevel> Levels { get; set; }
		public List<ViewBuildingModel> Models { get; set; }
		
		public List<DrawingHierarchyItem> DrawingHierarchy { get; set; }
		public List<RoomData> Rooms { get; set; }
		public ViewBuildingTransform Transform { get; set; }
		[DataMember (IsRequired = false)]
		public string LatestCacheTag;

		[DataMember (IsRequired = false)]
		public bool HasRoomsForAllLevels;
		public ViewBuildingModel GetBuildingModel(ViewDrawing drawing)
		{
			if (drawing == null)
				return null;
			// Returns the first model that owns a fragment whose ID equals the drawing's
			// FragmentID, or null if no model does.
			return Models.FirstOrDefault(m => m.Fragments.Any(f => f.ID == drawing.FragmentID));
		}
		public ViewBuildingModel GetBuildingModel(string drawingExternalID)
		{
			var d = GetDrawing(drawingExternalID);
			return GetBuildingModel(d);
		}
		public ViewDrawing GetDrawing(string drawingExternalID)
		{
			if (string.IsNullOrWhiteSpace(drawingExternalID))
				return null;
			return GetDrawingRecursively(DrawingHierarchy, drawingExternalID, null);
		}

		public ViewDrawing GetDrawing(int drawingID)
		{
			if (drawingID <= 0)
				return null;
			return GetDrawingRecursively(DrawingHierarchy, null, drawingID);
		}

		public List<ViewDrawing> GetDrawings()
		{
			return DrawingUtilities.GetDrawings(DrawingHierarchy);
		}
		
		public List<BimDrawing> GetBimDrawings()
		{
			return DrawingUtilities.GetBimDrawings(DrawingHierarchy);
		}

		public ViewLevel GetLevel(ViewDrawing drawing)
		{
			if (drawing == null)
				return null;
			return Levels?.FirstOrDefault(x => x.ExternalID == drawing.LevelExternalID);
		}

		public ViewLevel GetLevel(string levelExternalID)
		{
			return Levels?.FirstOrDefault(x => x.ExternalID == levelExternalID);
		}
		public ViewLevel GetLevel(Double3 eye) 
		{
			// With levels in ascending elevation, returns the highest level below eye.Y. For
			// elevations 0, 3, 6 and eye.Y 4, level 0 is skipped because 4 is not below 3, and
			// level 3 is returned. An eye at or below the lowest elevation gives null.
			for (var i = 0; i < Levels.Count; i++) 
			{
				if (eye.Y > Levels[i].Elevation)
				{
					if (i < Levels.Count - 1 && !(eye.Y < Levels[i + 1].Elevation))
						continue;
					return Levels[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Built once and then reused; while Transform has no GIS transform string it stays null,
		/// so later calls try again.
		/// </summary>
		private GisTransformHelper gisTransform;
		public GisTransformHelper GetGisTransform()
		{
			if (gisTransform == null && !string.IsNullOrEmpty(Transform?.GISTransform))
			{
				gisTransform = new GisTransformHelper(
					Transform?.GISTransform,
					CalbedexDotSpatialUtilities.ReprojectPoints,
					s => ProjectCache.Instance.Bim.EPSGGrid);
			}
			return gisTransform;
		}

		public async Task GetRooms()
		{
			// One Task.Run per level that can hold rooms, each making a blocking service call;
			// AddRooms serialises their writes to Rooms.
			var tasks = Levels?.Where(l => l.CanContainRooms()).Select(level => Task.Run(() =>
			{
				var r = Services.WS.Bim.RoomGetForLevel(level.ID);
				AddRooms(level, r);
			}));

			if (tasks != null)
				await Task.WhenAll(tasks);
		}
		/// <summary>
		/// Static, so one lock guards the Rooms lists of every BuildingData instance.
		/// </summary>
		public static object RoomLock = new object();
		/// <summary>
		/// Any cached rooms for the level are delivered first, then the server result when the
		/// asynchronous call completes, so the callback can run twice.
		/// </summary>
		public void GetRooms(ProxyClient bimClient, ViewLevel level, Action<RoomData> callback, bool includeCachedRooms, bool includeFromServer)
		{
			if (includeCachedRooms)
			{
				var r = Rooms?.FirstOrDefault(x => x.LevelID == level.ID);
				if (r != null)
					callback(r);
			}
			if (includeFromServer && level.CanContainRooms())
				bimClient.BeginRoomGetForLevel(level.ID, (e, x) => { }, r =>
				{
					var roomData = AddRooms(level, r);
					callback(roomData);
				});
		}

		RoomData AddRooms(ViewLevel level, ResponseRoom r)
		{
			lock (RoomLock)
			{
				if (Rooms == null)
					Rooms = new List<RoomData>();
				// Removing first keeps at most one entry per level ID, so a refresh replaces that
				// level's rooms.
				Rooms.RemoveAll(x => x.LevelID == level.ID);
				var roomData = new RoomData
				{
					Rooms = r.Rooms,
					Room2Site = r.Room2Site,
					LevelID = level.ID
				};
				Rooms.Add(roomData);
				return roomData;
			}
		}

		ViewDrawing GetDrawingRecursively(List<DrawingHierarchyItem> list, string drawingExternalID, int? drawingID)
		{
			// Matches by ID when drawingID is given, otherwise by external ID. Each item is
			// checked before its children, so the first match in depth-first order wins, and a
			// null list counts as empty.
			foreach (var item in list ?? new List<DrawingHierarchyItem>())
			{
				if (drawingID != null && item.Drawing?.ID == drawingID)
					return item.Drawing;
				if (drawingID == null)
					if ((item.Drawing?.ExternalID == drawingExternalID))
						return item.Drawing;
				var r = GetDrawingRecursively(item.Children, drawingExternalID, drawingID);
				if (r != null)
					return r;
			}
			return null;
		}
	}
}
