/*
 * Fills the room fields from fixed positions in a QR string that has already been split into
 * parts.
 */
namespace Field.Models
{
    public class RoomLandingPageQRObject : LandingPageQRObject
    {
        public int BuildingBaseID;
        public string RoomExternalID;
        public string RoomDisplayName;

        public RoomLandingPageQRObject(string[] split)
        {
            // Index 2 is skipped; int.Parse throws if index 1 or 3 is not an integer.
            ProjectID = int.Parse(split[1]);
            BuildingBaseID = int.Parse(split[3]);
            RoomExternalID = split[4];
            RoomDisplayName = split[5];
        }
    }
}
