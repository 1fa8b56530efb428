/*
 * Exposes FileStoreUtilities lookups as extension methods on APP_FileStoreFile and adds two
 * helpers of its own. One composes a size-and-age detail line; the other chooses between a cached
 * local path and the remote URL for gallery display.
 */
using Common.Caching;
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.Utilities
{
    /// <summary>
    /// Pairs an authenticated download URL with the file's original name.
    /// </summary>
    public class URLRequest
    {
        public string URL;
        public string OriginalFileName;
    }

    public static class FileExtensions
    {
        public static FileType GetFileType(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetFileType(file);
        }

        public static FileClass GetFileClass(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetFileClass(file);
        }

        public static string GetIcon(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetIcon(file);
        }

        public static string GetURL(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURL(file);
        }

        public static URLRequest GetURLRequest(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURLRequest(file);
        }

        public static void UpdateDetail(this APP_FileStoreFile file)
        {
            // Sets file.Detail in place, joining SizeString and the formatted upload-date
            // difference with a middle dot.
            var uploadedDate = Common.Utilities.Utilities.FormatDateDifferenceDetailed(file.Uploaded);
            file.Detail = $"{file.SizeString} · {uploadedDate}";
        }

        public static string GetGalleryItemFilePath(this APP_FileStoreFile file)
        {
            // Files already held in DataCache under DownloadURL2 open from the local copy; all
            // others use the authenticated remote URL from GetURL.
            if (!DataCache.Instance.Contains(file.DownloadURL2))
            {
                return FileStoreUtilities.GetURL(file);
            }

            return DataCache.Instance.GetLocalFilePath(file.DownloadURL2);
        }
    }

}
