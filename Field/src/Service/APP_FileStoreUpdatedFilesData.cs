/*
 * Describes the files and folders already known, for use in an update check: flags for which file
 * areas are enabled, references to existing files, folder and asset master IDs for each area, and
 * file lists for distribution lists and version sets.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreUpdatedFilesData
    {
        /// <summary>
        /// The three Enabled flags and both Shared ID lists are marked IsRequired = false, unlike
        /// the other lists.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool FilesEnabled { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool PublishedFilesEnabled { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool SharedFilesEnabled { get; set; }

        public List<APP_FileStoreFileReference> ExistingFiles { get; set; }

        public List<int> FolderIDs { get; set; }

        public List<int> AssetMasterIDs { get; set; }

        public List<int> PublishedFolderIDs { get; set; }

        public List<int> PublishedAssetMasterIDs { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public List<int> SharedFolderIDs { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public List<int> SharedAssetMasterIDs { get; set; }

        /// <summary>
        /// Each APP_FileStoreUpdatedFilesFileList entry pairs one ListID with the asset master IDs
        /// in that list.
        /// </summary>
        public List<APP_FileStoreUpdatedFilesFileList> DistributionListFiles { get; set; }

        public List<APP_FileStoreUpdatedFilesFileList> VersionSetFiles { get; set; }

        public APP_FileStoreUpdatedFilesData()
        {
        }
    }
}
