/*
 * Wraps an APP_ActivityItemsForZone payload with its own result, content hash, time stamp and
 * message members, repeating RemoteResponse's members rather than inheriting them.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ResponseAPP_ActivityItemsForZone {

        [DataMember(IsRequired = false)]
        public RemoteResponseExecutionResultEnum Result { get; set; }

        /// <summary>
        /// This is null until set, so a reader should not assume it is filled.
        /// </summary>
        public APP_ActivityItemsForZone Value { get; set; }

        [DataMember(IsRequired = false)]
        public string ContentHash { get; set; }

        /// <summary>
        /// This reads DateTime.MinValue when no time stamp was set.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime TimeStamp { get; set; }

        [DataMember(IsRequired = false)]
        public string Message { get; set; }
    }
}
