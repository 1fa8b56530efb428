/*
 * Stores a string key with a string value, both null until assigned.
 */
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class KeyValue {
        public string Key { get; set; }

        public string Value { get; set; }

    }
}
