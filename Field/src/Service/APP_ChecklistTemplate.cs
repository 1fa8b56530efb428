/*
 * A checklist template holding its type and ID, name and prefix, location rules, PDF template URL,
 * items, access, workflow and hold point settings; APP_ChecklistConfiguration.Templates holds a
 * list of these.
 */
using System;
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistTemplate
    {
        public int TypeID { get; set; }
        public int ID { get; set; }
        public TemplateTypeEnum Type { get; set; }
        public string Name { get; set; }

        public string Prefix { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// IsLocationRequired and IsLocationActive are independent bools, and ZoneLayerID is null
        /// when no zone layer is set.
        /// </summary>
        public bool IsLocationRequired { get; set; }
        public bool IsLocationActive { get; set; }
        public LocationLinkTypeEnum LocationLinkType { get; set; }
        public int? ZoneLayerID { get; set; }

        public string ChecklistPdfTemplateUrl { get; set; }

        /// <summary>
        /// Items is the root of a tree of APP_ChecklistTemplateItem, since each item has its own
        /// Children.
        /// </summary>
        public List<APP_ChecklistTemplateItem> Items { get; set; }

        public bool HasWriteChecklistAccess { get; set; }

        public int? WorkflowID { get; set; }

        /// <summary>
        /// Marked IsRequired = false, unlike the other members of this class.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool IsSafetyChecklist { get; set; }
        public bool IsHoldPointsChecklist { get; set; }
        public List<APP_ChecklistHoldPoint> HoldPoints { get; set; }
        public APP_ChecklistTemplate()
        {
        }
    }
}
