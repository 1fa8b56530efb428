/*
 * Holds a single settable integer ID and nothing else.
 */
namespace BIMProxy
{
	public class ViewBuildingModelFragment
	{
		public int ID { get; set; }
	}
}
