// Stand-in server: the projects' inspection and test plans (seeded), the registrations made
// against their items and the capture points (photo albums), both as committed, with their photos
// kept in the binary store slots.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		/// <summary>
		/// The plans of each project, as the app reads them (types, groups, items with zones).
		/// </summary>
		public List<SeedControlPlans> ControlPlans { get; set; } = new List<SeedControlPlans>();
		public List<StoredRegistration> Registrations { get; } = new List<StoredRegistration>();
		public List<StoredCapturePoint> CapturePoints { get; } = new List<StoredCapturePoint>();

		public readonly object ControlPlanLock = new object();

		public List<APP_ControlPlan> ControlPlansOf(int projectID) =>
			ControlPlans.FirstOrDefault(c => c.ProjectID == projectID)?.Plans ?? new List<APP_ControlPlan>();

		/// <summary>
		/// The zone layers of each project (seeded): the zones the plans' items and the registrations name.
		/// </summary>
		public List<SeedZoneLayers> ZoneLayers { get; set; } = new List<SeedZoneLayers>();

		public List<APP_ZoneLayer> ZoneLayersOf(int projectID) =>
			ZoneLayers.FirstOrDefault(z => z.ProjectID == projectID)?.Layers ?? new List<APP_ZoneLayer>();

		/// <summary>
		/// Per project, the users who see its plans and registrations but make no registrations.
		/// </summary>
		public List<SeedControlPlanReaders> ControlPlanReaders { get; set; } = new List<SeedControlPlanReaders>();

		public bool IsControlPlanReader(int projectID, int userID) =>
			ControlPlanReaders.Any(c => c.ProjectID == projectID && c.UserIDs.Contains(userID));

		public List<StoredRegistration> RegistrationsOf(int projectID)
		{
			lock (ControlPlanLock)
				return Registrations.Where(x => x.ProjectID == projectID).ToList();
		}

		public List<StoredCapturePoint> CapturePointsOf(int projectID)
		{
			lock (ControlPlanLock)
				return CapturePoints.Where(x => x.ProjectID == projectID).ToList();
		}

		/// <summary>
		/// The registrations of the project as the rows of the checklists they reflect (the app lists
		/// registrations through GetChecklistCompactItems3 with the plans' reflected checklist types).
		/// </summary>
		public List<ChecklistCompactItem> ControlPlanRegistrationRows(int projectID, List<int> checklistTypeIDs)
		{
			var plans = ControlPlansOf(projectID);
			return RegistrationsOf(projectID).Where(x => checklistTypeIDs == null || checklistTypeIDs.Contains(x.ChecklistTypeID)).Select(x =>
			{
				var plan = plans.FirstOrDefault(p => p.ID == x.ControlPlanID);
				var items = plan?.Types.SelectMany(t => t.Groups).SelectMany(g => g.Items).Where(i => x.ItemIDs.Contains(i.ID)).ToList() ?? new List<APP_ControlPlanItem>();
				return new ChecklistCompactItem
				{
					ID = x.ID,
					TypeID = x.ChecklistTypeID,
					Title = (plan?.ReflectedChecklistPrefix ?? "R") + "-" + x.ID + " " + string.Join(", ", items.Select(i => i.ItemNumber + " " + i.Subject)),
					Detail = string.IsNullOrEmpty(x.Comment) ? x.CreatedBy : x.CreatedBy + " · " + x.Comment,
					Created = x.Created,
					Modified = x.Modified,
					ModifiedString = x.Modified.ToString("yyyy-MM-dd HH:mm"),
					StatusColor = 0x43A047,
					Locations = x.Zones.Count == 0 ? new List<LocationCompactItem>() : new List<LocationCompactItem> { new LocationCompactItem { Zones = x.Zones } },
					// The filter page reads Location, a list locked to a zone Locations.
					Location = x.Zones.Count == 0 ? null : new LocationCompactItem { Zones = x.Zones },
					ControlPlanID = x.ControlPlanID,
					ControlPlanItemIDs = x.ItemIDs,
					Status = ChecklistStatusEnum.Completed,
				};
			}).ToList();
		}
	}

	public class SeedControlPlans
	{
		public int ProjectID { get; set; }
		public List<APP_ControlPlan> Plans { get; set; } = new List<APP_ControlPlan>();
	}

	public class SeedControlPlanReaders
	{
		public int ProjectID { get; set; }
		public List<int> UserIDs { get; set; } = new List<int>();
	}

	public class SeedZoneLayers
	{
		public int ProjectID { get; set; }
		public List<APP_ZoneLayer> Layers { get; set; } = new List<APP_ZoneLayer>();
	}

	/// <summary>
	/// A registration as committed: the items it covers, the comment, the location and the photos
	/// (file name and the upload slot holding the bytes).
	/// </summary>
	public class StoredRegistration
	{
		public int ProjectID { get; set; }
		public int ID { get; set; }
		public string Guid { get; set; }
		public int ControlPlanID { get; set; }
		public int ChecklistTypeID { get; set; }
		public List<int> ItemIDs { get; set; } = new List<int>();
		public string Comment { get; set; }
		public PostLocation Location { get; set; }
		/// <summary>
		/// The zones of the location, as the registration counts in the items' extents.
		/// </summary>
		public List<string> Zones { get; set; } = new List<string>();
		public List<StoredAttachment> Photos { get; set; } = new List<StoredAttachment>();
		public int CreatedByUserID { get; set; }
		public string CreatedBy { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
	}

	/// <summary>
	/// A named capture point (a photo album at a place), with its photos.
	/// </summary>
	public class StoredCapturePoint
	{
		public int ProjectID { get; set; }
		public int ID { get; set; }
		public string Guid { get; set; }
		public string Name { get; set; }
		public PostLocation Location { get; set; }
		public List<StoredCapture> Items { get; set; } = new List<StoredCapture>();
		public DateTime Modified { get; set; }
	}

	public class StoredCapture
	{
		public int ID { get; set; }
		public string Guid { get; set; }
		public CaptureTypeEnum Type { get; set; }
		public string SlotGuid { get; set; }
		public DateTime Created { get; set; }
	}
}
