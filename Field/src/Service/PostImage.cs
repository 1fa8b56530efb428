/*
 * Carries an image to post as raw bytes with a file name, metadata pairs and an optional binary
 * store GUID.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostImage {

        public List<KeyValue> Metadata { get; set; }

        public byte[] Data { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// This is marked as not required for serialization.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string BinaryStoreGuid { get; set; }
    }
}
