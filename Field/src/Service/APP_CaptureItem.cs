/*
 * One captured item with its ID, a string Guid, capture type, image and thumbnail URLs, and a
 * CreationDate held as SimpleDateTime rather than DateTime.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_CaptureItem
    {
        public int ID { get; set; }

        public string Guid { get; set; }

        public CaptureTypeEnum Type { get; set; }

        public string ImageURL { get; set; }

        public string ThumbnailURL { get; set; }

        public SimpleDateTime CreationDate { get; set; }

        public APP_CaptureItem()
        {
        }
    }
}
