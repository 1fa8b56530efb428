namespace BIMProxy
{
	public class ViewLevel
	{
		public int ID { get; set; }
		public string ExternalID { get; set; }
		public string Name { get; set; }
		public LevelTypeEnum Type { get; set; }
		/// <summary>
		/// Height of the level in site coordinates (Y); null when unknown.
		/// </summary>
		public double? Elevation { get; set; }
		/// <summary>
		/// How far above the level a viewer's eye is placed.
		/// </summary>
		public double CameraOffset { get; set; }
		/// <summary>
		/// Base address of the level plan's tiles, or of a height level's height map.
		/// </summary>
		public string CachePath { get; set; }
	}
}
