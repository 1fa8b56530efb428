/*
 * Describes how one view attribute is sorted, grouped and filtered, using only settable
 * properties. The class applies none of these settings itself.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class FieldSetting {

        public SortTypeEnum SortType { get; set; }

        public int SortOrder { get; set; }

        public bool IsGrouped { get; set; }

        /// <summary>
        /// This is non-nullable, so it reads zero when grouping is configured without setting it.
        /// </summary>
        public int GroupInterval { get; set; }

        public FieldSettingDateGroupEnum DateGroupType { get; set; }

        public bool ShowRowsForGroup { get; set; }

        public FilterModeEnum FilterMode { get; set; }

        public BooleanOperatorEnum FilterOperator { get; set; }

        /// <summary>
        /// This list starts null, not empty, so code that reads the filters must check for null
        /// before iterating.
        /// </summary>
        public List<FieldFilter> FieldFilters { get; set; }

        public ViewAttribute Attribute { get; set; }

        public bool IsUserFilteringDisabled { get; set; }


        public bool IsRemovingDisabled { get; set; }



    }
}
