/*
 * Holds a list of file store folders in Folders2, which is null until a list is assigned.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileUpload
    {
        public List<APP_FileStoreFolder> Folders2 { get; set; }

        public APP_FileUpload()
        {
        }
    }
}
