// Stand-in server: the landing pages of a room, a zone and a building element: their counts of the
// stored tasks and checklists placed there, the room's and the element's properties, the seed's
// building parts (and their printout), and the task and checklist lists behind the counts.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseAPP_LandingData GetRoomLandingDataQR(Request r)
		{
			var buildingBaseID = r.Arg<int>("buildingBaseID");
			var roomExternalID = r.Arg<string>("roomExternalID");
			var data = LandingData(r, OnTask(InRoom(buildingBaseID, roomExternalID)), InRoom(buildingBaseID, roomExternalID), p => p.BuildingBaseID == buildingBaseID && p.RoomExternalID == roomExternalID);
			lock (_store.BimLock)
			{
				var site = BimSite(r);
				var building = site.Buildings.FirstOrDefault(b => b.Building.BaseID == buildingBaseID);
				var level = building?.Levels.FirstOrDefault(l => l.Rooms.Any(x => x.ExternalID == roomExternalID));
				var room = level?.Rooms.First(x => x.ExternalID == roomExternalID);
				if (room == null)
					return new ResponseAPP_LandingData { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Unknown room " + roomExternalID };
				var drawing = building.Drawings.FirstOrDefault(d => d.LevelExternalID == level.ExternalID);
				data.Properties = new List<APP_PropertyGroup>
				{
					new APP_PropertyGroup
					{
						Name = room.DisplayName,
						Properties = room.Parameters?.Select(p => new APP_PropertyGroupKeyValue { Key = p.Name, Value = (p.Value + " " + p.Unit).Trim() }).ToList() ?? new List<APP_PropertyGroupKeyValue>()
					}
				};
				data.Location = new ViewLocation
				{
					BuildingBaseID = buildingBaseID, BuildingID = building.Building.ID, BuildingName = building.Building.Name,
					LevelExternalID = level.ExternalID, LevelName = level.Name, DrawingID = drawing?.ID, DrawingExternalID = drawing?.ExternalID,
					DrawingName = drawing?.Name, RoomExternalID = roomExternalID, RoomName = room.DisplayName
				};
			}
			return new ResponseAPP_LandingData { Value = data };
		}

		ResponseAPP_LandingData GetZoneLandingData(Request r)
		{
			var zoneName = r.Arg<string>("zoneName");
			var data = LandingData(r, TaskInZone(zoneName), InZone(zoneName), p => p.ZoneName == zoneName);
			data.ControlPlanItemIDs = ControlPlanItemsInZone(r, zoneName);
			return new ResponseAPP_LandingData { Value = data };
		}

		ResponseAPP_LandingData GetBuildingElementLandingDataQR(Request r)
		{
			var buildingBaseID = r.Arg<int>("buildingBaseID");
			var elementUniqueID = r.Arg<string>("elementUniqueID");
			var data = LandingData(r, OnTask(OnElement(buildingBaseID, elementUniqueID)), OnElement(buildingBaseID, elementUniqueID), p => p.BuildingBaseID == buildingBaseID && p.ElementUniqueID == elementUniqueID);
			var element = _store.BimModels.FirstOrDefault(m => m.BuildingBaseID == buildingBaseID)?.Elements.FirstOrDefault(e => e.UniqueID == elementUniqueID);
			// The element's properties from the building's model, in the groups of the model's element info.
			data.Properties = element == null ? null : new[] { element.NativesProperties, element.Properties, element.References }.Select(list => new APP_PropertyGroup
			{
				Name = "", Properties = list?.Select(p => new APP_PropertyGroupKeyValue { Key = p.Key, Value = p.Value }).ToList() ?? new List<APP_PropertyGroupKeyValue>()
			}).ToList();
			return new ResponseAPP_LandingData { Value = data };
		}

		ResponseListTaskCompactItem GetTaskItemsForRoom(Request r) =>
			TaskItemsAt(r, OnTask(InRoom(r.Arg<int>("buildingBaseID"), RoomExternalID(r, r.Arg<int>("buildingBaseID"), r.Arg<string>("roomName")))));

		ResponseListTaskCompactItem GetTaskItemsForZone(Request r) => TaskItemsAt(r, TaskInZone(r.Arg<string>("zoneName")));

		ResponseListTaskCompactItem GetTaskItemsForBuildingElement(Request r) =>
			TaskItemsAt(r, OnTask(OnElement(r.Arg<int>("buildingBaseID"), r.Arg<string>("elementUniqueID"))));

		ResponseListChecklistCompactItem GetChecklistItemsForRoom(Request r) =>
			ChecklistItemsAt(r, InRoom(r.Arg<int>("buildingBaseID"), RoomExternalID(r, r.Arg<int>("buildingBaseID"), r.Arg<string>("roomName"))));

		ResponseListChecklistCompactItem GetChecklistItemsForZone(Request r) => ChecklistItemsAt(r, InZone(r.Arg<string>("zoneName")));

		ResponseListChecklistCompactItem GetChecklistItemsForElement(Request r) =>
			ChecklistItemsAt(r, OnElement(r.Arg<int>("buildingBaseID"), r.Arg<string>("elementUniqueID")));

		/// <summary>
		/// The building part's printout: its name, then its lines, as a one-page PDF at /reports/{key}/{name}.
		/// </summary>
		ResponseString PrintBuildingPart(Request r)
		{
			var id = r.Arg<int>("buildingPartID");
			var part = _store.BuildingParts.FirstOrDefault(p => p.ID == id && p.ProjectID == r.Project.ID);
			if (part == null)
				return new ResponseString { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Unknown building part " + id };
			return Report(new[] { part.Name, "" }.Concat(part.Lines).ToList(), 10, part.Name);
		}

		/// <summary>
		/// The counts of the tasks and checklists at the place, and the building parts there.
		/// </summary>
		APP_LandingData LandingData(Request r, Func<StoredTask, bool> taskAt, Func<PostLocation, bool> at, Func<SeedBuildingPart, bool> partAt)
		{
			var data = new APP_LandingData
			{
				TaskCount = _store.TasksOf(r.Project.ID).Count(taskAt),
				BuildingPartLinks = _store.BuildingParts.Where(p => p.ProjectID == r.Project.ID && partAt(p)).Select(p => new APP_BuildingPartLink { ID = p.ID, Name = p.Name }).ToList()
			};
			lock (_store.ChecklistLock)
			{
				var checklists = ProjectChecklists(r).Where(c => !c.Planned && c.Location != null && at(c.Location)).ToList();
				data.ChecklistCount = checklists.Count;
				data.ChecklistCompletedCount = checklists.Count(c => c.Closed);
			}
			return data;
		}

		ResponseListTaskCompactItem TaskItemsAt(Request r, Func<StoredTask, bool> at)
		{
			var config = _store.TaskConfigurationOf(r.Project.ID);
			return new ResponseListTaskCompactItem { Value = _store.TasksOf(r.Project.ID).Where(at).Select(t => ToItem(r, config, t)).ToList() };
		}

		ResponseListChecklistCompactItem ChecklistItemsAt(Request r, Func<PostLocation, bool> at)
		{
			lock (_store.ChecklistLock)
				return new ResponseListChecklistCompactItem
				{
					Value = ProjectChecklists(r).Where(c => !c.Planned && c.Location != null && at(c.Location)).Select(c => ToCompact(r, c)).ToList()
				};
		}

		/// <summary>
		/// The lists name the room as the landing page shows it: its display name (or its name).
		/// </summary>
		string RoomExternalID(Request r, int buildingBaseID, string roomName)
		{
			lock (_store.BimLock)
				return BimSite(r).Buildings.Where(b => b.Building.BaseID == buildingBaseID).SelectMany(b => b.Levels).SelectMany(l => l.Rooms)
					.FirstOrDefault(x => x.DisplayName == roomName || x.Name == roomName)?.ExternalID;
		}

		static Func<PostLocation, bool> InRoom(int buildingBaseID, string roomExternalID) =>
			l => roomExternalID != null && l.BuildingBaseID == buildingBaseID && l.RoomExternalID == roomExternalID;

		static Func<StoredTask, bool> OnTask(Func<PostLocation, bool> at) => t => t.Locations.Any(at);

		/// <summary>
		/// A task is in the zone by its location's zones or, as the bottom sheet counts it, by a property naming the zone.
		/// </summary>
		static Func<StoredTask, bool> TaskInZone(string zoneName) =>
			t => t.Locations.Any(InZone(zoneName)) || t.Properties.Any(p => p.StoredValue == zoneName || p.DisplayValue == zoneName);

		static Func<PostLocation, bool> InZone(string zoneName) =>
			l => l.LocationZones?.Any(z => z.ZoneName == zoneName) == true;

		static Func<PostLocation, bool> OnElement(int buildingBaseID, string elementUniqueID) =>
			l => l.BuildingBaseID == buildingBaseID && (l.ElementUniqueID == elementUniqueID || l.BIMElements?.Any(e => e.ElementUniqueID == elementUniqueID) == true);
	}
}
