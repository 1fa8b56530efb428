namespace Common.Models
{
	/// <summary>
	/// A GPS position in degrees.
	/// </summary>
	public class GeoPosition
	{
		public double Latitude { get; set; }

		public double Longitude { get; set; }
	}
}
