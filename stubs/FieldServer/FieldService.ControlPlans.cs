// Stand-in server: inspection and test plans. The plans of the project (seeded), the item extents
// computed from the registrations made per zone, the registrations as committed, and the capture
// points (photo albums) with their photos.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// The plans of the project; a reader of the project's plans gets them without create rights.
		/// </summary>
		ResponseAPP_ControlPlanConfiguration GetControlPlanConfiguration(Request r)
		{
			var plans = _store.ControlPlansOf(r.Project.ID);
			if (_store.IsControlPlanReader(r.Project.ID, r.User.UserID))
			{
				plans = Newtonsoft.Json.JsonConvert.DeserializeObject<List<APP_ControlPlan>>(Newtonsoft.Json.JsonConvert.SerializeObject(plans));
				plans.ForEach(p => p.CanCreateRegistrations = false);
			}
			return new ResponseAPP_ControlPlanConfiguration { Value = new APP_ControlPlanConfiguration { ControlPlans = plans } };
		}

		/// <summary>
		/// Per item: planned is the item's zones among those asked for (all its zones when none are
		/// named), closed the ones of these that hold a registration of the item, open the rest.
		/// </summary>
		ResponseAPP_ControlPlanItemsExtents GetControlPlanItemsExtents(Request r)
		{
			var ids = r.Arg<List<int>>("controlPlanItemIDs") ?? new List<int>();
			var type = r.Arg<ControlPlanTypeEnum>("controlPlanType");
			var zoneNames = r.Arg<List<string>>("zoneNames") ?? new List<string>();
			var registrations = _store.RegistrationsOf(r.Project.ID);
			var items = _store.ControlPlansOf(r.Project.ID).Where(p => p.PlanType == type)
				.SelectMany(p => p.Types).SelectMany(t => t.Groups).SelectMany(g => g.Items).Where(i => ids.Contains(i.ID));
			var extents = items.Select(item =>
			{
				var zones = (item.Zones ?? new List<APP_ControlPlanItemZone>()).Select(z => z.Name)
					.Where(z => zoneNames.Count == 0 || zoneNames.Contains(z)).Distinct().ToList();
				var closed = zones.Count(z => registrations.Any(x => x.ItemIDs.Contains(item.ID) && x.Zones.Contains(z)));
				return new APP_ControlPlanItemExtent { ControlPlanItemID = item.ID, PlannedCount = zones.Count, ClosedCount = closed, OpenCount = zones.Count - closed };
			}).ToList();
			return new ResponseAPP_ControlPlanItemsExtents { Value = new APP_ControlPlanItemsExtents { ItemExtents = extents } };
		}

		ResponseAPP_ControlPlanRegistration GetControlPlanRegistration(Request r)
		{
			var id = r.Arg<int>("reflectedChecklistID");
			var registration = _store.RegistrationsOf(r.Project.ID).FirstOrDefault(x => x.ID == id);
			if (registration == null)
				return new ResponseAPP_ControlPlanRegistration { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Registration not found" };
			return new ResponseAPP_ControlPlanRegistration { Value = ToRegistration(r.Project.ID, registration) };
		}

		ResponseListAPP_ControlPlanRegistration GetControlPlanRegistrations(Request r)
		{
			var ids = r.Arg<List<int>>("reflectedChecklistIDs") ?? new List<int>();
			return new ResponseListAPP_ControlPlanRegistration
			{
				Value = _store.RegistrationsOf(r.Project.ID).Where(x => ids.Contains(x.ID)).Select(x => ToRegistration(r.Project.ID, x)).ToList()
			};
		}

		/// <summary>
		/// A new registration (or, by ID or Guid, a change of one made before): it names items of one
		/// plan of the project, has a photo or a comment, and its photos are in upload slots or inline.
		/// </summary>
		RemoteResponse CommitControlPlanRegistration(Request r)
		{
			var post = r.Arg<APP_PostControlPlanRegistration>("controlPlanRegistration");
			if (post == null)
				return Fail("No registration");
			var itemIDs = (post.ItemIDs ?? new List<int>()).Distinct().ToList();
			if (itemIDs.Count == 0)
				return Fail("Select at least one inspection point");
			var plan = _store.ControlPlansOf(r.Project.ID).FirstOrDefault(p => post.ControlPlanID != 0 ? p.ID == post.ControlPlanID : ItemIDsOf(p).Contains(itemIDs[0]));
			if (plan == null || !itemIDs.All(ItemIDsOf(plan).Contains))
				return Fail("Inspection point not found");
			if (!plan.CanCreateRegistrations || !plan.IsActive || _store.IsControlPlanReader(r.Project.ID, r.User.UserID))
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "Registrations cannot be made on this plan" };
			var photos = post.Photos ?? new List<PostImage>();
			if (photos.Count == 0 && string.IsNullOrWhiteSpace(post.Comment))
				return Fail("Add a photo or a comment");
			var now = DateTime.UtcNow;
			// Registrations are the plans' reflected checklists: one range of IDs with the checklists.
			List<int> checklistIDs;
			lock (_store.ChecklistLock)
				checklistIDs = _store.Checklists.Checklists.Select(c => c.ID).ToList();
			lock (_store.ControlPlanLock)
			{
				var stored = _store.Registrations.FirstOrDefault(x => x.ProjectID == r.Project.ID && (post.ID != 0 ? x.ID == post.ID : post.Guid != null && x.Guid == post.Guid));
				if (stored == null && post.ID != 0)
					return Fail("Registration not found");
				if (stored == null)
				{
					stored = new StoredRegistration
					{
						ProjectID = r.Project.ID,
						ID = _store.Registrations.Select(x => x.ID).Concat(checklistIDs).DefaultIfEmpty(5000).Max() + 1,
						Guid = post.Guid ?? Guid.NewGuid().ToString(),
						CreatedByUserID = r.User.UserID,
						CreatedBy = r.User.FirstName + " " + r.User.LastName,
						Created = now,
					};
					_store.Registrations.Add(stored);
				}
				stored.ControlPlanID = plan.ID;
				stored.ChecklistTypeID = plan.ReflectedChecklistTypeID ?? 0;
				stored.ItemIDs = itemIDs;
				stored.Comment = post.Comment?.Trim();
				stored.Modified = now;
				if (post.LocationAction == PostActionEnum.Save)
					stored.Location = post.Location;
				else if (post.LocationAction == PostActionEnum.Delete)
					stored.Location = null;
				stored.Zones = ZonesOf(stored.Location).Union(ZonesAt(r.Project.ID, stored.Location)).ToList();
				// Photos kept are the ones sent again by Guid (already stored) plus the new ones.
				stored.Photos = photos.Select(photo => Attachment(photo.BinaryStoreGuid, photo.Data, photo.FileName, stored.Photos)).Where(a => a != null).ToList();
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// A registration as PrintChecklist prints it (the registration is the plan's reflected
		/// checklist): a one-page PDF of its row, plan, comment, photos and maker.
		/// </summary>
		ResponseString PrintRegistration(Request r, int id)
		{
			var row = _store.ControlPlanRegistrationRows(r.Project.ID, null).FirstOrDefault(x => x.ID == id);
			if (row == null)
				return new ResponseString { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Unknown checklist " + id };
			var registration = _store.RegistrationsOf(r.Project.ID).Single(x => x.ID == id);
			var plan = _store.ControlPlansOf(r.Project.ID).FirstOrDefault(p => p.ID == registration.ControlPlanID);
			var lines = new List<string> { row.Title + "  " + plan?.Name, "", "Comment: " + registration.Comment, "Photos: " + registration.Photos.Count,
				"Zones: " + string.Join(", ", registration.Zones), "Created by: " + registration.CreatedBy + " " + registration.Created.ToString("yyyy-MM-dd HH:mm") };
			return Report(lines, 10, row.Title.Split(' ')[0]);
		}

		ResponseListAPP_CaptureCompactItem GetCaptureCompactItems(Request r) => new ResponseListAPP_CaptureCompactItem
		{
			Value = _store.CapturePointsOf(r.Project.ID).Select(p => new APP_CaptureCompactItem
			{
				ID = p.ID, Name = p.Name, Modified = p.Modified, Location = ToCompactLocation(p.Location),
				Type = p.Items.Any(i => i.Type == CaptureTypeEnum.Image360) ? CaptureTypeEnum.Image360 : CaptureTypeEnum.Photo,
			}).ToList()
		};

		ResponseAPP_CaptureLocationPoint GetCaptureLocationPoint(Request r)
		{
			var id = r.Arg<int>("captureLocationPointID");
			var point = _store.CapturePointsOf(r.Project.ID).FirstOrDefault(p => p.ID == id);
			if (point == null)
				return new ResponseAPP_CaptureLocationPoint { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Location point not found" };
			return new ResponseAPP_CaptureLocationPoint { Value = ToCapturePoint(point) };
		}

		/// <summary>
		/// A new named location point with its photos, or photos added to one made before (by ID or
		/// Guid). A name of at most 50 characters, a location and at least one photo are required.
		/// </summary>
		RemoteResponse CommitCaptureLocationPoint(Request r)
		{
			var post = r.Arg<APP_PostCaptureLocationPoint>("postCaptureLocationPoint");
			if (post == null)
				return Fail("No location point");
			var now = DateTime.UtcNow;
			lock (_store.ControlPlanLock)
			{
				var point = _store.CapturePoints.FirstOrDefault(p => p.ProjectID == r.Project.ID && (post.ID != 0 ? p.ID == post.ID : post.Guid != null && p.Guid == post.Guid));
				if (point == null && post.ID != 0)
					return Fail("Location point not found");
				var name = post.Name?.Trim() ?? point?.Name;
				if (string.IsNullOrEmpty(name))
					return Fail("The location point has no name");
				if (name.Length > 50)
					return Fail("The name is longer than 50 characters");
				var location = post.Location ?? point?.Location;
				if (location == null)
					return Fail("The location point has no location");
				var items = post.Items ?? new List<APP_PostCaptureItem>();
				if (point == null && items.Count == 0)
					return Fail("Add at least one photo");
				if (point == null)
				{
					point = new StoredCapturePoint
					{
						ProjectID = r.Project.ID,
						ID = _store.CapturePoints.Select(p => p.ID).DefaultIfEmpty(7000).Max() + 1,
						Guid = post.Guid ?? Guid.NewGuid().ToString(),
					};
					_store.CapturePoints.Add(point);
				}
				point.Name = name;
				if (post.LocationChanged || point.Location == null)
					point.Location = location;
				point.Modified = now;
				var nextID = _store.CapturePoints.SelectMany(p => p.Items).Select(i => i.ID).DefaultIfEmpty(8000).Max();
				foreach (var item in items.Where(i => i.Guid == null || point.Items.All(stored => stored.Guid != i.Guid)))
				{
					var attachment = Attachment(item.BinaryStoreGuid, item.ImageBytes, null, null);
					if (attachment == null)
						continue;
					var created = item.CreationDate == null ? now : new DateTime(item.CreationDate.Year, item.CreationDate.Month, item.CreationDate.Day, item.CreationDate.Hour, item.CreationDate.Minute, 0);
					point.Items.Add(new StoredCapture { ID = ++nextID, Guid = item.Guid ?? Guid.NewGuid().ToString(), Type = item.Type == CaptureTypeEnum.Unknown ? CaptureTypeEnum.Photo : item.Type, SlotGuid = attachment.SlotGuid, Created = created });
				}
			}
			return new RemoteResponse();
		}

		static RemoteResponse Fail(string message) => new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = message };

		static List<int> ItemIDsOf(APP_ControlPlan plan) =>
			(plan.Types ?? new List<APP_ControlPlanType>()).SelectMany(t => t.Groups ?? new List<APP_ControlPlanGroup>()).SelectMany(g => g.Items ?? new List<APP_ControlPlanItem>()).Select(i => i.ID).ToList();

		static List<string> ZonesOf(PostLocation location) =>
			location?.LocationZones?.Select(z => z.ZoneName).Where(z => !string.IsNullOrEmpty(z)).Distinct().ToList() ?? new List<string>();

		/// <summary>
		/// The zones of the project whose outline on the location's drawing holds the location's point.
		/// </summary>
		List<string> ZonesAt(int projectID, PostLocation location)
		{
			if (string.IsNullOrEmpty(location?.DrawingExternalID))
				return new List<string>();
			return _store.ZoneLayersOf(projectID).SelectMany(layer => layer.Zones ?? new List<APP_Zone>())
				.Where(zone => zone.DrawingExternalID == location.DrawingExternalID && Inside(zone.MapCoordinates, location.MapU, location.MapV))
				.Select(zone => zone.Name).Distinct().ToList();
		}

		/// <summary>
		/// Whether the point lies inside the polygon of x,y pairs (a ray crossing count).
		/// </summary>
		static bool Inside(List<double> xy, double x, double y)
		{
			var inside = false;
			for (int i = 0, j = (xy?.Count ?? 0) - 2; i + 1 < (xy?.Count ?? 0); j = i, i += 2)
				if ((xy[i + 1] > y) != (xy[j + 1] > y) && x < (xy[j] - xy[i]) * (y - xy[i + 1]) / (xy[j + 1] - xy[i + 1]) + xy[i])
					inside = !inside;
			return inside;
		}

		/// <summary>
		/// A photo as stored: one uploaded into a slot names it; one sent inline gets a slot of its
		/// own; one sent again by the Guid it was given before keeps its slot.
		/// </summary>
		StoredAttachment Attachment(string slot, byte[] data, string fileName, List<StoredAttachment> before)
		{
			var kept = before?.FirstOrDefault(a => a.SlotGuid == slot);
			if (kept != null)
				return kept;
			lock (_store.TaskLock)
			{
				if (slot == null || !_store.UploadSlots.ContainsKey(slot))
				{
					if (data == null || data.Length == 0)
						return null;
					slot = Guid.NewGuid().ToString();
					_store.UploadSlots[slot] = data;
				}
				return new StoredAttachment { FileName = fileName, SlotGuid = slot, Size = _store.UploadSlots[slot]?.Length ?? 0 };
			}
		}

		APP_ControlPlanRegistration ToRegistration(int projectID, StoredRegistration x)
		{
			var plan = _store.ControlPlansOf(projectID).FirstOrDefault(p => p.ID == x.ControlPlanID);
			var type = plan?.Types.FirstOrDefault(t => t.Groups.Any(g => g.Items.Any(i => x.ItemIDs.Contains(i.ID))));
			var group = type?.Groups.FirstOrDefault(g => g.Items.Any(i => x.ItemIDs.Contains(i.ID)));
			return new APP_ControlPlanRegistration
			{
				PostData = new APP_PostControlPlanRegistration
				{
					ID = x.ID, Guid = x.Guid, ItemIDs = x.ItemIDs.ToList(), Comment = x.Comment, Location = x.Location,
					ChecklistTypeID = x.ChecklistTypeID, ChecklistTemplateID = plan?.ReflectedChecklistTemplateID ?? 0,
					LocationAction = PostActionEnum.None, ControlPlanID = x.ControlPlanID, ControlPlanType = type?.Name,
					Photos = x.Photos.Select(p => new PostImage { FileName = p.FileName, BinaryStoreGuid = p.SlotGuid }).ToList(),
				},
				ControlPlanID = x.ControlPlanID,
				TypeName = type?.Name,
				GroupName = group?.Name,
				Photos = x.Photos.Select(p => new APP_ControlPlanRegistrationPhoto { Guid = p.SlotGuid }).ToList(),
				Location = ToViewLocation(x.Location),
				Modified = x.Modified,
			};
		}

		static APP_CaptureLocationPoint ToCapturePoint(StoredCapturePoint p) => new APP_CaptureLocationPoint
		{
			ID = p.ID, Guid = p.Guid, Name = p.Name, Location = ToViewLocation(p.Location), Modified = p.Modified,
			Items = p.Items.Select(i => new APP_CaptureItem
			{
				ID = i.ID, Guid = i.Guid, Type = i.Type,
				CreationDate = new SimpleDateTime { Year = i.Created.Year, Month = i.Created.Month, Day = i.Created.Day, Hour = i.Created.Hour, Minute = i.Created.Minute },
				ImageURL = DownloadUrl("/captures/" + i.SlotGuid + ".jpg"),
				ThumbnailURL = DownloadUrl("/captures/" + i.SlotGuid + ".jpg"),
			}).ToList(),
		};

		/// <summary>
		/// A capture point's photo, by the upload slot that holds it.
		/// </summary>
		public static Microsoft.AspNetCore.Http.IResult CaptureDownload(Store store, string slot)
		{
			byte[] data;
			lock (store.TaskLock)
				store.UploadSlots.TryGetValue(slot ?? "", out data);
			return data == null ? Microsoft.AspNetCore.Http.Results.NotFound() : Microsoft.AspNetCore.Http.Results.Bytes(data, "image/jpeg");
		}

		static ViewLocation ToViewLocation(PostLocation l) => l == null ? null : new ViewLocation
		{
			DrawingID = l.DrawingID == 0 ? (int?)null : l.DrawingID,
			RoomName = l.RoomExternalID,
			GridIntersection = l.GridIntersection,
			ZoneName = l.LocationZones?.FirstOrDefault()?.ZoneName,
			DisplayedZoneLayersAndZones = l.LocationZones,
			CaptureItemID = l.CaptureItemID,
		};

		/// <summary>
		/// The plans with items in the zone, each with those items.
		/// </summary>
		List<ControlPlanItemIDsTuple> ControlPlanItemsInZone(Request r, string zoneName) =>
			_store.ControlPlansOf(r.Project.ID).Select(plan => new ControlPlanItemIDsTuple
			{
				ControlPlanID = plan.ID, ControlPlanItemIDs = plan.Types.SelectMany(t => t.Groups).SelectMany(g => g.Items).Where(i => i.Zones?.Any(z => z.Name == zoneName) == true).Select(i => i.ID).ToList()
			}).Where(t => t.ControlPlanItemIDs.Any()).ToList();

		static LocationCompactItem ToCompactLocation(PostLocation l) => l == null ? null : new LocationCompactItem
		{
			LocationTypeID = l.LocationType, DrawingExternalID = l.DrawingExternalID, LevelExternalID = l.LevelExternalID,
			View2U = l.MapU, View2V = l.MapV, Latitude = l.Latitude, Longitude = l.Longitude, BuildingBaseID = l.BuildingBaseID,
			RoomExternalID = l.RoomExternalID, ElementUniqueID = l.ElementUniqueID,
			Zones = l.LocationZones?.Select(z => z.ZoneName).ToList() ?? new List<string>(),
		};
	}
}
