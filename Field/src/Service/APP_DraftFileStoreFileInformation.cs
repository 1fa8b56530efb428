/*
 * File store details kept with a draft: upload ID, file name, DownloadURL2 and thumbnail URL,
 * using the same names as APP_FileStoreFile.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DraftFileStoreFileInformation
    {
        public int UploadID { get; set; }

        public string Filename { get; set; }

        public string DownloadURL2 { get; set; }

        public string ThumbnailURL { get; set; }

        public APP_DraftFileStoreFileInformation()
        {
        }
    }
}
