// Stand-in for the BIM proxy: answers the BIM commands (site, buildings, levels, rooms, drawing
// hierarchy, drawings) of a signed-in user for a site that one of the user's projects reaches
// through its site rights, from the store's BIM seed; and serves each drawing's tile properties,
// one by one or zipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BIMProxy;
using Field.Models;

namespace FieldServer
{
	public class BimService
	{
		readonly Store _store;
		readonly string _baseUrl;

		public BimService(Store store, string baseUrl)
		{
			_store = store;
			_baseUrl = baseUrl.TrimEnd('/');
		}

		public object Handle(Command c)
		{
			var user = _store.UserForAuth(c.Arg<string>("auth")) ?? throw new CommandException("UnknownAuthentication", "Unrecognized auth");
			var siteRightsID = c.Arg<int>("siteRightsID");
			if (!_store.ProjectsOf(user).Any(p => p.SiteRightsID == siteRightsID))
				throw new CommandException("PermissionFail", "No access to the site");
			var site = _store.Bim.SiteOfRights(siteRightsID) ?? throw new CommandException("PermissionFail", "No site for these rights");
			lock (_store.BimLock)
			{
				switch (c.Name)
				{
					case "SiteRightsGet":
						return new ViewSiteRight { SiteID = site.ID };
					case "SiteGet":
						CheckSite(site, c.Arg<int>("siteID"));
						return new ViewSite { ID = site.ID, IsMetric = site.IsMetric, ElementIDProperty = site.ElementIDProperty };
					case "CacheTagGet2":
						CheckSite(site, c.Arg<int>("siteID"));
						var baseID = c.Arg<int?>("buildingBaseID");
						return baseID == null
							? "site-" + site.ID + "-" + site.Revision + "-" + string.Join(".", site.Buildings.Select(b => b.Revision))
							: "building-" + baseID + "-" + BuildingByBase(site, baseID.Value).Revision;
					case "CacheTagGISMappingGet":
						CheckSite(site, c.Arg<int>("siteID"));
						return "gis-" + site.ID + "-" + site.GisRevision;
					case "BuildingGetForSite":
						CheckSite(site, c.Arg<int>("siteID"));
						return site.Buildings.Select(b => b.Building).ToList();
					case "BuildingTransformGetForSite":
						CheckSite(site, c.Arg<int>("siteID"));
						return site.Buildings.Where(b => b.Transform != null).Select(b => b.Transform).ToList();
					case "LevelGetForBuilding":
						var includeHeight = c.Arg<bool>("includeHeightLevels");
						return Building(site, c.Arg<int>("buildingID")).Levels.Where(l => includeHeight || l.Type != LevelTypeEnum.Height).Select(ToLevel).ToList();
					case "BuildingModelGetForBuilding":
						Building(site, c.Arg<int>("buildingID"));
						return new List<ViewBuildingModel>();
					case "BuildingModelGetFromDrawing":
						Drawing(site, c.Arg<int>("drawingID"));
						return null;
					case "DrawingHierarchyGet":
						CheckSite(site, c.Arg<int>("siteID"));
						return new List<DrawingHierarchyItem> { Hierarchy(BuildingByBase(site, c.Arg<int>("buildingBaseID"))) };
					case "DrawingGet":
						return ToDrawing(site, Drawing(site, c.Arg<int>("drawingID")));
					case "DrawingGetFromExternalIDBaseBuilding":
						var building = BuildingByBase(site, c.Arg<int>("buildingBaseID"));
						var externalID = c.Arg<string>("externalID");
						return ToDrawing(site, building.Drawings.FirstOrDefault(d => d.ExternalID == externalID) ?? throw new CommandException("InvalidInput", "Unknown drawing " + externalID));
					case "RoomGetForLevel":
						var levelID = c.Arg<int>("levelID");
						var owner = site.Buildings.FirstOrDefault(b => b.Levels.Any(l => l.ID == levelID)) ?? throw new CommandException("InvalidInput", "Unknown level " + levelID);
						var level = owner.Levels.First(l => l.ID == levelID);
						return new ResponseRoom { Rooms = level.Rooms.ToList(), Room2Site = LevelPlane(level) };
					case "RoomGet":
						var roomExternalID = c.Arg<string>("roomExternalID");
						var inBuilding = Building(site, c.Arg<int>("buildingID"));
						var roomLevel = inBuilding.Levels.FirstOrDefault(l => l.Rooms.Any(r => r.ExternalID == roomExternalID)) ?? throw new CommandException("InvalidInput", "Unknown room " + roomExternalID);
						return new ResponseRoom { Rooms = roomLevel.Rooms.Where(r => r.ExternalID == roomExternalID).ToList(), Room2Site = LevelPlane(roomLevel) };
					default:
						throw new CommandException("ServerError", "Unknown command " + c.Name);
				}
			}
		}

		/// <summary>
		/// The Zoomify properties of a drawing's image (its size in pixels) and its map (its
		/// extent in metres), as the tile provider reads them; null for an unknown drawing or file.
		/// </summary>
		public string DrawingFile(int drawingID, string file)
		{
			SeedDrawing d;
			lock (_store.BimLock)
				d = _store.Bim.Sites.SelectMany(s => s.Drawings).FirstOrDefault(x => x.ID == drawingID) ?? LevelPlan(drawingID);
			if (d == null)
				return null;
			var scale = d.Scale ?? 1;
			switch (file)
			{
				case "ImageProperties.xml":
					return new XElement("IMAGE_PROPERTIES", new XAttribute("WIDTH", d.Width), new XAttribute("HEIGHT", d.Height), new XAttribute("NUMTILES", 1), new XAttribute("TILESIZE", 256)).ToString();
				case "MapProperties.xml":
					return new XElement("MapProperties", new XAttribute("MinX", 0), new XAttribute("MinY", 0),
						new XAttribute("MaxX", (d.Width * scale).ToString(CultureInfo.InvariantCulture)), new XAttribute("MaxY", (d.Height * scale).ToString(CultureInfo.InvariantCulture))).ToString();
				default:
					return null;
			}
		}

		/// <summary>
		/// The drawing's files in one zip, as a device downloads a drawing to keep it offline;
		/// null for an unknown drawing.
		/// </summary>
		public byte[] DrawingZip(int drawingID)
		{
			if (DrawingFile(drawingID, "ImageProperties.xml") == null)
				return null;
			using (var memory = new System.IO.MemoryStream())
			{
				using (var zip = new System.IO.Compression.ZipArchive(memory, System.IO.Compression.ZipArchiveMode.Create))
					foreach (var file in new[] { "ImageProperties.xml", "MapProperties.xml" })
						using (var writer = new System.IO.StreamWriter(zip.CreateEntry(file).Open()))
							writer.Write(DrawingFile(drawingID, file));
				return memory.ToArray();
			}
		}

		static void CheckSite(SeedSite site, int siteID)
		{
			if (site.ID != siteID)
				throw new CommandException("PermissionFail", "No access to site " + siteID);
		}

		static SeedBuilding Building(SeedSite site, int buildingID) =>
			site.Buildings.FirstOrDefault(b => b.Building.ID == buildingID) ?? throw new CommandException("InvalidInput", "Unknown building " + buildingID);

		static SeedBuilding BuildingByBase(SeedSite site, int baseID) =>
			site.Buildings.FirstOrDefault(b => b.Building.BaseID == baseID) ?? throw new CommandException("InvalidInput", "Unknown building " + baseID);

		static SeedDrawing Drawing(SeedSite site, int drawingID) =>
			site.Drawings.FirstOrDefault(d => d.ID == drawingID) ?? throw new CommandException("InvalidInput", "Unknown drawing " + drawingID);

		/// <summary>
		/// A placed level's plan: served under the level's ID with the extent of the level's first drawing.
		/// </summary>
		SeedDrawing LevelPlan(int levelID) => _store.Bim.Sites.SelectMany(s => s.Buildings)
			.SelectMany(b => b.Levels.Where(l => l.ID == levelID).SelectMany(l => b.Drawings.Where(d => d.LevelExternalID == l.ExternalID))).FirstOrDefault();

		ViewLevel ToLevel(SeedLevel l) => new ViewLevel
		{
			ID = l.ID, ExternalID = l.ExternalID, Name = l.Name, Type = l.Type, Elevation = l.Elevation, CameraOffset = l.CameraOffset,
			CachePath = l.CachePath ?? (l.IsPlaced() ? _baseUrl + "/bim/drawings/" + l.ID : null)
		};

		/// <summary>
		/// A level's plane in site coordinates: (u, v) metres on the level, Y its elevation.
		/// </summary>
		static ViewUVTransformation LevelPlane(ViewLevel level) => new ViewUVTransformation
		{
			Origin = new ViewUVTransformationVec3 { Y = level?.Elevation ?? 0 },
			UVec = new ViewUVTransformationVec3 { X = 1 },
			VVec = new ViewUVTransformationVec3 { Z = 1 }
		};

		ViewDrawing ToDrawing(SeedSite site, SeedDrawing d)
		{
			var level = site.BuildingOf(d)?.Levels.FirstOrDefault(l => l.ExternalID == d.LevelExternalID);
			// The app measures a distance on the drawing as its length in map units times Scale. The
			// map is in metres (the image's pixels times the seed's metres a pixel, MapProperties.xml),
			// so a scaled drawing has 1 metre a map unit.
			return new ViewDrawing
			{
				ID = d.ID, ExternalID = d.ExternalID, Name = d.Name, LevelExternalID = d.LevelExternalID, FragmentID = d.ID, Discipline = d.Discipline, Scale = d.Scale.HasValue ? 1 : (double?)null,
				Geometry = new ViewDrawingGeoInfo { CachePath = _baseUrl + "/bim/drawings/" + d.ID, Drawing2Site = LevelPlane(level) }
			};
		}

		/// <summary>
		/// The building, its levels (opening with their first drawing) and each level's drawings.
		/// </summary>
		DrawingHierarchyItem Hierarchy(SeedBuilding b)
		{
			var site = _store.Bim.Sites.First(s => s.Buildings.Contains(b));
			return new DrawingHierarchyItem
			{
				Type = DrawingHierarchyTypeEnum.IFCBULDING, Label = b.Building.Name, BuildingBaseID = b.Building.BaseID,
				Children = b.Levels.OrderBy(l => l.Elevation ?? 0).Select(l => new DrawingHierarchyItem
				{
					Type = DrawingHierarchyTypeEnum.LocationElevation, Label = l.Name, BuildingBaseID = b.Building.BaseID, LevelExternalID = l.ExternalID,
					Elevation = l.Elevation, DefaultDrawingID = b.Drawings.FirstOrDefault(d => d.LevelExternalID == l.ExternalID)?.ID,
					Children = b.Drawings.Where(d => d.LevelExternalID == l.ExternalID).Select(d => new DrawingHierarchyItem
					{
						Type = DrawingHierarchyTypeEnum.BoundDrawing, Label = d.Name, BuildingBaseID = b.Building.BaseID, DrawingID = d.ID,
						Drawing = ToDrawing(site, d), LevelExternalID = l.ExternalID
					}).ToList()
				}).ToList()
			};
		}
	}
}
