namespace BIMProxy
{
	public enum DrawingHierarchyTypeEnum
	{
		ProjectLevel,
		IFCBULDING,
		BookBase,
		Location,
		LocationElevation,
		Storey,
		Level,
		Drawing,
		BoundDrawing,
		NonBoundDrawing
	}
}
