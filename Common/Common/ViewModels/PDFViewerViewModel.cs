using System;
using System.IO;
using System.Threading.Tasks;
using Common.Caching;
using Common.Utilities;

namespace Common.ViewModels
{
    /// <summary>
    /// The view model of a PDFViewerPage: finds the document (a local file, or a URL that is
    /// downloaded through the data cache) and keeps the local file it is shown from.
    /// </summary>
    public class PDFViewerViewModel : ViewModelBase
    {
        private readonly Func<Task<string>> getUrl;
        private string url;
        private string filePath;
        private string errorMessage;
        private bool showOfflineDownloadSuggestion;

        public PDFViewerViewModel(string url, string fileName)
        {
            this.url = url;
            FileName = fileName;
            PageTitle = fileName;
        }

        /// <summary>
        /// For a document whose URL must be asked for first, such as a report.
        /// </summary>
        public PDFViewerViewModel(Func<Task<string>> getUrl, string fileName) : this((string)null, fileName)
        {
            this.getUrl = getUrl;
        }

        public string FileName { get; }

        /// <summary>
        /// The local file shown; null until found.
        /// </summary>
        public string FilePath
        {
            get => filePath;
            private set
            {
                filePath = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the page suggests making the file available offline.
        /// </summary>
        public bool ShowOfflineDownloadSuggestion
        {
            get => showOfflineDownloadSuggestion;
            set
            {
                showOfflineDownloadSuggestion = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler FileChanged;

        /// <summary>
        /// Finds the document and ends with SetFile or SetError.
        /// </summary>
        public virtual async void Update()
        {
            IsBusy = true;
            NoData = FilePath == null;
            SetStatusChanged();
            try
            {
                var source = url;
                if (getUrl != null)
                {
                    source = url = await getUrl();
                }

                if (string.IsNullOrWhiteSpace(source))
                {
                    throw new InvalidOperationException(L.T("No document"));
                }

                SetFile(File.Exists(source) ? source : await Download(source));
            }
            catch (Exception e)
            {
                SetError(e);
            }
        }

        /// <summary>
        /// Shows the local file.
        /// </summary>
        protected void SetFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                SetError(new FileNotFoundException(L.T("The file could not be found."), path));
                return;
            }

            ErrorMessage = null;
            FilePath = path;
            IsBusy = false;
            NoData = false;
            SetStatusChanged();
            FileChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows that the document could not be had.
        /// </summary>
        protected void SetError(Exception exception)
        {
            ErrorMessage = exception?.Message;
            IsBusy = false;
            NoData = FilePath == null;
            NoDataText = L.T("Could not open file");
            NoDataDetail = exception?.Message;
            SetStatusChanged();
        }

        private async Task<string> Download(string source)
        {
            var entry = await DataCache.Instance.GetOrDownload(source);
            var bytes = entry?.GetBytes();
            if (bytes == null)
            {
                throw new IOException(L.T("The file could not be downloaded."));
            }

            var name = string.IsNullOrWhiteSpace(FileName) ? "document.pdf" : FileName;
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }

            var folder = Path.Combine(Path.GetTempPath(), "PDFViewer", Math.Abs(source.GetHashCode()).ToString());
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
