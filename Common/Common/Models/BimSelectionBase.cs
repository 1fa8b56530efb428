using System.Collections.Generic;
using System.Linq;
using BIMProxy;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Common.DependencyServices;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Models
{
	/// <summary>
	/// A place picked in the project's BIM: building, level, drawing, room, zones and element,
	/// the point on the 2D map and the 3D camera. The subclass resolves ids against its cache
	/// (Update) and knows the building and the drawing-to-site mapping.
	/// </summary>
	public abstract class BimSelectionBase
	{
		public abstract ViewBuilding Building { get; }

		/// <summary>
		/// Maps between the 2D drawing (map) space and 3D site space; null without a drawing.
		/// </summary>
		public abstract Mapping2D3D Mapping { get; }

		public LocationType LocationType { get; set; }

		public ViewLevel Level { get; set; }

		public ViewDrawing Drawing { get; set; }

		public ViewRoom Room { get; set; }

		/// <summary>
		/// Names of the selected zones.
		/// </summary>
		public List<string> Zones { get; set; }

		/// <summary>
		/// The path from the building down to the shown drawing or level, for breadcrumbs.
		/// </summary>
		public List<DrawingHierarchyItem> DrawingHierarchyPath { get; set; }

		public int BuildingBaseID => Building?.BaseID ?? 0;

		public string DrawingExternalID => Drawing?.ExternalID;

		public string LevelExternalID => Level?.ExternalID ?? Drawing?.LevelExternalID;

		/// <summary>
		/// The picked point on the drawing (or map) in map space.
		/// </summary>
		public Double2? MapPosition { get; set; }

		/// <summary>
		/// Where the 2D view is centred.
		/// </summary>
		public Double2? Center { get; set; }

		public double? ZoomLevel { get; set; }

		/// <summary>
		/// The part of the drawing to show (from a drawing link), in map space.
		/// </summary>
		public Double2? ViewportMin { get; set; }

		public Double2? ViewportMax { get; set; }

		/// <summary>
		/// The 3D camera position in site space.
		/// </summary>
		public Double3? WorldPosition { get; set; }

		/// <summary>
		/// The picked point in the 3D model, in site space.
		/// </summary>
		public Double3? TargetPosition { get; set; }

		public Double3? CameraDirection { get; set; }

		public Double3? ClickDirection { get; set; }

		public double? FieldOfViewY { get; set; }

		/// <summary>
		/// The picked element: its render id (which is also its colour in the model), its
		/// model-wide unique id and its name.
		/// </summary>
		public int ElementID { get; set; }

		public string ElementUniqueID { get; set; }

		public string ElementName { get; set; }

		/// <summary>
		/// Elements peeled away to reveal what lies behind; the unique ids are what is sent, the
		/// colours are the render ids the 3D view hides.
		/// </summary>
		public List<string> PeeledUniqueIDs { get; set; }

		public List<int> PeeledColors { get; set; }

		public byte[] CubeViewScreenshotBytes { get; set; }

		public byte[] TileViewScreenshotBytes { get; set; }

		/// <summary>
		/// The location was placed through the live AR view of the model.
		/// </summary>
		public bool TwinBIM { get; set; }

		/// <summary>
		/// How the drawing page was laid out when the screenshots were taken: 3D beside 2D
		/// (horizontal) or 3D above 2D.
		/// </summary>
		public bool DrawingViewIsHorizontalLayout { get; set; }

		/// <summary>
		/// A default for a task's placement text: the room and element picked, or null.
		/// </summary>
		public string PlacementText
		{
			get
			{
				var parts = new[] { Room?.Name, ElementName }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
				return parts.Any() ? string.Join(", ", parts) : null;
			}
		}

		public bool HasDrawingPhoto => TileViewScreenshotBytes != null || CubeViewScreenshotBytes != null;

		protected abstract void Update(int? buildingBaseID, string drawingExternalID, string levelExternalID);

		public abstract FormattedString ToLocationTextFormatted(string separator = "\n");

		/// <summary>
		/// Resolves the selection's ids again, e.g. after a newer revision of the building was
		/// loaded; the building, drawing and level are replaced by what the cache holds now.
		/// </summary>
		public void Update()
		{
			Update(BuildingBaseID > 0 ? BuildingBaseID : (int?)null, DrawingExternalID, LevelExternalID);
		}

		public void Update(ViewRoom room)
		{
			Room = room;
		}

		/// <summary>
		/// Adds the picked element to the peeled ones (once), so the 3D view hides it.
		/// </summary>
		public void AddElementToPeeling()
		{
			if (ElementID > 0)
			{
				PeeledColors = PeeledColors ?? new List<int>();
				if (!PeeledColors.Contains(ElementID))
				{
					PeeledColors.Add(ElementID);
				}
			}
			if (!string.IsNullOrEmpty(ElementUniqueID))
			{
				PeeledUniqueIDs = PeeledUniqueIDs ?? new List<string>();
				if (!PeeledUniqueIDs.Contains(ElementUniqueID))
				{
					PeeledUniqueIDs.Add(ElementUniqueID);
				}
			}
		}

		/// <summary>
		/// The screenshot of the drawing page as a photo file: the 2D drawing when it was taken,
		/// otherwise the 3D view; null when there is neither.
		/// </summary>
		public PhotoFile GetDrawingPhoto()
		{
			var bytes = TileViewScreenshotBytes ?? CubeViewScreenshotBytes;
			return bytes == null ? null : DependencyServiceFactory.PhotoUtil.CreatePhotoFile(bytes, FileType.JpgImage);
		}

		/// <summary>
		/// The names present, from the building down: building, level, drawing, room and element,
		/// e.g. "House A ► Level 2 ► Room 204". A map location is "On map".
		/// </summary>
		public string ToLocationText(string separator)
		{
			if (LocationType == LocationType.Map)
			{
				return "On map";
			}
			var names = new[] { Building?.Name, Level?.Name, Drawing?.Name, Room?.Name, ElementName }
				.Where(name => !string.IsNullOrWhiteSpace(name));
			return string.Join(separator, names);
		}
	}
}
