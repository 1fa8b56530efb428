/*
 * Describes a location to post: building and drawing identity, map position and zoom, optional
 * world, camera, click and target coordinates, geographic position, clipping planes, BIM elements,
 * zones, images and placement text. The class holds data only. Members marked
 * DataMember(IsRequired = false) are declared optional in serialized form, and the nullable
 * coordinates keep an unset value apart from zero.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostLocation {

        [DataMember(IsRequired = false)]
        public string Guid { get; set; }

        /// <summary>
        /// Unlike the string GUID above, this and the building IDs below are non-nullable, so each
        /// reads zero when unset.
        /// </summary>
        public int LocationType { get; set; }

        public int BuildingID { get; set; }

        public int BuildingBaseID { get; set; }

        public int BuildingRevision { get; set; }

        public int BuildingModelRevision { get; set; }

        [DataMember(IsRequired = false)]
        public int? CloneFromAsset2DID { get; set; }

        [DataMember(IsRequired = false)]
        public int? CaptureItemID { get; set; }

        public string DrawingExternalID { get; set; }

        public int DrawingID { get; set; }

        [DataMember(IsRequired = false)]
        public string LevelExternalID { get; set; }

        public string RoomExternalID { get; set; }

        /// <summary>
        /// MapU, MapV and ZoomLevel are non-nullable, so they read zero when they are never set.
        /// </summary>
        public double MapU { get; set; }

        public double MapV { get; set; }

        public double ZoomLevel { get; set; }

        /// <summary>
        /// The World, Cam and Click triples are nullable axis by axis, and nothing here requires
        /// all three axes of a triple to be set together.
        /// </summary>
        public double? WorldX { get; set; }

        public double? WorldY { get; set; }

        public double? WorldZ { get; set; }


        public double? CamX { get; set; }

        public double? CamY { get; set; }

        public double? CamZ { get; set; }


        public double? ClickX { get; set; }

        public double? ClickY { get; set; }

        public double? ClickZ { get; set; }

        [DataMember(IsRequired = false)]
        public double? TargetX { get; set; }

        [DataMember(IsRequired = false)]
        public double? TargetY { get; set; }

        [DataMember(IsRequired = false)]
        public double? TargetZ { get; set; }

        /// <summary>
        /// Unlike the coordinates around it, this is non-nullable, so it reads zero when unset.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double FieldOfViewY { get; set; }

        [DataMember(IsRequired = false)]
        public double? Latitude { get; set; }

        [DataMember(IsRequired = false)]
        public double? Longitude { get; set; }

        /// <summary>
        /// This is a flat list of doubles, and the class does not define how many values make up
        /// one plane.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<double> ClippingPlaneData { get; set; }

        /// <summary>
        /// This list and the other lists below all start null, not empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<PostBIMElement> BIMElements { get; set; }

        [DataMember(IsRequired = false)]
        public List<string> PeeledUniqueIDs { get; set; }

        [DataMember(IsRequired = false)]
        public string ElementExternalID { get; set; }

        [DataMember(IsRequired = false)]
        public string ElementUniqueID { get; set; }

        public string ModuleText { get; set; }

        public string LocationText { get; set; }

        /// <summary>
        /// This flag sits beside ModuleText and LocationText, and assigning those texts does not
        /// change it.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool PlacementTextChanged { get; set; }

        [DataMember(IsRequired = false)]
        public string GridIntersection { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsBim2Data { get; set; }

        [DataMember(IsRequired = false)]
        public List<PostLocationImage> Images { get; set; }

        [DataMember(IsRequired = false)]
        public List<ZoneLayerAndZone> LocationZones { get; set; }

        [DataMember(IsRequired = false)]
        public bool ElementsDefaultHidden { get; set; }
    }
}
