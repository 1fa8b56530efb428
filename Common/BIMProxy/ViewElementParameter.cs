/*
 * Pairs a name with a text value, both plain settable strings.
 */
namespace BIMProxy
{
	public class ViewElementParameter
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
