/*
 * Carries one checklist item value to post, with several separate value slots: text, date,
 * date-time, raw bytes, list selections and a safety count, plus file details and metadata. The
 * class stores whichever slots are set and does not check that only one of them is filled.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostChecklistItem {



        [DataMember(IsRequired = false)]
        public int ID { get; set; }

        public string Key { get; set; }



        public string Value { get; set; }

        public SimpleDate DateValue { get; set; }

        public SimpleDateTime DateTimeValue { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// This holds the data type as a raw integer, while DataTypeEnum further down holds it as
        /// an enum. Nothing here keeps the two in step.
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// This is raw inline content and stays null unless it is assigned.
        /// </summary>
        public byte[] Data { get; set; }

        public string Guid { get; set; }

        [DataMember(IsRequired = false)]
        public string Filename { get; set; }

        [DataMember(IsRequired = false)]
        public string Filetype { get; set; }

        [DataMember(IsRequired = false)]
        public List<KeyValueShared> Metadata { get; set; }

        [DataMember(IsRequired = false)]
        public ChecklistItemDataTypeEnum DataTypeEnum { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsDeletedDynamicInstance { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsChanged { get; set; }

        [DataMember(IsRequired = false)]
        public string BinaryStoreGuid { get; set; }

        /// <summary>
        /// This list starts null rather than empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<string> ListSelectionValues { get; set; }

        [DataMember(IsRequired = false)]
        public string DynamicInstanceID { get; set; }

        [DataMember(IsRequired = false)]
        public SafetyCount SafetyCountValue { get; set; }

        /// <summary>
        /// This is nullable, so an absent upload stays distinct from an upload ID of zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? FileUploadID { get; set; }


    }
}
