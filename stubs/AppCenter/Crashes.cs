// Stand-in for the Microsoft.AppCenter.Crashes package (not served here): error reports. They are
// kept in memory, in Reports, and sent nowhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static readonly List<TrackedError> reports = new List<TrackedError>();

        /// <summary>
        /// The errors tracked so far, oldest first.
        /// </summary>
        public static IReadOnlyList<TrackedError> Reports
        {
            get
            {
                lock (reports)
                    return reports.ToArray();
            }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var report = new TrackedError(exception, DateTime.UtcNow, AppCenter.UserId,
                new Dictionary<string, string>(properties ?? new Dictionary<string, string>()),
                (attachments ?? new ErrorAttachmentLog[0]).Where(a => a != null).ToArray());
            lock (reports)
                reports.Add(report);
        }
    }
}
