// Stand-in for the Syncfusion SfPdfViewer (not served here): a view that takes a PDF document from a
// stream and keeps it, reports its page count (counted from the page objects) and gives the bytes
// back on SaveDocument. It draws nothing; the display settings are only kept. A host can read the
// loaded document back through SaveDocument.
using System;
using System.IO;
using Syncfusion.Pdf.Parsing;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
                propertyChanged: (b, o, n) => ((SfPdfViewer)b).OnInputFileStreamChanged((Stream)n));

        private byte[] document;

        /// <summary>
        /// Raised when a document has been loaded.
        /// </summary>
        public event EventHandler DocumentLoaded;

        /// <summary>
        /// Setting a stream loads it; setting null unloads.
        /// </summary>
        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }

        /// <summary>
        /// The loaded document's pages; 0 when none is loaded.
        /// </summary>
        public int PageCount { get; private set; }

        public bool EnableFormFilling { get; set; } = true;
        public bool PreserveSignaturePadOrientation { get; set; }
        public bool BookmarkPaneVisible { get; set; }
        public bool IsTextSearchEnabled { get; set; } = true;
        public bool IsTextSelectionEnabled { get; set; } = true;
        public bool EnableScrollHead { get; set; } = true;
        public AnnotationMode AnnotationMode { get; set; }
        public PageViewMode PageViewMode { get; set; }
        public int MaximumZoomPercentage { get; set; } = 400;
        public Toolbar Toolbar { get; set; } = new Toolbar();
        public TextSelectionSettings TextSelectionSettings { get; set; } = new TextSelectionSettings();

        /// <summary>
        /// Reads the whole stream (from its start when it can seek) and raises DocumentLoaded.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (stream.CanSeek)
                stream.Position = 0;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            document = bytes.ToArray();
            PageCount = new PdfFile(document).CountPages();
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The loaded document as a new stream at its start; null when none is loaded.
        /// </summary>
        public Stream SaveDocument()
        {
            return document == null ? null : new MemoryStream(document, false);
        }

        public void Unload()
        {
            document = null;
            PageCount = 0;
        }

        private void OnInputFileStreamChanged(Stream stream)
        {
            if (stream == null)
                Unload();
            else
                LoadDocument(stream);
        }
    }
}
