namespace BIMProxy
{
	/// <summary>
	/// One drawing of a building: its ids, the level it lies on and where its tiles and
	/// drawing-to-site transform are.
	/// </summary>
	public class ViewDrawing
	{
		public int ID { get; set; }
		public string ExternalID { get; set; }
		public string Name { get; set; }
		public string LevelExternalID { get; set; }
		public int FragmentID { get; set; }
		public string Discipline { get; set; }
		public string SubDiscipline { get; set; }
		/// <summary>
		/// Drawing units to metres; null when the drawing has no known scale.
		/// </summary>
		public double? Scale { get; set; }
		public ViewDrawingGeoInfo Geometry { get; set; }
	}
}
