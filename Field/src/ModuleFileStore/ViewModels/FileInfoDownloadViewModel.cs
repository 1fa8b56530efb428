/*
 * Popup view model that makes sure a file store file is available before continuing. Start awaits
 * the shared file cache's GetOrDownload for the file; on success it clears the busy state and
 * raises the succeeded event. Any exception instead shows an error message and relabels the Cancel
 * button to OK, so the popup stays open for the user to close.
 */
using System;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    public class FileInfoDownloadViewModel : ActivityPopupViewModelBase
    {
        public APP_FileStoreFile File;

        public FileInfoDownloadViewModel(APP_FileStoreFile file)
        {
            File = file;
            HeaderLabel = L.T("Preparing file");
            Label = L.T("Please wait...");
            ButtonLabel = L.T("Cancel");
        }

        /// <summary>
        /// Being async void, exceptions cannot reach the caller, so every failure is handled in the
        /// catch block.
        /// </summary>
        public override async void Start()
        {
            IsBusy = true;
            try
            {
                var cache = ProjectCache.Instance.GetFileStoreFileCache();

                await cache.GetOrDownload(File);
                IsBusy = false;
                DispatchSucceededEvent();
            }
            catch (Exception e)
            {
                IsBusy = false;
                ShowErrorMessage(L.T("An error occurred while preparing the file."));
                ButtonLabel = L.T("OK");
            }
        }
    }
}
