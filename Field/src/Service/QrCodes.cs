/*
 * Selects QR codes by a type plus lists of unique string IDs and element group IDs, and both lists
 * are null until set.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class QrCodes {
        public QrCodeTypeEnum Type { get; set; }

        public List<string> UniqueStringIDs { get; set; }

        public List<int> ElementGroupIDs { get; set; }
    }
}
