/*
 * Names an export selection type with an optional type ID, and TypeID is nullable so that null
 * stays distinct from zero.
 */
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class HandoverFieldExport {

        public HandoverFieldExportSelectionTypeEnum Type { get; set; }

        public int? TypeID { get; set; }
    }
}
