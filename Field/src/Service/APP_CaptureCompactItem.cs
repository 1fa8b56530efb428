/*
 * Short form of a capture: ID, name, CaptureTypeEnum type, a LocationCompactItem location and
 * Modified time; Modified is DateTime.MinValue until it is set.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_CaptureCompactItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public CaptureTypeEnum Type { get; set; }

        public LocationCompactItem Location { get; set; }
        public DateTime Modified { get; set; }

        public APP_CaptureCompactItem()
        {
        }
    }
}
