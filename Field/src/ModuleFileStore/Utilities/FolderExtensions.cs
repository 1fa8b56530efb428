/*
 * Picks a display name for a folder. A null folder takes the fallback type's root name, or Files
 * without a fallback; a folder whose ParentID is null or not positive takes its type's root name;
 * any other folder keeps its own Name.
 */
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.Service;

namespace Field.ModuleFileStore.Utilities
{
    public static class FolderExtensions
    {
        public static string GetName(this APP_FileStoreFolder folder,
            APP_FileStoreFolderTypeEnum? fallbackFolderType = null)
        {
            return folder == null ? fallbackFolderType?.GetRootFolderName() ?? L.T("Files") :
                (folder.ParentID == null || folder.ParentID <= 0) ?  folder.FolderType.GetRootFolderName() : folder.Name;
        }
    }
}
