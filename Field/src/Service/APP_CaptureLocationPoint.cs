/*
 * A location point that groups captures: its ID, Guid, Name, ViewLocation and Modified time, with
 * the APP_CaptureItem entries in Items, which is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_CaptureLocationPoint
    {
        public int ID { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public ViewLocation Location { get; set; }

        public List<APP_CaptureItem> Items { get; set; }
        public DateTime Modified { get; set; }

        public APP_CaptureLocationPoint()
        {
        }
    }
}
