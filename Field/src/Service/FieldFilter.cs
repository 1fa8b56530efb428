/*
 * Holds one filter condition on a field as plain settable properties with no logic of its own, and
 * every member starts at its type default.
 */
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class FieldFilter {

        public FilterOperatorTypeEnum OperatorType { get; set; }

        public FilterModeEnum FilterMode { get; set; }

        public string Value { get; set; }

        public string DisplayValue { get; set; }

        public bool IsRangeOperator { get; set; }

    }
}
