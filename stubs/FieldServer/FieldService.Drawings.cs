// Stand-in server: what the project server adds to the BIM site's drawings: links and markups on
// a drawing, the drawings' file store mappings, the EPSG grid, and the bottom sheet's counts for a
// room or zones, computed from the stored tasks.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseListAPP_DrawingLink GetDrawingLinks2(Request r)
		{
			var drawingID = r.Arg<int>("drawingID");
			lock (_store.BimLock)
				return new ResponseListAPP_DrawingLink { Value = BimSite(r).Drawings.FirstOrDefault(d => d.ID == drawingID)?.Links ?? new List<APP_DrawingLink>() };
		}

		ResponseListAPP_DrawingMarkup GetDrawingMarkups(Request r)
		{
			var drawingID = r.Arg<int>("drawingID");
			lock (_store.BimLock)
				return new ResponseListAPP_DrawingMarkup
				{
					Value = BimSite(r).Markups.Where(m => m.DrawingID == drawingID).Select(m => new APP_DrawingMarkup
					{
						ShapeType = m.ShapeType, Color = m.Color, Coordinates = m.Coordinates?.ToList(), Label = m.Label,
						LabelPositionU = m.LabelPositionU, LabelPositionV = m.LabelPositionV,
						LabelAttachmentPositionU = m.LabelAttachmentPositionU, LabelAttachmentPositionV = m.LabelAttachmentPositionV,
						FontSize = m.FontSize, LineThickness = m.LineThickness, ArrowHeadLength = m.ArrowHeadLength,
						MeasurementOffsetVecX = m.MeasurementOffsetVecX, MeasurementOffsetVecY = m.MeasurementOffsetVecY
					}).ToList()
				};
		}

		/// <summary>
		/// The mappings of the drawings asked for; no list asks for all of the site's drawings.
		/// </summary>
		ResponseListDrawingFileMapping FileStoreGetDrawingFileMappings(Request r)
		{
			var drawingIDs = r.Arg<List<int>>("drawingIDs");
			lock (_store.BimLock)
				return new ResponseListDrawingFileMapping
				{
					Value = BimSite(r).FileMappings.Where(m => drawingIDs == null || drawingIDs.Contains(m.DrawingID)).ToList()
				};
		}

		ResponseArrayByte GetEPSGGrid(Request r)
		{
			lock (_store.BimLock)
				return new ResponseArrayByte { Value = Encoding.UTF8.GetBytes(string.Join("\n", BimSite(r).EPSGGrid)) };
		}

		/// <summary>
		/// The tasks placed in the room (by its external id in the building) and the room's
		/// properties.
		/// </summary>
		ResponseAPP_DrawingBottomSheetItemDetails GetBottomSheetDetailsForRoom(Request r)
		{
			var buildingBaseID = r.Arg<int>("buildingBaseID");
			var roomExternalID = r.Arg<string>("roomExternalID");
			int properties;
			lock (_store.BimLock)
				properties = BimSite(r).Buildings.Where(b => b.Building.BaseID == buildingBaseID).SelectMany(b => b.Levels).SelectMany(l => l.Rooms)
					.FirstOrDefault(x => x.ExternalID == roomExternalID)?.Parameters?.Count ?? 0;
			int tasks;
			lock (_store.TaskLock)
				tasks = _store.TasksOf(r.Project.ID).Count(t => t.Locations.Any(l => l.BuildingBaseID == buildingBaseID && l.RoomExternalID == roomExternalID));
			return new ResponseAPP_DrawingBottomSheetItemDetails
			{
				Value = new APP_DrawingBottomSheetItemDetails { TasksCount = tasks, RoomPropertiesCount = properties }
			};
		}

		/// <summary>
		/// One entry per zone asked for, with the tasks whose properties name the zone.
		/// </summary>
		ResponseListAPP_DrawingBottomSheetItemDetails GetBottomSheetDetailsForZones(Request r)
		{
			var zoneNames = r.Arg<List<string>>("zoneNames") ?? new List<string>();
			lock (_store.TaskLock)
			{
				var tasks = _store.TasksOf(r.Project.ID);
				return new ResponseListAPP_DrawingBottomSheetItemDetails
				{
					Value = zoneNames.Select(z => new APP_DrawingBottomSheetItemDetails
					{
						ZoneName = z,
						TasksCount = tasks.Count(t => t.Properties.Any(p => p.StoredValue == z || p.DisplayValue == z))
					}).ToList()
				};
			}
		}

		SeedSite BimSite(Request r) => _store.Bim.SiteOfProject(r.Project) ?? new SeedSite();
	}
}
