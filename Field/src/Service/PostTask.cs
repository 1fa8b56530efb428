/*
 * Carries a task to post: project, title, type, action, locations, responsible role, deadline,
 * description, checklist and inspection plan links, draft state, properties, photos and markups.
 * The class holds data only, and members marked DataMember(IsRequired = false) are declared
 * optional in serialized form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostTask {

        public int ProjectID { get; set; }

        public string Title { get; set; }

        public string Guid { get; set; }

        public int TaskID { get; set; }

        public TaskActionEnum Action { get; set; }

        public int TypeID { get; set; }

        public int CommitLogID { get; set; }

        /// <summary>
        /// This is null until set, and a task can carry several locations, each one a PostLocation.
        /// </summary>
        public List<PostLocation> Locations { get; set; }

        public int ResponsibleRoleID { get; set; }

        /// <summary>
        /// This is nullable, so a task without a deadline holds null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? Deadline { get; set; }

        public int LastRevisionID { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// These nullable role IDs keep an unset value apart from zero, while ResponsibleRoleID
        /// above reads zero when unset.
        /// </summary>
        public int? ModifiedForRoleID { get; set; }

        public int? CreatedForRoleID { get; set; }

        public string ChecklistGuid { get; set; }

        public int ChecklistID { get; set; }

        public int ChecklistTemplateID { get; set; }

        public string ChecklistDataClassItemID { get; set; }

        [DataMember(IsRequired = false)]
        public string ChecklistDataClassItemIDDynamicInstanceID { get; set; }

        public int InspectionPlanTypeID { get; set; }

        public string InspectionPlanItemKey { get; set; }

        [DataMember(IsRequired = false)]
        public int InspectionPlanItemID { get; set; }

        public int WorkDescriptionID { get; set; }

        /// <summary>
        /// SaveAsDraft, DraftRevision and DraftGuid are separate properties, and nothing here ties
        /// the revision or the GUID to the flag.
        /// </summary>
        public bool SaveAsDraft { get; set; }

        public int DraftRevision { get; set; }

        public string DraftGuid { get; set; }

        public int RecentUserRoleID { get; set; }

        public string Placement { get; set; }

        /// <summary>
        /// This flag sits beside Locations, and replacing that list does not set it.
        /// </summary>
        public bool LocationChanged { get; set; }

        public List<PropertyValue> Properties { get; set; }

        /// <summary>
        /// Photos and Markups start null, not empty.
        /// </summary>
        public List<PostTaskPhoto> Photos { get; set; }

        [DataMember(IsRequired = false)]
        public List<DrawingMarkup> Markups { get; set; }

        [DataMember(IsRequired = false)]
        public int MarkupDrawingID { get; set; }

        [DataMember(IsRequired = false)]
        public int UploadID { get; set; }

        [DataMember(IsRequired = false)]
        public int? BuildingPartID { get; set; }

        [DataMember(IsRequired = false)]
        public int? PlanRegistrationID { get; set; }

        [DataMember(IsRequired = false)]
        public int? LinkToTaskID { get; set; }

        [DataMember(IsRequired = false)]
        public bool ArchiveAssociatedObservations { get; set; }

        /// <summary>
        /// This is optional nested checklist data sent along with the task, and it is null unless
        /// assigned.
        /// </summary>
        [DataMember(IsRequired = false)]
        public SendChecklistData SendChecklistData { get; set; }

    }
}
