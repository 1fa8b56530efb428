// Stand-in for the Microsoft.AppCenter.Crashes package (not served here): a file attached to an error
// report.
using System.Text;

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(byte[] data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public byte[] Data { get; }
        public string FileName { get; }
        public string ContentType { get; }

        /// <summary>
        /// The text as UTF-8, of type text/plain.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(Data);

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog(Encoding.UTF8.GetBytes(text ?? string.Empty), fileName, "text/plain");
        }
    }
}
