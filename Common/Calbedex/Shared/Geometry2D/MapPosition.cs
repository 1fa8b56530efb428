namespace Calbedex.Shared.Geometry2D
{
	/// <summary>
	/// A place to show on a 2D map or drawing: its centre and zoom level.
	/// </summary>
	public class MapPosition
	{
		public Double2 Center { get; set; }
		public double ZoomLevel { get; set; }

		public MapPosition(Double2 center, double zoomLevel)
		{
			Center = center;
			ZoomLevel = zoomLevel;
		}
	}
}
