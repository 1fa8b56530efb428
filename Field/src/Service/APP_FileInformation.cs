/*
 * Pairs one APP_FileStoreFile with a list of PropertyValue entries; both are null until assigned.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileInformation
    {
        public APP_FileStoreFile File { get; set; }
        public List<PropertyValue> Properties { get; set; }

        public APP_FileInformation()
        {
        }
    }
}
