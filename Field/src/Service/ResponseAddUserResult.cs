/*
 * Wraps an APP_GroupAddUserResult payload with a result code and an optional content hash, time
 * stamp and message, in the same shape as the other response wrappers.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ResponseAddUserResult {

        [DataMember(IsRequired = false)]
        public RemoteResponseExecutionResultEnum Result { get; set; }

        /// <summary>
        /// This is null until set, so read Result before relying on it.
        /// </summary>
        public APP_GroupAddUserResult Value { get; set; }

        [DataMember(IsRequired = false)]
        public string ContentHash { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime TimeStamp { get; set; }

        [DataMember(IsRequired = false)]
        public string Message { get; set; }
    }
}
