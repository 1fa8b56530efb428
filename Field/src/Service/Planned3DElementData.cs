/*
 * Holds a planned 3D element's name with its properties as a list of KeyValue pairs.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class Planned3DElementData {
        public string ElementName { get; set; }
        public List<KeyValue> Properties { get; set; }
    }
}
