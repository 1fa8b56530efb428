/*
 * Turns a file-store record into a cache entry that keeps the record as Data, alongside lookup
 * fields derived from it. The constructor picks a container ID by folder type, copies the IDs,
 * stores the folder type as an int and builds a lowercased search string. The parameterless
 * constructor leaves every field at its default.
 */
using System;
using Common.Caching;
using Field.Service;

namespace Field.ModuleFileStore.Caching
{
    internal class FileEntry : CacheEntry<APP_FileStoreFile>
    {
        public int ContainerID { get; set; }
        public int AssetMasterID { get; set; }
        public int UploadID { get; set; }
        public int? DrawingID { get; set; }
        /// <summary>
        /// The record constructor does not set this field.
        /// </summary>
        public DateTime? LastTouched { get; set; }
        public int FolderType { get; set; }
        public string SearchString { get; set; }
        public string DownloadURL { get; set; }

        public FileEntry() { }

        public FileEntry(APP_FileStoreFile file)
        {
            // DistributionList and VersionSet read ListID, using 0 when it is null; any unlisted
            // folder type throws.
            switch (file.FolderType)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    ContainerID = file.FolderID;
                    break;
                case APP_FileStoreFolderTypeEnum.DistributionList:
                case APP_FileStoreFolderTypeEnum.VersionSet:
                    ContainerID = file.ListID.GetValueOrDefault();
                    break;
                case APP_FileStoreFolderTypeEnum.Undefined:
                    ContainerID = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(APP_FileStoreFile.FolderType));
            }
            AssetMasterID = file.AssetMasterID;
            UploadID = file.UploadID;
            DrawingID = file.DrawingID;
            FolderType = (int)file.FolderType;
            // Null parts join as empty, so "Plan.PDF", null, "North" gives "plan.pdf  north".
            SearchString = (file.Filename + " " + file.Description + " " + file.Caption).ToLower();
            DownloadURL = file.DownloadURL2;
            Data = file;
        }
    }
}
