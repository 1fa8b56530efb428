namespace BIMProxy
{
	/// <summary>
	/// Some kinds go by two names; those share a value.
	/// </summary>
	public enum BuildingConstructionTypeEnum
	{
		NotDefined = 0,
		Building = 1,
		IfcBuilding = Building,
		Single = Building,
		Infrastructure = 2,
		INFRASTRUCTURE = Infrastructure,
		DrawingOnly = 3,
		BIMOriginal = 4
	}
}
