/*
 * Holds the rooms and the room-to-site transform fetched for one level.
 */
using System.Collections.Generic;
using BIMProxy;

namespace Field.Models
{
    public class RoomData
    {
        public List<ViewRoom> Rooms { get; set; }
        public ViewUVTransformation Room2Site { get; set; }
        public int LevelID { get; set; }
    }
}
