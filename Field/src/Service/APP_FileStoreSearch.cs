/*
 * Holds the files of a file store search as a list, which is null until assigned.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreSearch
    {
        public List<APP_FileStoreFile> Files { get; set; }

        public APP_FileStoreSearch()
        {
        }
    }
}
