/*
 * Shows a file-store file in the PDF viewer, starting from the file's download URL and name. When
 * online, it asks the file cache in the background for a newer version of the file. If one exists,
 * it swaps File to it and reloads through Update. Update gets the local copy from the cache,
 * downloading it if needed, and passes either the file or the error to the viewer.
 */
using System;
using Common.ViewModels;
using Common.Utilities;
using Field.Caching;
using Field.Service;

namespace Field.ModuleFileStore.ViewModels
{
    class FileStorePDFViewerViewModel : PDFViewerViewModel
    {
        public APP_FileStoreFile File { get; set; }

        public FileStorePDFViewerViewModel(APP_FileStoreFile file) : base(file.DownloadURL2, file.Filename)
        {
            File = file;
            ShowOfflineDownloadSuggestion = true;
            GetNewestFile();
        }

        async void GetNewestFile()
        {
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
                return;

            try
            {
                var cache = ProjectCache.Instance.GetFileStoreFileCache();
                var newestFile = await cache.GetNewestFile(File);
                // A null result means the opened file is current, so nothing is reloaded or
                // tracked.
                if (newestFile != null)
                {
                    File = newestFile;
                    Update();
                    Common.Utilities.Analytics.TrackEvent("File", "Open outdated PDF");
                }
            }
            catch (Exception)
            {
            }
        }

        public override async void Update()
        {
            IsBusy = true;
            try
            {
                var cache = ProjectCache.Instance.GetFileStoreFileCache();
                SetFile(await cache.GetOrDownload(File));
            }
            catch (Exception e)
            {
                SetError(e);
            }
        }
    }
}
