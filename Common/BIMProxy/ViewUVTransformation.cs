namespace BIMProxy
{
	/// <summary>
	/// A plane in 3D: point (u, v) lies at Origin + u * UVec + v * VVec.
	/// </summary>
	public class ViewUVTransformation
	{
		public ViewUVTransformationVec3 Origin { get; set; } = new ViewUVTransformationVec3();
		public ViewUVTransformationVec3 UVec { get; set; } = new ViewUVTransformationVec3();
		public ViewUVTransformationVec3 VVec { get; set; } = new ViewUVTransformationVec3();
	}
}
