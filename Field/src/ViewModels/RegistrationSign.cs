/*
 * Holds a text and a uint colour at a 2D position.
 */
using Calbedex.Shared.Geometry2D;

namespace Field.ViewModels
{
	public class RegistrationSign
	{
		public Double2 Position { get; set; }
		public string Text { get; set; }
		public uint Color { get; set; }
	}
}
