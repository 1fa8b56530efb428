namespace BIMProxy
{
	/// <summary>
	/// One revision of a building (or infrastructure area). BaseID stays the same across
	/// revisions, ID names this revision.
	/// </summary>
	public class ViewBuilding
	{
		public int ID { get; set; }
		public int BaseID { get; set; }
		public string Name { get; set; }
		public int Revision { get; set; }
		public BuildingConstructionTypeEnum ConstructionType { get; set; }
		public bool Contains3D { get; set; }
		public int? BuildingTransformID { get; set; }
	}
}
