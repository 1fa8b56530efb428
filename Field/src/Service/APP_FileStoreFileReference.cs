/*
 * Refers to one stored file by UploadID and AssetMasterID, without the rest of its details.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreFileReference
    {
        public int UploadID { get; set; }

        public int AssetMasterID { get; set; }
        public APP_FileStoreFileReference()
        {
        }
    }
}
