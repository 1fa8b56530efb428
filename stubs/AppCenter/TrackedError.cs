// Stand-in for the Microsoft.AppCenter.Crashes package (not served here): one error report kept by
// Crashes.TrackError.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// One error given to Crashes.TrackError, with what came with it.
    /// </summary>
    public class TrackedError
    {
        public TrackedError(Exception exception, DateTime time, string userId, IReadOnlyDictionary<string, string> properties, IReadOnlyList<ErrorAttachmentLog> attachments)
        {
            Exception = exception;
            Time = time;
            UserId = userId;
            Properties = properties;
            Attachments = attachments;
        }

        public Exception Exception { get; }
        public DateTime Time { get; }
        public string UserId { get; }
        public IReadOnlyDictionary<string, string> Properties { get; }
        public IReadOnlyList<ErrorAttachmentLog> Attachments { get; }
    }
}
