/*
 * Defines data shapes with no behaviour: every class here holds only auto-properties and composes
 * with the others by nesting. For example, APP_FreeBimPromotion holds pages, pages hold sections,
 * sections hold features, and APP_ZoneLayer holds zones. No list property has an initializer, so a
 * list that is never assigned is null rather than empty. Value-type properties that are never set
 * hold their defaults, such as 0, false, the enum's zero value or DateTime.MinValue. Some members
 * carry DataMember(IsRequired = false), which a serializer that honors that attribute reads as
 * letting the member be absent from the incoming data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace Field.Service
{
    /// <summary>
    /// Carries a whole file in one object, with all its bytes in memory in FileData, beside
    /// FolderID, FileName and Modified. Modified is a non-nullable DateTime, so if it is never set
    /// it reads as DateTime.MinValue rather than as missing.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileUploadData
    {
        public byte[] FileData { get; set; }
        public int FolderID { get; set; }
        public string FileName { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// Extra properties as int-keyed pairs. As a list it keeps their order and allows the same
        /// Key more than once, which a dictionary would not.
        /// </summary>
        public List<APP_FileUploadProperty> Properties { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileUploadProperty
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Root of a three-level tree in which each page holds Sections and each section holds
    /// Features. An unset page or list at any level is null, so reading
    /// DesignPage.Sections[0].Features needs a null check at each step.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FreeBimPromotion
    {
        public int Version { get; set; }

        public APP_FreeBimPromotionPage DesignPage { get; set; }
        public APP_FreeBimPromotionPage ConstructionPage { get; set; }
        public APP_FreeBimPromotionPage FacilityManagementPage { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FreeBimPromotionFeature
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FreeBimPromotionPage
    {
        public List<APP_FreeBimPromotionSection> Sections { get; set; }
    }

    /// <summary>
    /// RequestedModule and UserRole are enums, so a request that never sets them carries the enum's
    /// zero value. ReceiveNewsletters likewise defaults to false.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FreeBimPromotionRequest
    {
        public APP_FreeBimPromotionRequestModuleEnum RequestedModule { get; set; }

        public string Email { get; set; }
        public string Phone { get; set; }
        public string Message { get; set; }
        public string Language { get; set; }
        public bool ReceiveNewsletters { get; set; }
        public APP_FreeBimPromotionRequestRoleEnum UserRole { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FreeBimPromotionSection
    {
        public string Name { get; set; }
        public List<APP_FreeBimPromotionFeature> Features { get; set; }
    }

    /// <summary>
    /// CanAddUsers is a plain flag stored beside the Users2 list; the class does not check it when
    /// the list is changed.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Group
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<APP_AddressBookUser> Users2 { get; set; }
        public bool CanAddUsers { get; set; }
    }

    /// <summary>
    /// Pairs an APP_Group with a RequiresAdditionalLicense flag, so one object returns both the
    /// group and that flag together.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_GroupAddUserResult
    {
        public APP_Group Group { get; set; }
        public bool RequiresAdditionalLicense { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_LandingData
    {
        public List<APP_ControlPlan> ControlPlans { get; set; }
        /// <summary>
        /// Each tuple pairs one ControlPlanID with a list of item IDs, the same pairing that
        /// ChecklistCompactItem holds in ControlPlanID and ControlPlanItemIDs. Because this is a
        /// list, the same ControlPlanID may appear in more than one tuple.
        /// </summary>
        public List<ControlPlanItemIDsTuple> ControlPlanItemIDs { get; set; }
        public List<APP_FileStoreFile> Files { get; set; }
        public List<APP_BuildingPartLink> BuildingPartLinks { get; set; }
        public List<APP_PropertyGroup> Properties { get; set; }
        public string DRofusURL { get; set; }
        /// <summary>
        /// These counts are independent ints, so the class does not hold ChecklistCompletedCount at
        /// or below ChecklistCount. Values such as 5 and 7 can be stored as they are.
        /// </summary>
        public int TaskCount { get; set; }
        public int ChecklistCount { get; set; }
        public int ChecklistCompletedCount { get; set; }
        public ViewLocation Location { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PostActivityComment
    {
        public int ActivityID { get; set; }
        public string Comment { get; set; }
        public List<APP_ActivityFile> Files { get; set; }
        /// <summary>
        /// AddRoadBlock and RemoveRoadBlock are separate flags, so this class can carry both set
        /// together. Any rule between them, and between them and RoadblockId, is kept outside these
        /// properties.
        /// </summary>
        public bool AddRoadBlock { get; set; }
        public bool RemoveRoadBlock { get; set; }
        /// <summary>
        /// A plain int, so a comment that names no roadblock carries 0 here.
        /// </summary>
        public int RoadblockId { get; set; }
        public bool NotifyManagement { get; set; }
        public bool NotifyNextTeam { get; set; }
        public bool NotifyPreviousTeam { get; set; }
    }

    /// <summary>
    /// Identified both by an int ID and by a string Guid. Guid and BinaryStoreGuid are marked not
    /// required, so input may omit them, and they then stay null.
    /// </summary>
    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PostCaptureItem
    {
        public int ID { get; set; }

        [DataMember(IsRequired = false)]
        public String Guid { get; set; }

        public CaptureTypeEnum Type { get; set; }
        /// <summary>
        /// The image content travels inline as bytes in the same object, so the object's size grows
        /// with each image.
        /// </summary>
        public byte[] ImageBytes { get; set; }
        public SimpleDateTime CreationDate { get; set; }
        [DataMember(IsRequired = false)]
        public string BinaryStoreGuid { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PostCaptureLocationPoint
    {
        public int ID { get; set; }
        public String Guid { get; set; }

        public string Name { get; set; }
        public PostLocation Location { get; set; }
        public List<APP_PostCaptureItem> Items { get; set; }
        /// <summary>
        /// LocationChanged is a flag stored beside Location; the class does not compare the
        /// location against an earlier one to set it.
        /// </summary>
        public bool LocationChanged { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PostControlPlanRegistration
    {
        /// <summary>
        /// Carries both an int ID and a string Guid, as APP_PostCaptureItem and
        /// APP_PostCaptureLocationPoint do.
        /// </summary>
        public int ID { get; set; }
        public String Guid { get; set; }

        public List<int> ItemIDs { get; set; }
        public string Comment { get; set; }
        public List<PostImage> Photos { get; set; }
        public PostLocation Location { get; set; }
        public int ChecklistTemplateID { get; set; }
        public int ChecklistTypeID { get; set; }
        public PostActionEnum LocationAction { get; set; }
        /// <summary>
        /// Optional in input. When it is absent, the int default of 0 is left, so an absent value
        /// and an explicit 0 cannot be told apart here.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ControlPlanID { get; set; }
        /// <summary>
        /// Stored as a string, while the ControlPlans class holds the control plan type as
        /// ControlPlanTypeEnum. Moving a value between them needs a conversion.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ControlPlanType { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ProjectConfiguration
    {
        public ProjectItem Project { get; set; }

        /// <summary>
        /// The UseProjectLanguage flag sits beside two language IDs and a LanguageFile string. The
        /// class stores all of them and does not choose between the two IDs.
        /// </summary>
        public bool UseProjectLanguage { get; set; }
        public string UserLanguageID { get; set; }
        public string LanguageID { get; set; }
        public string LanguageFile { get; set; }
        public List<APP_ZoneLayer> ZoneLayers { get; set; }
        public APP_PropertyWhitelist WhitelistedProperties { get; set; }
        public UserProfileData UserProfileData { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PropertyGroup
    {
        public string Name { get; set; }
        /// <summary>
        /// A list of string key/value pairs rather than a dictionary, so order is kept and a Key
        /// may repeat within one group.
        /// </summary>
        public List<APP_PropertyGroupKeyValue> Properties { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PropertyGroupKeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

	[ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_PropertyWhitelist
	{
		/// <summary>
		/// Property names are stored as plain string lists. Nothing here removes duplicates or
		/// checks the names against any property definition.
		/// </summary>
		public List<string> RoomProperties { get; set; }

		public List<string> ElementProperties { get; set; }

        /// <summary>
        /// The ShowAll flags are separate from the lists, so a list may be filled while its
        /// matching flag is true. The class does not decide which of the two wins.
        /// </summary>
        public bool ShowAllElementProperties { get; set; }
        public bool ShowAllRoomProperties { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ResponsibleDetails
    {
        /// <summary>
        /// The same APP_ResponsibleDetailsUser type is used for top-level Users and for each
        /// group's Users list, so one user's data can appear at both levels.
        /// </summary>
        public List<APP_ResponsibleDetailsGroup> Groups { get; set; }
        public List<APP_ResponsibleDetailsUser> Users { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ResponsibleDetailsGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<APP_ResponsibleDetailsUser> Users { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ResponsibleDetailsUser
    {
        public int SiteUserID { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsResponsible { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Role
    {
        public int RoleID { get; set; }
        /// <summary>
        /// ParentID and RootRoleID are non-nullable, so a role without one carries 0. The nullable
        /// DisciplineID, WorkPackageID and RfiTaskTypeID can instead be null to show that no value
        /// is set.
        /// </summary>
        public int ParentID { get; set; }
        public string WorkPackageName { get; set; }
        public bool AllowCreateTask { get; set; }
        public int? DisciplineID { get; set; }
        public int? WorkPackageID { get; set; }
        public RoleTypeEnum RoleType { get; set; }
        public int RootRoleID { get; set; }
        public string DisplayName { get; set; }
        public string DisplayDetail { get; set; }
        public bool UserOnRole { get; set; }
        public int? RfiTaskTypeID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_RolePropertyDefinitions
    {
        public int RoleID { get; set; }
        /// <summary>
        /// Maps one RoleID to a list of definition master IDs. APP_TaskConfiguration holds a list
        /// of these, so nothing stops one RoleID from appearing in several entries.
        /// </summary>
        public List<int> PropertyDefinitionMasterIDs { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Subordinate
    {
        public APP_Role Role { get; set; }
        /// <summary>
        /// Nullable, so a subordinate with no work description carries null rather than 0.
        /// </summary>
        public int? WorkDescriptionID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Task
    {
        /// <summary>
        /// Bundles four independent parts. Each part is null unless it is set, so a reader cannot
        /// assume any of them is present.
        /// </summary>
        public APP_TaskReport Report { get; set; }
        public TaskCompactItem Item { get; set; }
        public PostTask Task { get; set; }
        public SendChecklistTask SendChecklist { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskConfiguration
    {
        public List<APP_Subordinate> Subordinates { get; set; }
        public List<APP_Role> Roles { get; set; }
        public List<APP_TaskTemplate> Templates { get; set; }
        public List<APP_WorkPackage> WorkPackages { get; set; }
        public List<ViewQuickField> QuickFields { get; set; }
        public List<TaskTypePermissions> TaskTypePermissionsList { get; set; }
        public List<ViewPropertyDefinition> PropertyDefinitions { get; set; }
        /// <summary>
        /// Same element type as the class above; the Rfi in the property name is the only thing
        /// that sets this list apart in this file.
        /// </summary>
        public List<APP_RolePropertyDefinitions> RolePropertyDefinitionsRfi { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskFolder
    {
        public string Name { get; set; }
        public APP_TaskFolderTypeEnum FolderType { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Filters is a list of enum values, so one folder may carry several filter kinds, or none
        /// when the list is empty or null.
        /// </summary>
        public List<FolderFilterKindEnum> Filters { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskFolderResult
    {
        public List<APP_TaskFolder> Folders { get; set; }
        /// <summary>
        /// DraftCount and HasDrafts are stored separately and are not derived from each other. A
        /// DraftCount of 3 with HasDrafts false is representable.
        /// </summary>
        public int DraftCount { get; set; }
        public bool HasDrafts { get; set; }
        public List<APP_CustomTaskFilterFolder> CustomFilterFolders { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskReport
    {
        public string Title { get; set; }
        public string TypeName { get; set; }
        public string IdentificationField { get; set; }
        public int LastRevisionID { get; set; }
        /// <summary>
        /// Images are carried as strings rather than bytes, unlike APP_PostCaptureItem.ImageBytes.
        /// </summary>
        public string Image3D { get; set; }
        public string Image2DNear { get; set; }
        public string Image2DFar { get; set; }
        /// <summary>
        /// The two fixed columns and the two custom-property columns all use
        /// APP_TaskReportProperty, so one renderer can read all four.
        /// </summary>
        public List<APP_TaskReportProperty> ColumnA { get; set; }
        public List<APP_TaskReportProperty> ColumnB { get; set; }
        public List<APP_TaskReportProperty> CustomPropertiesColumnA { get; set; }
        public List<APP_TaskReportProperty> CustomPropertiesColumnB { get; set; }
        public List<APP_TaskReportEntry> Entries { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskReportEntry
    {
        public string Title { get; set; }
        /// <summary>
        /// The date is carried as a preformatted string, so no DateTime parsing or time-zone
        /// handling happens through this class.
        /// </summary>
        public string DateString { get; set; }
        public List<APP_TaskReportEntryLine> Lines { get; set; }
        public List<APP_TaskReportEntryAttachment> Attachments { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskReportEntryAttachment
    {
        public string DataUrl { get; set; }
        public int ID { get; set; }
        public string RemoteFileUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// NewVersionAvailable is a flag next to NewVersionFileURL. The class does not tie the flag
        /// being true to the URL being filled.
        /// </summary>
        public bool NewVersionAvailable { get; set; }
        public string NewVersionFileURL { get; set; }
        /// <summary>
        /// Nullable, so an attachment with no upload ID or creation date carries null rather than 0
        /// or DateTime.MinValue.
        /// </summary>
        public int? FileUploadID { get; set; }
        public DateTime? CreationDate { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskReportEntryLine
    {
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Marks a line as a description line while using the same Key/Value shape as other lines.
        /// </summary>
        public bool IsDescription { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskReportProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public int? ChecklistID { get; set; }
        public int? ChecklistTypeID { get; set; }
        public int? ReflectedChecklistID { get; set; }
        /// <summary>
        /// The colour here is int?, while APP_Zone.Color and ChecklistCompactItem.StatusColor are
        /// uint and ChartColorMapping.Color is a string. A uint above 2147483647 cannot be stored
        /// in this int? without overflow.
        /// </summary>
        public int? Color { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_TaskTemplate
    {
        public int TypeID { get; set; }
        public int ID { get; set; }
        public bool IsRfi { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public bool AllowCreateClose { get; set; }
        public bool IsActive { get; set; }
        public bool HasLocation { get; set; }
        public bool HasInspectionPlan { get; set; }
        public bool HasDeadline { get; set; }
        /// <summary>
        /// DeadlineMinDays is kept apart from its DeadlineMinDaysEnabled flag, so a number such as
        /// 7 can be carried while the flag is false.
        /// </summary>
        public int DeadlineMinDays { get; set; }
        public bool DeadlineMinDaysEnabled { get; set; }
        public string DefaultDescription { get; set; }
        public bool IsLocationRequired { get; set; }
        public bool IsDeadlineRequired { get; set; }
        public bool IsDescriptionRequired { get; set; }
        /// <summary>
        /// These three flags are optional in input and default to false when they are absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsSendChecklist { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsSafetyIssue { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsSafetyObservation { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_UserActivities
    {
        /// <summary>
        /// Activities are split into three separate lists. The class does not stop one item from
        /// appearing in more than one of them.
        /// </summary>
        public List<APP_ActivityItem> ReadyActivityItemsGroup { get; set; }
        public List<APP_ActivityItem> StartedActivityItemsGroup { get; set; }
        public List<APP_ActivityItem> UpcomingActivityItemsGroup { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_VersionSet
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int ID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ViewActivityComment
    {
        public int ID { get; set; }
        public APP_ActivityCommentTypeEnum Type { get; set; }
        public string Content { get; set; }
        public string Username { get; set; }
        public DateTime CreatedTime { get; set; }
        public bool IsOwnComment { get; set; }
        public List<APP_ActivityFile> Files { get; set; }
        /// <summary>
        /// Nullable, so a comment that names no roadblock carries null. RoadblockIsActive is a
        /// separate flag beside it.
        /// </summary>
        public int? ProjectRoadblockID { get; set; }
        public bool RoadblockIsActive { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ViewActivityComments
    {
        /// <summary>
        /// One TimeStamp covers the whole comment list, separate from each comment's own
        /// CreatedTime.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        public List<APP_ViewActivityComment> ActivityComments { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Workflow
    {
        public string Name { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// The link to a work package is held both as this WorkPackageID and by nesting inside
        /// APP_WorkPackage.Workflows. The class does not check that the two agree.
        /// </summary>
        public int WorkPackageID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_WorkPackage
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public List<APP_Workflow> Workflows { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_Zone
    {
        public int ID { get; set; }
        public int AreaID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stored as uint, so it takes values from 0 to 4294967295 but no negative numbers.
        /// </summary>
        public uint Color { get; set; }
        /// <summary>
        /// Coordinates are flat lists of doubles, not point objects. No grouping, count or length
        /// is enforced, and the two lists need not be the same length.
        /// </summary>
        public List<double> WorldCoordinates { get; set; }
        public List<double> MapCoordinates { get; set; }
        public int BuildingBaseID { get; set; }
        public string DrawingExternalID { get; set; }
        public string LevelExternalID { get; set; }
        /// <summary>
        /// A plain int stored beside the nesting in APP_ZoneLayer.Zones. Nothing ties it to the ID
        /// of the layer whose list holds this zone.
        /// </summary>
        public int LayerID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ZoneLayer
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<APP_Zone> Zones { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BasicRequestInfo
    {
        /// <summary>
        /// Groups the device, session and view parts of a request into one object.
        /// </summary>
        public DeviceInfo Client { get; set; }
        public SessionRequest Session { get; set; }

        /// <summary>
        /// Optional in input, so it stays null when the data leaves it out.
        /// </summary>
        [DataMember(IsRequired = false)]
		public ViewRequest View { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ChartColorMapping
    {
        public string Color { get; set; }
        public string Key { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ChecklistCompactItem
    {
        public int ID { get; set; }
        public int TypeID { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// The class keeps both the DateTime and a preformatted string for Modified. The two are
        /// set separately and are not kept in sync here.
        /// </summary>
        public string ModifiedString { get; set; }
        public uint StatusColor { get; set; }
        /// <summary>
        /// Holds both a single Location and a Locations list. Either may be null, and the class
        /// does not require the single value to be in the list.
        /// </summary>
        public LocationCompactItem Location { get; set; }
        public List<LocationCompactItem> Locations { get; set; }
        public int ControlPlanID { get; set; }
        public List<int> ControlPlanItemIDs { get; set; }
        public ChecklistStatusEnum Status { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ChecklistExportSettings
    {
        public bool IncludeTasks { get; set; }
        public bool IncludeTaskAttachments { get; set; }
        public bool IncludeChecklistAttachments { get; set; }
        public bool IncludeHelpTexts { get; set; }
        public bool IncludeLargeImages { get; set; }
        /// <summary>
        /// Optional flags default to false when they are absent from the input. TaskType is not
        /// marked this way.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IncludeHelpDocuments { get; set; }
        [DataMember(IsRequired = false)]
        public bool LegacyMode { get; set; }
        public ChecklistExportChecklistTaskPrintTypeEnum TaskType { get; set; }
        [DataMember(IsRequired = false)]
        public bool InternalSettingToCommunicateToNGPrintApiLargeImagesPrintedAlone { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ControlPlanItemIDsTuple
    {
        public int ControlPlanID { get; set; }
        public List<int> ControlPlanItemIDs { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ControlPlans
    {
        /// <summary>
        /// Holds only the enum value, whose unset default is the enum's zero value.
        /// </summary>
        public ControlPlanTypeEnum ControlPlanType { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DeferredSelection
    {
        public int BuildingBaseID { get; set; }
        public string ExternalID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DeviceInfo
    {
        public string DeviceID { get; set; }
        public string DeviceOS { get; set; }
        public string DevicePlatform { get; set; }
        /// <summary>
        /// LocalTime and UtcTime are both plain DateTime values. This class does not set or check
        /// their Kind, so the offset between them depends on how they are filled.
        /// </summary>
        public DateTime LocalTime { get; set; }
        public DateTime UtcTime { get; set; }
        public string AppVersion { get; set; }
        public string Build { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DomainManagement
    {
        /// <summary>
        /// Nullable, so a domain with no realm carries null.
        /// </summary>
        public int? RealmID { get; set; }
        public string DomainName { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DrawingFileMapping
    {
        public int DrawingID { get; set; }
        public int UploadID { get; set; }
        /// <summary>
        /// Optional in input, with a default of 0 when absent. DrawingID and UploadID have no such
        /// marking.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int MasterID { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DrawingMarkup
    {
        /// <summary>
        /// ID and MasterID are nullable and optional, so a markup that has never been assigned them
        /// can carry null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? ID { get; set; }
        [DataMember(IsRequired = false)]
        public int? MasterID { get; set; }
        /// <summary>
        /// The file master and upload IDs are non-nullable, so an unset value reads as 0.
        /// </summary>
        public int FSFileMasterID { get; set; }
        public int FSFileUploadID { get; set; }
        public BuildMarkupShapeTypeEnum ShapeType { get; set; }
        public List<MarkupCoordinate> Coordinates { get; set; }
        [DataMember(IsRequired = false)]
        public string Label { get; set; }
        /// <summary>
        /// FontSize, ArrowHeadLength and the label and offset coordinates are optional and
        /// nullable, so a markup without them carries null rather than zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double? FontSize { get; set; }
        [DataMember(IsRequired = false)]
        public MarkupCoordinate LabelPosition { get; set; }
        [DataMember(IsRequired = false)]
        public MarkupCoordinate LabelAttachmentPosition { get; set; }
        /// <summary>
        /// Non-nullable, so a markup with no value set here has a line thickness of 0.
        /// </summary>
        public double LineThickness { get; set; }
        [DataMember(IsRequired = false)]
        public double? ArrowHeadLength { get; set; }
        [DataMember(IsRequired = false)]
        public MarkupCoordinate MeasurementOffsetVec { get; set; }
        public bool Published { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DrawingVersionCheck
    {
        public int CurrentDrawingVersion { get; set; }
        public int LatestDrawingVersion { get; set; }
        public int LatestDrawingID { get; set; }
        /// <summary>
        /// HasNewerVersion is stored, not computed. For example, CurrentDrawingVersion 3 and
        /// LatestDrawingVersion 5 can still be sent with HasNewerVersion false.
        /// </summary>
        public bool HasNewerVersion { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class EnterpriseCompany
    {
        public EnterpriseCompanyTypeEnum CompanyType { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class EnumerationItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    [ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class EnumerationItemSafety
    {
        public string Key { get; set; }
        public SeverityEnum SeverityLevel { get; set; }
        /// <summary>
        /// A plain int, so an item with no parent carries 0. SeverityLevel is an enum, so an unset
        /// value is the enum's zero value.
        /// </summary>
        public int ParentID { get; set; }
        public string Value { get; set; }
    }
}
#pragma warning restore CS1591
