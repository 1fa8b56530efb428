namespace BIMProxy
{
	public class ViewDrawingGeoInfo
	{
		/// <summary>
		/// Base address of the drawing's tiles and side files (grid lines, snap data).
		/// </summary>
		public string CachePath { get; set; }
		/// <summary>
		/// Drawing (u, v) to site (x, y, z); null when the drawing is not placed.
		/// </summary>
		public ViewUVTransformation Drawing2Site { get; set; }
	}
}
