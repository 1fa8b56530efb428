/*
 * Reports the outcome of a remote call as a result code plus an optional content hash, time stamp
 * and message.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class RemoteResponse {
        public RemoteResponseExecutionResultEnum Result { get; set; }

        [DataMember(IsRequired = false)]
        public string ContentHash { get; set; }

        /// <summary>
        /// This is non-nullable, so it reads DateTime.MinValue when no time stamp was set.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime TimeStamp { get; set; }

        [DataMember(IsRequired = false)]
        public string Message { get; set; }
    }
}
