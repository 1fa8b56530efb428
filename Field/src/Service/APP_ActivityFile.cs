/*
 * Describes one file on an activity, either by URL and ThumbnailURL or by raw bytes in Data,
 * together with its name, Guid, extension, UploadID and a Delete flag.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityFile
    {
        public int ID { get; set; }
        public string URL { get; set; }
        public string ThumbnailURL { get; set; }
        public string FileName { get; set; }
        public string Guid { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Null on a new instance; nothing in this class ties the bytes to URL.
        /// </summary>
        public byte[] Data { get; set; }
        public int UploadID { get; set; }
        public bool Delete { get; set; }

        public APP_ActivityFile()
        {
        }
    }
}
