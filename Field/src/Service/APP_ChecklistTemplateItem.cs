/*
 * One entry in a checklist template, holding its key, name, value type, choices, conditions, and
 * PDF and calculation settings; Children nests further entries under it, so a template's Items
 * form a tree.
 */
using System;
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistTemplateItem
    {
        public TemplateItemTypeEnum Type { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string DefaultValue { get; set; }

        public TemplateValueTypeEnum ValueType { get; set; }

        /// <summary>
        /// ListItems holds KeyValueShared pairs and is null on a new instance, as are
        /// DescriptionFiles, ConditionValues and Children.
        /// </summary>
        public List<KeyValueShared> ListItems { get; set; }

        public bool IsRequired { get; set; }

        public List<RemoteDescriptionFile> DescriptionFiles { get; set; }

        /// <summary>
        /// A single ConditionValue and a list of ConditionValues both exist; nothing in this class
        /// decides which one applies.
        /// </summary>
        public string ConditionValue { get; set; }
        public List<string> ConditionValues { get; set; }

        public List<APP_ChecklistTemplateItem> Children { get; set; }

        public string BimPropertyName { get; set; }

        public bool ShowPdfFieldInList { get; set; }

        public APP_AutoFillPDFDataTypeEnum AutoFillPdfFieldDataType { get; set; }
        public APP_AutoFillPDFFieldModeEnum AutoFillPdfFieldMode { get; set; }
        public bool ImageIsRequired { get; set; }

        /// <summary>
        /// HoldPointID is null when no hold point is set; SafetyCategoryID below is nullable too
        /// and is marked IsRequired = false.
        /// </summary>
        public int? HoldPointID { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int? SafetyCategoryID { get; set; }
        public string CalculationExpression { get; set; }
        public APP_ChecklistTemplateItem()
        {
        }
    }
}
