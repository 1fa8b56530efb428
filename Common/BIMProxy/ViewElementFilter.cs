namespace BIMProxy
{
	/// <summary>
	/// A named 3D view filter; Descriptor holds the filter's XML.
	/// </summary>
	public class ViewElementFilter
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public byte[] Icon { get; set; }
		public string Descriptor { get; set; }
	}
}
