/*
 * Full content of a draft: its ID, Guid and Modified time, the PostTask it holds, and a list of
 * APP_DraftFileStoreFileInformation entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DraftData
    {
        public int DraftID { get; set; }
        public string DraftGuid { get; set; }
        public DateTime Modified { get; set; }

        public PostTask Task { get; set; }

        public List<APP_DraftFileStoreFileInformation> FileStoreFileData { get; set; }
        public APP_DraftData()
        {
        }
    }
}
