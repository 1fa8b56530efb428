/*
 * One file in the file store: upload and asset master IDs, name, caption, description, detail,
 * download and thumbnail URLs, size, upload time, folder, optional drawing and list IDs, version
 * and folder type.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreFile
    {
        public int AssetMasterID { get; set; }

        public int UploadID { get; set; }

        public string Filename { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string Detail { get; set; }

        public string DownloadURL2 { get; set; }

        public string ThumbnailURL { get; set; }
        /// <summary>
        /// Size is held twice, as text in SizeString and as the 64-bit FileSize, and nothing here
        /// keeps the two in step.
        /// </summary>
        public string SizeString { get; set; }
        public Int64 FileSize { get; set; }

        public DateTime Uploaded { get; set; }

        public int FolderID { get; set; }

        public int? DrawingID { get; set; }

        public int Version { get; set; }

        public APP_FileStoreFolderTypeEnum FolderType { get; set; }

        public int? ListID { get; set; }
    }
}
