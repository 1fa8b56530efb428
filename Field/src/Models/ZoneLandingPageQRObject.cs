/*
 * Reads the project ID from index 1 and the zone name from index 3 of the split parts.
 */
namespace Field.Models
{
    public class ZoneLandingPageQRObject : LandingPageQRObject
    {
        public string ZoneName;

        public ZoneLandingPageQRObject(string[] split)
        {
            ProjectID = int.Parse(split[1]);
            ZoneName = split[3];
        }
    }
}
