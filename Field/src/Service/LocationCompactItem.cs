/*
 * Describes a location compactly: its type, drawing and level IDs, 2D and 3D view coordinates, an
 * optional target, geographic position, zones, room and element IDs, and planned 3D element data.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class LocationCompactItem {
        public int LocationTypeID { get; set; }

        public string DrawingExternalID { get; set; }

        public string LevelExternalID { get; set; }

        public double View2U { get; set; }

        public double View2V { get; set; }

        public double View3X { get; set; }

        public double View3Y { get; set; }

        public double View3Z { get; set; }


        /// <summary>
        /// The target and geographic coordinates are nullable, so a missing value is distinct from
        /// zero, unlike the View coordinates above, which read zero when unset.
        /// </summary>
        public double? Target3X { get; set; }

        public double? Target3Y { get; set; }

        public double? Target3Z { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// This list is null until set, not an empty list.
        /// </summary>
        public List<string> Zones { get; set; }

        public int BuildingBaseID { get; set; }

        public string RoomExternalID { get; set; }

        public string ElementUniqueID { get; set; }

        public int? Asset2DID { get; set; }

        public Planned3DElementData Planned3DElementData { get; set; }

    }
}
