/*
 * Summary of a saved draft: draft ID and Guid, task ID, title, detail, Modified time, a compact
 * location, a personal flag and a type ID.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Draft
    {
        public int DraftID { get; set; }
        public int TaskID { get; set; }
        public string DraftGuid { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public DateTime Modified { get; set; }

        public LocationCompactItem Location { get; set; }

        public bool IsPersonal { get; set; }

        public int TypeID { get; set; }

        public APP_Draft()
        {
        }
    }
}
