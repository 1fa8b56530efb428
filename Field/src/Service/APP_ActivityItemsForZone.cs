/*
 * Groups activities under one zone name; Activities is null on a new instance, because the empty
 * constructor does not create the list.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ActivityItemsForZone
    {
        public string ZoneName { get; set; }
        public List<APP_ActivityItem> Activities { get; set; }
        public APP_ActivityItemsForZone()
        {
        }
    }
}
