/*
 * Holds a string key and value pair, shaped like KeyValue but declared as a separate type.
 */
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class KeyValueShared {
        public string Key { get; set; }

        public string Value { get; set; }

    }
}
