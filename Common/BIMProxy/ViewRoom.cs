using System.Collections.Generic;

namespace BIMProxy
{
	public class ViewRoom
	{
		public string ExternalID { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string RoomNumber { get; set; }
		/// <summary>
		/// Square metres.
		/// </summary>
		public double Area { get; set; }
		/// <summary>
		/// The floor outline as triangles in room (u, v) coordinates:
		/// &lt;Triangles coords="u0 v0 u1 v1 ..." indices="0 1 2 ..."/&gt;.
		/// </summary>
		public string Triangles { get; set; }
		public List<ViewRoomParameter> Parameters { get; set; }
	}
}
