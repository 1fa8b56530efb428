/*
 * Plain data-transfer classes with auto-properties and no logic carry project data between the
 * service and the app. A checklist gathers most of the others: it holds a location, first and last
 * commit log entries, value items, tasks, a plan report identity, hold-point data,
 * reflected-checklist data and task folders. The plan report identity nests a header, then
 * sub-headers, then items. Property definitions form a tree through their own Children list. The
 * request class collects the many optional filters a view query can carry. Nothing keeps related
 * members consistent, so any code that writes one value of a pair must set the other itself.
 */
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Field.Service
{
    /// <summary>
    /// One commit log entry. The sortable DateTime and the preformatted DisplayDate are independent
    /// properties, so code that changes one must update the other itself.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewCommitLog
    {
        public int ID { get; set; }
        public string UserGuid { get; set; }
        public string UserDisplayName { get; set; }
        public string DisplayDate { get; set; }
        public DateTime DateTime { get; set; }
    }
    /// <summary>
    /// Connection and report settings, all held as plain strings. The room trio (report ID, field,
    /// URL) and the article trio are parallel, and nothing here validates or links them.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewDRofusSettings
    {
        public string ReportServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ProjectID { get; set; }  // renamed from Project in order to prevent naming conflict with the "Project" class
        public string Server { get; set; }
        public string Database { get; set; }
        public string RoomReportID { get; set; }
        public string RoomField { get; set; }
        public string ArticleReportID { get; set; }
        public string ArticleField { get; set; }
        public string RoomReportURL { get; set; }
        public string ArticleReportURL { get; set; }
    }
    /// <summary>
    /// Where an item sits: building, level, drawing, room, zone, grid intersection, BIM element,
    /// map point and 3D camera, plus cached image paths at normal and high resolution.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewLocation
    {
        /// <summary>
        /// The latest calculated, displayed and LocationZones lists are three separate
        /// zone-layer/zone lists. Each is filled on its own, and none is derived from another here.
        /// </summary>
        public List<ZoneLayerAndZone> LatestCalculatedZoneLayersAndZones { get; set; }
        public List<ZoneLayerAndZone> DisplayedZoneLayersAndZones { get; set; }
        public List<KVPairStringString> ChecklistBimProperties { get; set; }
        public int ID { get; set; }
        public int CommitLogID { get; set; }
        /// <summary>
        /// Null means no source location is set, which is distinct from an ID of zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? ClonedFromAsset2DCommentLocationID { get; set; }
        public int? CaptureItemID { get; set; }
        public String BuildingName { get; set; }
        public String LevelName { get; set; }
        public int? DrawingID { get; set; }
        public String DrawingName { get; set; }
        public String RoomName { get; set; }
        public List<ViewRoomParameter> RoomParameters { get; set; }
        public String GridIntersection { get; set; }
        public String ZoneName { get; set; }
        public String ZoneNameFromLatestTemplate { get; set; }
        public List<ZoneLayerAndZone> LocationZones { get; set; }
        public String ElementName { get; set; }
        public String ElementCategory { get; set; }
        /// <summary>
        /// Each image has a normal path and a HighRes path. These are separate strings, and either
        /// may be null.
        /// </summary>
        public String Image2DCachePathClose { get; set; }
        public String Image2DCachePathFar { get; set; }
        public String Image3DCachePath { get; set; }
        public String Image2DCachePathCloseHighRes { get; set; }
        public String Image2DCachePathFarHighRes { get; set; }
        public String Image3DCachePathHighRes { get; set; }
        /// <summary>
        /// The far and close 2D images each carry four values U, V, W and H. As non-nullable
        /// doubles they read 0 when unset, so zero cannot be told apart from missing, unlike the
        /// nullable map and 3D values below.
        /// </summary>
        public double Image2DFarU { get; set; }
        public double Image2DFarV { get; set; }
        public double Image2DFarW { get; set; }
        public double Image2DFarH { get; set; }
        public double Image2DCloseU { get; set; }
        public double Image2DCloseV { get; set; }
        public double Image2DCloseW { get; set; }
        public double Image2DCloseH { get; set; }
        public double View2Rotation { get; set; }
        public int LocationTypeID { get; set; }
        public int BuildingBaseID { get; set; }
        public int BuildingID { get; set; }
        public String DrawingExternalID { get; set; }
        public String LevelExternalID { get; set; }
        public String RoomExternalID { get; set; }
        /// <summary>
        /// Nullable coordinates: null means no value, so a point placed at 0 can still be told
        /// apart from one with no map position.
        /// </summary>
        public double? MapU { get; set; }
        public double? MapV { get; set; }
        public double ZoomLevel { get; set; }
        /// <summary>
        /// The view, direction and target points are each stored as three separate nullable
        /// components. Nothing ensures that all three components of a point are set together.
        /// </summary>
        public double? View3X { get; set; }
        public double? View3Y { get; set; }
        public double? View3Z { get; set; }
        public double? Dir3X { get; set; }
        public double? Dir3Y { get; set; }
        public double? Dir3Z { get; set; }
        public double? Target3X { get; set; }
        public double? Target3Y { get; set; }
        public double? Target3Z { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public String ModuleText { get; set; }
        public String LocationText { get; set; }
        /// <summary>
        /// A List property defaults to null rather than empty, so readers should check for null
        /// before iterating.
        /// </summary>
        public List<string> PeeledUniqueIDs { get; set; }
        [DataMember(IsRequired = false)]
        public List<ViewBIMElement> ViewBIMElements { get; set; }
        /// <summary>
        /// A flat list of doubles with no grouping enforced. How many values make up one plane is
        /// left to the code that reads it.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<double> ClippingPlaneData { get; set; }

        /// <summary>
        /// HasClick2 is not derived from Click2U and Click2V, so any writer must keep the flag and
        /// the coordinates consistent.
        /// </summary>
        public bool HasClick2 { get; set; }

        public double? Click2U { get; set; }
        public double? Click2V { get; set; }

        /// <summary>
        /// The click point in 3D; each component is nullable, like the 2D click.
        /// </summary>
        public double? Click3X { get; set; }
        public double? Click3Y { get; set; }
        public double? Click3Z { get; set; }

        public double? Image3DYFov { get; set; }
        public int AssetUploadID { get; set; }
        /// <summary>
        /// When this member is absent, the enum keeps its default, which is the value 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public BuildingConstructionTypeEnum ConstructionType { get; set; }
    }
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewWorkDescription
    {
        public string Name { get; set; }
        public string NumberField { get; set; }
        public int ID { get; set; }
    }
    /// <summary>
    /// Task names, recipients and front-page template items are independent lists. No index
    /// correspondence between them is enforced.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewTaskReminder
    {
        public List<string> TaskNames { get; set; }
        public List<RecipientUser> Recipients { get; set; }
        public List<FrontPageTemplateItem> FrontPageTemplateItems { get; set; }
    }
    /// <summary>
    /// The saved layout of one view: its columns, field settings, chart settings and three enum
    /// modes.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewSettings
    {
        public int ViewId { get; set; }
        public List<ViewColumn> ViewColumns { get; set; }
        public List<FieldSetting> FieldSettings { get; set; }
        public ViewChartSettings ChartSettings { get; set; }
        public ViewDisplayModeEnum DisplayMode { get; set; }
        public ViewTypeEnum ViewType { get; set; }
        public ViewContentTypeEnum ViewContentType { get; set; }
    }

    /// <summary>
    /// SortOrder gives the column position. Width is nullable, so null means no width was stored,
    /// rather than a width of 0.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewColumn
    {
        public ViewAttribute Attribute { get; set; }
        public int SortOrder { get; set; }
        public int? Width { get; set; }
    }
    /// <summary>
    /// Query parameters for fetching a view. Most members are optional and keep their defaults (0,
    /// false or null) unless set.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewRequest
    {
        public int ProjectID { get; set; }
        public int AgreementID { get; set; }
        public int ViewID { get; set; }
        /// <summary>
        /// This is the only constructor and it sets nothing. A new request therefore starts with
        /// ProjectID, AgreementID and ViewID at 0 and every reference member null.
        /// </summary>
        public ViewRequest() { }
        public ObjectTypeFieldEnum ObjectType { get; set; }
        public DeferredSelection Drawing { get; set; }
        public DeferredSelection Level { get; set; }
        public int BuildingID { get; set; }
        public int BuildingBaseID { get; set; }
        public String DrawingExternalID { get; set; }
        public bool WithoutCaching { get; set; }
        public int? CheckListTypeID { get; set; } // only needed when ObjectType = Forms
        public Forms Forms { get; set; }
        public CalbedexFieldModuleEnum Module { get; set; }
        public CaptureTypeEnum CaptureType { get; set; } // only needed when Module = Capture
        public Tasks Tasks { get; set; }
        /// <summary>
        /// Optional in the data contract, like the other members flagged the same way below.
        /// </summary>
        [DataMember(IsRequired = false)]
        public FieldInsight FieldInsight { get; set; }
        // Which panel that the request come from (progressangle, safetyangle, qualityangle) (not included in GetResponse)
        [DataMember(IsRequired = false)]
        public SafetyDashboard SafetyDashboard { get; set; }
        public ControlPlans Plans { get; set; }
        public Photos Photos { get; set; }
        public QrCodes QrCodes { get; set; }
        public bool GetChecklistTypeSetting { get; set; }
        public EnterpriseCompany Companies { get; set; }
        public bool ShowDiscontinuedWorkTypes { get; set; }
        public bool FilterDefaultViewSettings { get; set; }
        public bool PrimeWithDefaultLocationFilters { get; set; }
        public string BimElementUniqueID { get; set; }
        public bool InLocation { get; set; }
        public bool IsInfrastructure { get; set; }
        /// <summary>
        /// ContractID is nullable, so null and 0 are distinct. FolderID is a plain int and reads 0
        /// when unset.
        /// </summary>
        public int? ContractID { get; set; }
        public int FolderID { get; set; }                // FolderID for regular document rooms
        public bool PublishedArea { get; set; }
        public bool SharedFiles { get; set; }
        // GENERIC Parameters
        public int? DistributionListID { get; set; }
        public int? VersionSetID { get; set; }
        public int? BoxPrintJobID { get; set; }
        [DataMember(IsRequired = false)]
        public int? FileDeliveryGroupID { get; set; }
        public int? PackageID { get; set; }
        public bool OnReviewPackgeFileComment { get; set; }
        public int? PackageGroupID { get; set; }
        public int? ApprovalFlowID { get; set; }
        public bool AddFileFoldersToView { get; set; }
        public bool OnlyDistributable { get; set; }
        public bool ArchivedApprovalInstances { get; set; }
        /// <summary>
        /// These nullable flags have three states (null, true, false). A check such as == true
        /// treats null the same as false.
        /// </summary>
        public bool? PublishedDistributionLists { get; set; }
        public bool? SharedDistributionLists { get; set; }
        /// <summary>
        /// Declared as int?, so null and values other than 1 or 2 are not rejected here.
        /// </summary>
        public int? FileApproval { get; set; }          // Used in FilesPageV2 to get folders on "approval to approve" if value is 1 and "to be an approver" if value is 2
        public bool? AuthorizationBit { get; set; }
        public bool openedFromTender { get; set; }
        public int? TenderID { get; set; }
        public bool isTenderBidderPage { get; set; }
        public int? TenderBidderID { get; set; }
        public String LocationZoneName { get; set; }
        public bool UseProjectLanguage { get; set; }
        /// <summary>
        /// These four flags read false when unset.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool ExcludeCADModels { get; set; }
        [DataMember(IsRequired = false)]
        public bool OnlyPDFFileType { get; set; }
        [DataMember(IsRequired = false)]
        public bool ExcludeFilesOnBuilding { get; set; }
        [DataMember(IsRequired = false)]
        public bool ExcludeDocuments { get; set; }
        [DataMember(IsRequired = false)]
        public HandoverFieldExport FieldExport { get; set; }
        public int? CaptureGroupID { get; set; }
        [DataMember(IsRequired = false)]
        public DomainManagement DomainManagement { get; set; }
        [DataMember(IsRequired = false)]
        public SoldUnitPortalFilter SoldUnitPortalFilter { get; set; }
    }
    /// <summary>
    /// A checklist with everything shown alongside it: items, tasks, location, first and last
    /// commit log entries, plan identity, hold-point data, reflected-checklist data and plan task
    /// folders.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewChecklist
    {
        public ViewChecklist() { }
        public int ID { get; set; }
        /// <summary>
        /// Guid is held as a string, so its format is not checked here.
        /// </summary>
        public string Guid { get; set; }
        public int CommitLogID { get; set; }
        public string IdentificationField { get; set; }
        public string TypeName { get; set; }              // checklisttype.name e.g. "DEVIATION", "CUSTOMER_DEVIATION" Renamed from Title
        public bool Closed { get; set; }
        public bool IsReflectedChecklist { get; set; }
        public bool AttachedOrReflectedChecklistPlanIsActive { get; set; }
        /// <summary>
        /// Stored as a plain int, so values outside the listed codes are not rejected.
        /// </summary>
        public int AttachedOrReflectedChecklistPlanType { get; set; }    // 0 == None, not an attached or reflected checklist
                                                                         // 1 == NewStyleAttached
                                                                         // 2 == NewStyleReflected
                                                                         // 99 == OldStyleAttachedToChecklist (not supported in the new mobile controlplan execution mode)
        public int TemplateID { get; set; }
        public int TypeID { get; set; }
        public int ContractID { get; set; }
        public int DisciplineID { get; set; }
        public int ControlPlanID { get; set; }
        public int ControlPlanItemID { get; set; }
        public ViewPlanReportIdent PlanIdent { get; set; }
        public List<ViewChecklistItem> ValueItems { get; set; }
        public List<ViewChecklistTask> Tasks { get; set; }
        public ViewLocation Location { get; set; }
        public ViewCommitLog LogFirst { get; set; }
        public ViewCommitLog LogLast { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Approved and CanApprove are independent flags; neither implies the other here.
        /// </summary>
        public bool Approved { get; set; }
        public bool CanApprove { get; set; }
        [DataMember(IsRequired = false)]
        public int? ManagedByCommentID { get; set; }
        [DataMember(IsRequired = false)]
        public ViewChecklistHoldPointData ViewHoldPointData { get; set; }
        public bool DisplayGridlines { get; set; }
        public LocationLinkTypeEnum LocationLinkType { get; set; }
        public int? ZoneLayerID { get; set; }   // Used when creating a new location in Field Insight - Zone Layer Name on the Checklist
        /// <summary>
        /// Latest-template counterpart of ZoneLayerID, in the same way as ZoneName and
        /// ZoneNameFromLatestTemplate on the location. The two IDs are set separately.
        /// </summary>
        public int? ZoneLayerIDForLatestTemplate { get; set; }
        public ViewReflectedChecklistData ReflectedChecklistData { get; set; }
        public List<ViewPlanRegistrationTaskFolder> PlanRegistrationTaskFolders { get; set; }
    }

    /// <summary>
    /// Hold-point fields, all marked not required. The current holder is given by ID, role ID and
    /// name, which are kept as separate values with no check that they match.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewChecklistHoldPointData
    {
        [DataMember(IsRequired = false)]
        public string HoldPointReturnBy { get; set; }
        [DataMember(IsRequired = false)]
        public String HoldPointReturnDescription { get; set; }
        [DataMember(IsRequired = false)]
        public String HoldPointWorkPackage { get; set; }
        [DataMember(IsRequired = false)]
        public int? HoldPointCurrentRoleID { get; set; }
        [DataMember(IsRequired = false)]
        public int? HoldPointCurrentID { get; set; }
        [DataMember(IsRequired = false)]
        public string HoldPointCurrentName { get; set; }
    }

    /// <summary>
    /// One task shown on a checklist, linked back to it through ChecklistID.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewChecklistTask
    {
        public int TaskID { get; set; }
        public string Key { get; set; }
        public string IdentificationField { get; set; }
        public int FillColor { get; set; }
        public string Title { get; set; }
        public int ChecklistID { get; set; }
        public int StatusID { get; set; }
        public bool HasAttachments { get; set; }
        public string DynamicInstanceID { get; set; }
    }

    /// <summary>
    /// One property definition. Children holds nested definitions of the same type, so the
    /// definitions form a tree, and each level may be null or empty.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPropertyDefinition
    {
        public int ID { get; set; }
        /// <summary>
        /// MasterID and ParentMasterID are plain ints, so an unset parent reads as 0.
        /// </summary>
        public int MasterID { get; set; }
        public int ParentMasterID { get; set; }
        public int CommitLogID { get; set; }
        public int ProjectTemplateID { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsActive { get; set; }
        public PropertyTypeEnum ValueType { get; set; }
        public PropertyUsageEnum Usage { get; set; }
        public string ValueDefinition { get; set; }
        public int Order { get; set; }
        public int? TypeID { get; set; }
        public int? TenderID { get; set; }
        public string LegacyID { get; set; }
        public string MatchName { get; set; }
        /// <summary>
        /// EnumListItems and EnumListItemsSafety are separate lists, and the safety list is
        /// optional in the contract.
        /// </summary>
        public List<EnumerationItem> EnumListItems { get; set; }
        [DataMember(IsRequired = false)]
        public List<EnumerationItemSafety> EnumListItemsSafety { get; set; }
        public string DefaultValue { get; set; }
        public int ColumnInCOBie { get; set; }
        public string NameInCOBie { get; set; }
        /// <summary>
        /// IsRequired, IsRequiredOnClose and isRequiredAtHandover are independent flags; none of
        /// them implies another.
        /// </summary>
        public bool IsRequired { get; set; }
        public bool IsRequiredOnClose { get; set; }
        public bool SummationEnabled { get; set; }
        public bool ContainsCorruptData { get; set; }
        public TenderPropertyTypeEnum TenderType { get; set; }
        public bool IsSelected { get; set; }
        public string Description { get; set; }  // Empty for all properties except those that have register.Datatype == 10 "Yes/No with comment". Those properties need their Description to display as inactive property field input in GetAssetList.
        public List<RemoteDescriptionFile> DescriptionFiles { get; set; }
        public bool isRequiredAtHandover { get; set; }
        public int ColumnWidth { get; set; }
        public bool ShowInList { get; set; } // Show or hide metadata in filelist
        public bool IsHardcoded { get; set; }
        public bool CanBeDeleted { get; set; }
        public bool IsSystemProperty { get; set; }
        /// <summary>
        /// The drawing, document and model flags are each false unless set.
        /// </summary>
        public bool EnabledOnDrawings { get; set; }
        public bool EnabledOnDocuments { get; set; }
        public bool EnabledOnModels { get; set; }
        public List<String> ConditionValues { get; set; }
        public List<ViewPropertyDefinition> Children { get; set; }
        /// <summary>
        /// An empty constructor, so Children and every other list start null, not empty.
        /// </summary>
        public ViewPropertyDefinition() { }
    }
    /// <summary>
    /// Nullable IDs let a quick field leave its contract, discipline, work type or site user unset.
    /// IsProjectSpecific is a separate flag.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewQuickField
    {
        public int? ContractID { get; set; }
        public int? DisciplineID { get; set; }
        public int ID { get; set; }
        public int? WorkTypeID { get; set; }
        public int? SiteUserID { get; set; }
        public bool IsProjectSpecific { get; set; }
        public string WorkType { get; set; }
        public string Subject { get; set; }
    }
    /// <summary>
    /// One value on a checklist. Value, DateValue, DateTimeValue, ListSelectionValues and
    /// SafetyCountValue are separate value slots that exist side by side.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewChecklistItem
    {
        [DataMember(IsRequired = false)]
        public int ID { get; set; }
        public int? ChecklistItemWeatherID { get; set; }
        public int CommitLogID { get; set; }

        /// <summary>
        /// DataType is the raw int and DataTypeEnum is its enum form. Both are stored, and nothing
        /// here keeps them equal.
        /// </summary>
        public int DataType { get; set; }
        public ChecklistItemDataTypeEnum DataTypeEnum { get; set; }

        public string Key { get; set; }
        public string Value { get; set; }
        public string PreviewValue { get; set; }
        public string Comment { get; set; }
        public string ChangelogText { get; set; }
        public string Guid { get; set; } // Also Save This

        /// <summary>
        /// A nullable creation time, kept beside CreationDisplayDate, which is a separately set
        /// display string.
        /// </summary>
        public DateTime? CreationDate { get; set; } // Also Save This
        public string CreationDisplayDate { get; set; }

        public string FileName { get; set; }
        public SimpleDate DateValue { get; set; }
        public SimpleDateTime DateTimeValue { get; set; }

        public List<KeyValueShared> ListSelectionValues { get; set; }

        public string DynamicInstanceID { get; set; }
        public string RemoteUrl { get; set; }

        public bool HasAttachedChecklist { get; set; }

        public SafetyCount SafetyCountValue { get; set; }

        public int? FileUploadID { get; set; }

        /// <summary>
        /// NewVersionAvailable is not derived from NewVersionFileUrl; each is set on its own.
        /// </summary>
        public string NewVersionFileUrl { get; set; }

        public bool NewVersionAvailable { get; set; }
    }

    /// <summary>
    /// One zone layer with its zone name, as used in the three zone lists on the location.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ZoneLayerAndZone
    {
        public int ZoneLayerID { get; set; }
        public string ZoneLayerName { get; set; }
        public string ZoneName { get; set; }
    }

    /// <summary>
    /// Value is a string, and its unit is kept separately in UnitType and Unit.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewRoomParameter
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public string UnitType { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// Details of a reflected plan. SelectedControlPlanItemIDs lists the chosen plan items by ID.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewReflectedChecklistData
    {
        public int ControlPlanID { get; set; }
        public int WorkflowID { get; set; }
        public int ReflectedChecklistPlanType { get; set; }
        public string ControlPlanName { get; set; }
        public int LatestReflectedChecklistTemplateID { get; set; }
        public List<int> SelectedControlPlanItemIDs { get; set; }
    }

    /// <summary>
    /// A named folder of plan registration tasks, tagged with FolderFilterKind.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanRegistrationTaskFolder
    {
        public int PlanRegistrationID { get; set; }
        public string FolderName { get; set; }
        public FolderFilterKindEnum FolderFilterKind { get; set; }
        public List<ViewPlanRegistrationTask> Tasks { get; set; }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanRegistrationTask
    {
        public int TaskID { get; set; }
        public string IdentificationField { get; set; }
        public string CommentTypeName { get; set; }
    }

    /// <summary>
    /// Report structure nests as ident, then header, then sub-headers, then items. Each level holds
    /// the next one as a single object or as a list.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanReportHeader
    {
        public string Name { get; set; }
        public List<ViewPlanReportSubHeader> SubHeaders { get; set; }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanReportIdent
    {
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public ViewPlanReportHeader Header { get; set; }
    }

    /// <summary>
    /// Each item carries its header and sub-header names as text. These repeat the names of the
    /// levels above rather than linking to them.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanReportItem
    {
        public int ID { get; set; }
        public bool IsDeleted { get; set; }
        public string Header { get; set; }
        public string SubHeader { get; set; }
        public string DisplayTitle { get; set; }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ViewPlanReportSubHeader
    {
        public string Name { get; set; }
        public List<ViewPlanReportItem> ViewPlanItems { get; set; }
    }
}
