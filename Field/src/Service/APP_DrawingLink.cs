/*
 * A link on a drawing, held by DrawingID and LinkExternalID with an optional BuildingID and four
 * doubles U, V, W and H; the later members carry a name, thumbnail, viewport bounds and drawing
 * identifiers.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DrawingLink
    {
        public double U { get; set; }

        public double V { get; set; }

        public double W { get; set; }

        public double H { get; set; }

        public string LinkExternalID { get; set; }

        public int DrawingID { get; set; }

        /// <summary>
        /// Null when no building is set.
        /// </summary>
        public int? BuildingID { get; set; }

        /// <summary>
        /// This member and every member below it are marked IsRequired = false, unlike the members
        /// above.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string Name { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string Thumbnail { get; set; }

        /// <summary>
        /// The four viewport values are double?, so each can be null on its own; nothing here
        /// checks that a min value is below its max value.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public double? ViewportMinU { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public double? ViewportMinV { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public double? ViewportMaxU { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public double? ViewportMaxV { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string DrawingName { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string DrawingExternalID { get; set; }

        public APP_DrawingLink()
        {

        }
    }
}
