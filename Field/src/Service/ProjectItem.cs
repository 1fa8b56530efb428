/*
 * Describes one project in full: identity, number, language, creation date, payment agreement,
 * enabled modules, feature switches, service base URL, end date, trial state and capture access
 * levels. The class holds data only. Its many boolean switches each default to false, and members
 * marked DataMember(IsRequired = false) are declared optional in serialized form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ProjectItem {

        public int ID { get; set; }

        public int SiteRightsID { get; set; }

        public string Name { get; set; }

        public string ProjectNumber { get; set; }

        public string LanguageID { get; set; }

        public bool DRofusActive { get; set; }

        /// <summary>
        /// This is non-nullable, so it reads DateTime.MinValue when unset, unlike EndDate below,
        /// which is null when absent.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// This settings object sits beside the DRofusActive flag, and nothing here ties the two
        /// together.
        /// </summary>
        public ViewDRofusSettings DRofusSettings { get; set; }

        public int PaymentAgreementID { get; set; }

        public bool Blocked { get; set; }

        public bool HasModuleFreeBim { get; set; }

        /// <summary>
        /// This list is null until set rather than empty, and the feature booleans below are
        /// separate properties that are not derived from it.
        /// </summary>
        public List<CalbedexFieldModuleEnum> Modules { get; set; }

        public bool IsFavorited { get; set; }

        public int SiteUserID { get; set; }

        public bool HasTango { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasTasks { get; set; }

        public bool DistributionListsEnabled { get; set; }

        public bool VersionSetsEnabled { get; set; }

        public bool PublishedFilesEnabled { get; set; }

        public bool FilesEnabled { get; set; }

        [DataMember(IsRequired = false)]
        public bool SharedFilesEnabled { get; set; }

        [DataMember(IsRequired = false)]
        public bool CanCreateChecklists { get; set; }

        public bool CanCreateTasks { get; set; }

        public bool MapRegistrationsEnabled { get; set; }

        public bool IsInfrastructure { get; set; }

        public bool PhoneRequired { get; set; }

        public bool EnableLocationPlacement { get; set; }

        public bool ApprovalFlowEnabled { get; set; }

        public bool FormsEnabled { get; set; }

        /// <summary>
        /// This is held as a plain string, and nothing here checks its form.
        /// </summary>
        public string ServiceBaseUrl { get; set; }

        public DateTime? EndDate { get; set; }

        public bool IsTrial { get; set; }

        /// <summary>
        /// Both capture access levels share one enum type, and each reads that enum's zero value
        /// when unset.
        /// </summary>
        public APP_CaptureAccessLevelEnum Capture360AccessLevel { get; set; }

        public APP_CaptureAccessLevelEnum CapturePhotoAlbumAccessLevel { get; set; }

        public bool TestPlansEnabled { get; set; }

        public bool InspectionPlansEnabled { get; set; }

        [DataMember(IsRequired = false)]
        public bool PlanningEnabled { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsConstructionManagement { get; set; }

        [DataMember(IsRequired = false)]
        public bool EnableRepetitionFieldAttachmentPhotoAndDocument { get; set; }

        [DataMember(IsRequired = false)]
        public bool EnableRepetitionFieldAttachmentTask { get; set; }

        [DataMember(IsRequired = false)]
        public bool EnableRepetitionFieldComment { get; set; }


    }
}
