namespace BIMProxy
{
	/// <summary>
	/// Some kinds go by two names, those share a value: a level (location with an elevation) and
	/// a drawing bound to it, as the drawing tree and the selection name them.
	/// </summary>
	public enum DrawingHierarchyTypeEnum
	{
		ProjectLevel,
		IFCBULDING,
		BookBase,
		Location,
		LocationElevation,
		Storey,
		BoundDrawing,
		NonBoundDrawing,
		Level = LocationElevation,
		Drawing = BoundDrawing
	}
}
