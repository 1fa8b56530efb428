// Stand-in for the app's isolated store on a phone (Xamarin.Forms keeps e.g. downloaded images there):
// a folder "IsolatedStorage" under the phone's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    /// <summary>
    /// Maps every path into an IsolatedStorage folder under PhoneStorage.DataFolder, recreating
    /// that folder on each access; a path resolving outside it throws UnauthorizedAccessException,
    /// and every call completes synchronously.
    /// </summary>
    public sealed class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        private static string Root
        {
            get
            {
                var root = Path.Combine(PhoneStorage.DataFolder, "IsolatedStorage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)), TimeSpan.Zero));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));

        private static string Full(string path)
        {
            var root = Root;
            var full = Path.GetFullPath(Path.Combine(root, path ?? string.Empty));
            if (!full.StartsWith(root, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException($"{path} is outside the app's isolated store.");
            }

            return full;
        }
    }
}
