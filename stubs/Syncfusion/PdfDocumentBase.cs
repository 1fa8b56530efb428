// Stand-in for the Syncfusion PDF library (not served here): the base of a PDF document the app saves
// and closes.
using System;
using System.IO;

namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase : IDisposable
    {
        public abstract void Save(Stream stream);

        public abstract void Close(bool completely);

        public void Dispose()
        {
            Close(true);
        }
    }
}
