using System.Collections.Generic;

namespace BIMProxy
{
	/// <summary>
	/// Rooms with their outlines in room coordinates, and the room-to-site transform.
	/// </summary>
	public class ResponseRoom
	{
		public List<ViewRoom> Rooms { get; set; } = new List<ViewRoom>();
		public ViewUVTransformation Room2Site { get; set; }
	}
}
