/*
 * Carries one location image to post: its image type, raw bytes, file name, metadata pairs and an
 * optional binary store GUID, shaped like PostImage with an added type.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostLocationImage {

        public LocationImageTypeEnum Type { get; set; }

        public List<KeyValue> Metadata { get; set; }

        public byte[] Data { get; set; }

        public string FileName { get; set; }

        [DataMember(IsRequired = false)]
        public string BinaryStoreGuid { get; set; }
    }
}
