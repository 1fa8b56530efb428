/*
 * A list of file store folders, held together with a LatestLogID int.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreFolderResult
    {
        public int LatestLogID { get; set; }
        public List<APP_FileStoreFolder> Folders { get; set; }
        public APP_FileStoreFolderResult()
        {
        }
    }
}
