/*
 * Identifies one BIM element to post, either by unique ID or by external ID, with an optional type
 * and color.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostBIMElement {

        public string ElementUniqueID { get; set; }

        public string ExternalIDFromBCF { get; set; }

        /// <summary>
        /// Type and Color are marked as not required for serialization.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CommentBimElementTypeEnum Type { get; set; }

        [DataMember(IsRequired = false)]
        public string Color { get; set; }

    }
}
