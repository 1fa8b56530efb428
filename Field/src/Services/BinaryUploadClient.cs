/*
 * Builds named RPC commands for uploading file bytes into a slot identified by slotGuid and sends
 * them through the base client. Each command is created by NewCommand with the current version
 * number. Binary data is attached through AddArgument and scalar values through AddArgumentSimple.
 * Upload sends the file in one piece, while UploadPart also passes an offset and a total size with
 * each chunk. Both commands come in a callback form and an awaitable form.
 */
using CalbedexShared;
using CalbedexShared.RPC;
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
namespace Field.Services
{
    public class BinaryUploadClient : BaseClient
    {
        /// <summary>
        /// Stamped into every command that NewCommand builds. It is protected, so a subclass can
        /// set a different version.
        /// </summary>
        protected int _version = 1;
        public BinaryUploadClient(string serviceurl) : base(serviceurl)
        {

        }
        protected CommandBuilder NewCommand(string name)
        {
            return new CommandBuilder(name, _version);
        }
        /// <summary>
        /// Callback form: BeginSendCommandBoxed reports the outcome either to errorhandler, with
        /// the exception and XML, or to callback.
        /// </summary>
        public void BeginUpload(byte[] fileData, string filename, string slotGuid, Action<Exception, XElement> errorhandler, Action callback)
        {
            var builder = NewCommand("Upload")
                          .AddArgument("fileData", fileData)
                          .AddArgumentSimple("filename", filename)
                          .AddArgumentSimple("slotGuid", slotGuid);
            BeginSendCommandBoxed(builder, errorhandler, callback);

        }
        /// <summary>
        /// Sends one chunk. The offset and totalsize values travel with it under the same slotGuid
        /// and filename.
        /// </summary>
        public void BeginUploadPart(byte[] fileData, string filename, string slotGuid, long offset, long totalsize, Action<Exception, XElement> errorhandler, Action callback)
        {
            var builder = NewCommand("UploadPart")
                          .AddArgument("fileData", fileData)
                          .AddArgumentSimple("filename", filename)
                          .AddArgumentSimple("slotGuid", slotGuid)
                          .AddArgumentSimple("offset", offset)
                          .AddArgumentSimple("totalsize", totalsize);
            BeginSendCommandBoxed(builder, errorhandler, callback);

        }
        /// <summary>
        /// Awaitable form of Upload. The XML reply from SendCommandXmlAsync is awaited but not
        /// used, and UploadPartAsync below does the same.
        /// </summary>
        public async Task UploadAsync(byte[] fileData, string filename, string slotGuid)
        {
            await SendCommandXmlAsync(NewCommand("Upload")
                          .AddArgument("fileData", fileData)
                          .AddArgumentSimple("filename", filename)
                          .AddArgumentSimple("slotGuid", slotGuid));

        }
        public async Task UploadPartAsync(byte[] fileData, string filename, string slotGuid, long offset, long totalsize)
        {
            await SendCommandXmlAsync(NewCommand("UploadPart")
                          .AddArgument("fileData", fileData)
                          .AddArgumentSimple("filename", filename)
                          .AddArgumentSimple("slotGuid", slotGuid)
                          .AddArgumentSimple("offset", offset)
                          .AddArgumentSimple("totalsize", totalsize));

        }
    }
}
