/*
 * Describes a remote description file by name, file URL and thumbnail URL, with an optional upload
 * ID and description field ID.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class RemoteDescriptionFile {


        public string FileName { get; set; }


        public string FileUrl { get; set; }


        /// <summary>
        /// This is nullable, so an absent upload stays distinct from zero.
        /// </summary>
        public int? UploadID { get; set; }



        public string ThumbnailUrl { get; set; }


        [DataMember(IsRequired = false)]
        public int? PropertyDescriptionFieldID { get; set; }
    }
}
