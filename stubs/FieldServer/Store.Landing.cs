// Stand-in server: the building parts of the seed that a landing page lists (each in a room, a
// zone or on a building element), printed as a PDF by PrintBuildingPart.
using System.Collections.Generic;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedBuildingPart> BuildingParts { get; set; } = new List<SeedBuildingPart>();
	}

	/// <summary>
	/// A building part and where it is: a room (building and external id), a zone or an element.
	/// Lines are what its printout says.
	/// </summary>
	public class SeedBuildingPart
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public string Name { get; set; }
		public int BuildingBaseID { get; set; }
		public string RoomExternalID { get; set; }
		public string ZoneName { get; set; }
		public string ElementUniqueID { get; set; }
		public List<string> Lines { get; set; } = new List<string>();
	}
}
