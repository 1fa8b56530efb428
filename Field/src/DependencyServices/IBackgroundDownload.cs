/*
 * Declares background downloading of a URL to a file path, with success and error-message
 * callbacks and a way to stop downloads.
 */
using Xamarin.Forms;
using System;

namespace Field.DependencyServices
{
    public interface IBackgroundDownload
    {
        void CreateBackgroundDownloadTask(string url, string destinationFilePath, System.Action success, Action<string> error);
        void StopDownloads();
    }
}
