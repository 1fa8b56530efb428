/*
 * The asset master IDs that belong to one list, named by ListID; entries of this type fill the
 * distribution list and version set lists.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreUpdatedFilesFileList
    {
        public List<int> AssetMasterIDs { get; set; }
        public int ListID { get; set; }
        public APP_FileStoreUpdatedFilesFileList()
        {
        }
    }
}
