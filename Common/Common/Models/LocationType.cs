namespace Common.Models
{
	/// <summary>
	/// How a location was picked. The server's location type codes are None (0), Location2D
	/// (2), Location2D3D (3), FileComment (4) and MapComment (5). Names the callers use for the
	/// same kind of location share its value: the street map is Map = MAP = MapComment =
	/// TwinSpaces (DrawingViewModel tests MAP where BimSelection.CreateMap sets Map), a drawing
	/// point is Drawing = Location2D, a point with a 3D position is Map3D = Placed = Location3D
	/// = Location2D3D, and no location is None = Undefined = NotRegistered.
	/// </summary>
	public enum LocationType
	{
		None = 0,
		Undefined = None,
		NotRegistered = None,

		Location2D = 2,
		Drawing = Location2D,

		Location2D3D = 3,
		Location3D = Location2D3D,
		Map3D = Location2D3D,
		Placed = Location2D3D,

		FileComment = 4,

		MapComment = 5,
		Map = MapComment,
		MAP = MapComment,
		TwinSpaces = MapComment,

		Location2DWith3DTag = 10,
		CUBE,
		FREE,
		ZoomIn,
		MapPosition,
		View,
		All,
		Building,
		Level,
		Room,
		Zone,
		Discipline,
		Document,
		Checklist,
		Brand,
		IfcSpace,
		IfcRoomGroup
	}
}
