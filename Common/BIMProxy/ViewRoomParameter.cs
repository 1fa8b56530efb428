/*
 * Holds a name, a text value and a unit, all settable strings.
 */
namespace BIMProxy
{
	public class ViewRoomParameter
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public string Unit { get; set; }
	}
}
