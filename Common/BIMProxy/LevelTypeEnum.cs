namespace BIMProxy
{
	public enum LevelTypeEnum
	{
		Undefined,
		/// <summary>
		/// A level placed at a known elevation.
		/// </summary>
		UndefinedPlaced,
		/// <summary>
		/// A terrain level whose height comes from a height map.
		/// </summary>
		Height
	}
}
