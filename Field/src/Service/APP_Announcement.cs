/*
 * An announcement with a title and description; creation time appears twice, as CreatedDate and as
 * a string CreatedString, and nothing here keeps the two in step.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Announcement
    {
        public int ID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string CreatedString { get; set; }
        public DateTime CreatedDate { get; set; }

        public bool IsActive { get; set; }

        public APP_Announcement()
        {
        }
    }
}
