/*
 * Holds one property value by master ID and name, as a stored string, a display string and
 * optional date, date-time and list forms.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PropertyValue {

        public int MasterID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// StoredValue and DisplayValue are separate strings, and nothing here derives one from the
        /// other.
        /// </summary>
        public string StoredValue { get; set; }

        public string DisplayValue { get; set; }

        [DataMember(IsRequired = false)]
        public SimpleDate DateValue { get; set; }


        [DataMember(IsRequired = false)]
        public SimpleDateTime DateTimeValue { get; set; }

        [DataMember(IsRequired = false)]
        public List<string> ListSelectionValues { get; set; }


    }
}
