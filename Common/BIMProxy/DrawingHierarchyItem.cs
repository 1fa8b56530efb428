using System.Collections.Generic;

namespace BIMProxy
{
	/// <summary>
	/// A node of a building's drawing tree: a folder, a level or location, or a drawing.
	/// </summary>
	public class DrawingHierarchyItem
	{
		public DrawingHierarchyTypeEnum Type { get; set; }
		public string Label { get; set; }
		public int BuildingBaseID { get; set; }
		public int DrawingID { get; set; }
		public ViewDrawing Drawing { get; set; }
		public string LevelExternalID { get; set; }
		public double? Elevation { get; set; }
		/// <summary>
		/// The drawing a location opens with; null when it has none.
		/// </summary>
		public int? DefaultDrawingID { get; set; }
		public List<DrawingHierarchyItem> Children { get; set; }
	}
}
