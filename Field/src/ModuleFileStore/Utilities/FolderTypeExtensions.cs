/*
 * Classifies folder types and names root folders. Only Files, PublishedFiles and SharedFiles count
 * as file folders. Any type other than PublishedFiles and SharedFiles, including VersionSet, gets
 * the Files root name through the default case.
 */
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.Service;

namespace Field.ModuleFileStore.Utilities
{
    public static class FolderTypeExtensions
    {
        public static bool IsFileFolder(this APP_FileStoreFolderTypeEnum folderType)
        {
            return folderType == APP_FileStoreFolderTypeEnum.Files ||
                   folderType == APP_FileStoreFolderTypeEnum.PublishedFiles ||
                   folderType == APP_FileStoreFolderTypeEnum.SharedFiles;
        }

        public static string GetRootFolderName(this APP_FileStoreFolderTypeEnum folderType)
        {
            switch (folderType)
            {
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                    return L.T("Published files");
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    return L.T("Shared files");
                case APP_FileStoreFolderTypeEnum.Files:
                default:
                    return L.T("Files");
            }
        }
    }
}
