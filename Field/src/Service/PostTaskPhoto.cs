/*
 * Carries one task photo to post as raw bytes, with an extension, file name, metadata pairs and an
 * optional upload ID or binary store GUID.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostTaskPhoto {

        public string Extension { get; set; }

        /// <summary>
        /// This is nullable, so a missing upload stays distinct from an upload ID of zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? UploadID { get; set; }

        public List<KeyValue> Metadata { get; set; }

        public byte[] Data { get; set; }

        public string FileName { get; set; }

        [DataMember(IsRequired = false)]
        public string BinaryStoreGuid { get; set; }
    }
}
