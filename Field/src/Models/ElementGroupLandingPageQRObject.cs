/*
 * Reads the project, building base, element unique ID and element name from split positions 1, 3,
 * 4 and 5; int.Parse throws on non-numeric IDs.
 */
namespace Field.Models
{
	public class ElementGroupLandingPageQRObject : LandingPageQRObject
	{
		public int BuildingBaseID;
		public string ElementUniqueID;
		public string ElementName;

		public ElementGroupLandingPageQRObject(string[] split)
		{
			ProjectID = int.Parse(split[1]);
			BuildingBaseID = int.Parse(split[3]);
			ElementUniqueID = split[4];
			ElementName = split[5];
		}
	}
}
