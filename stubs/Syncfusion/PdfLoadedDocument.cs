// Stand-in for the Syncfusion PDF library (not served here): a PDF read from a stream, whose form
// fields the app fills in and reads, and which it saves to a stream. Saving writes the original bytes
// followed by an incremental update with the changed objects. Encrypted documents are refused.
using System;
using System.IO;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : PdfDocumentBase
    {
        private PdfFile file;
        private PdfLoadedForm form;

        /// <summary>
        /// Reads the whole stream, from its start when it can seek; the stream stays open.
        /// </summary>
        public PdfLoadedDocument(Stream file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            if (file.CanSeek)
                file.Position = 0;
            var bytes = new MemoryStream();
            file.CopyTo(bytes);
            this.file = new PdfFile(bytes.ToArray());
            if (this.file.IsEncrypted)
                throw new NotSupportedException("Encrypted PDF documents are not read by this stand-in.");
        }

        /// <summary>
        /// The document's form; without an AcroForm it has no fields.
        /// </summary>
        public PdfLoadedForm Form => form ??= new PdfLoadedForm(Open());

        public override void Save(Stream stream)
        {
            var current = Open();
            form?.Apply();
            var bytes = current.Save();
            stream.Write(bytes, 0, bytes.Length);
        }

        public override void Close(bool completely)
        {
            file = null;
            form = null;
        }

        private PdfFile Open()
        {
            return file ?? throw new ObjectDisposedException(nameof(PdfLoadedDocument));
        }
    }
}
