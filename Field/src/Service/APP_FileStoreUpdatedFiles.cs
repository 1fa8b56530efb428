/*
 * Sets of file store files grouped by source, namely plain, published, distribution list and
 * version set files, plus, as optional members, updated and removed files, removed folders and a
 * MustUpdateProjectCache flag.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreUpdatedFiles
    {
        public List<APP_FileStoreFile> Files { get; set; }
        public List<APP_FileStoreFile> PublishedFiles { get; set; }
        public List<APP_FileStoreFile> DistributionListFiles { get; set; }
        public List<APP_FileStoreFile> VersionSetFiles { get; set; }

        /// <summary>
        /// These four members are marked IsRequired = false, unlike the four lists above;
        /// MustUpdateProjectCache is false on a new instance.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public List<APP_FileStoreFile> UpdatedFiles { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public List<APP_FileStoreFile> RemovedFiles { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public List<APP_FileStoreFolder> RemovedFolders { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool MustUpdateProjectCache { get; set; }

        public APP_FileStoreUpdatedFiles()
        {

        }
    }
}
