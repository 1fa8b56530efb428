/*
 * Declares the app's enums, grouped by namespace: app-side choices in Field.Models and two module
 * namespaces, and the larger set in Field.Service. Every member has an explicit number, so adding
 * or reordering members never shifts existing values. A default-initialised enum holds 0, which is
 * a real member in most of these enums but names nothing in those that start at 1. Enums with the
 * same member names often use different numbers, so a cast between them through int keeps the
 * meaning only where the numbers match.
 */
#pragma warning disable CS1591

namespace Field.Models
{
	/// <summary>
	/// Where an app link came from.
	/// </summary>
	public enum AppLinkOrigin
	{
		AppLink = 0,
		PushNotification = 1,
		Share = 2,
		InternalAppLink = 3,
		LocalNotification = 4,
	}

	/// <summary>
	/// Which screen an app link opens.
	/// </summary>
	public enum AppLinkTypeEnum
	{
		/// <summary>
		/// OpenTask is 0, so an unset link type reads as OpenTask.
		/// </summary>
		OpenTask = 0,
		OpenAsset = 1,
		OpenFile = 2,
		OpenPreferences = 3,
		OpenDrawing = 4,
		OpenOutbox = 5,
		OpenAnnouncement = 6,
		OpenChecklist = 7,
		OpenActivity = 8,
	}

	public enum Product
	{
		/// <summary>
		/// Field is 0 and therefore the default product.
		/// </summary>
		Field = 0,
		FreeBim = 1,
		QI = 2,
	}

	public enum ProjectConstructionType
	{
		/// <summary>
		/// A default value reads as OnlyBuildings; Both is a separate member, not a combination of
		/// the other two.
		/// </summary>
		OnlyBuildings = 0,
		OnlyInfrastructure = 1,
		Both = 2,
	}

	/// <summary>
	/// Uses the same numbers as QrCodeTypeEnum.
	/// </summary>
	public enum QrCodeType
	{
		/// <summary>
		/// Because the numbers match, casting through int maps across:
		/// (QrCodeType)(int)QrCodeTypeEnum.Room gives QrCodeType.Room, both 2.
		/// </summary>
		Zone = 1,
		Room = 2,
		Element3D = 3,
		Asset2D = 4,
	}

	public enum RegistrationMode
	{
		/// <summary>
		/// Same-named members differ from RegistrationType: Capture360 is 5 here but 4 there, and
		/// CapturePhotoAlbum is 6 against 5, so the two do not convert by number.
		/// </summary>
		None = 0,
		Task = 1,
		Form = 2,
		InspectionPlan = 3,
		TestPlan = 4,
		Capture360 = 5,
		CapturePhotoAlbum = 6,
	}

	public enum RegistrationType
	{
		/// <summary>
		/// Checklist 2 and ControlPlanRegistration 3 here stand where RegistrationMode has Form 2
		/// and two plan kinds, InspectionPlan 3 and TestPlan 4.
		/// </summary>
		None = 0,
		Task = 1,
		Checklist = 2,
		ControlPlanRegistration = 3,
		Capture360 = 4,
		CapturePhotoAlbum = 5,
	}

	public enum TaskSorting
	{
		/// <summary>
		/// SortByLastChange is 0 and therefore the default sorting.
		/// </summary>
		SortByLastChange = 0,
		SortByDeadline = 1,
		SortByNumber = 2,
	}
}

namespace Field.ModuleFreeBIM.Models
{
	public enum PromotionPageType
	{
		/// <summary>
		/// These match APP_FreeBimPromotionRequestModuleEnum in names and numbers: Design 0,
		/// Construction 1, FacilityManagement 2.
		/// </summary>
		Design = 0,
		Construction = 1,
		FacilityManagement = 2,
	}
}

namespace Field.ModuleFileStore.Caching
{
	public enum OfflineStatus
	{
		/// <summary>
		/// The numbers do not follow the download steps: Failed is 3, before Downloading 4. So a
		/// comparison such as status &gt;= Queued also selects Failed.
		/// </summary>
		None = 0,
		SelectedForOffline = 1,
		Queued = 2,
		Failed = 3,
		Downloading = 4,
		Done = 5,
	}
}

namespace Field.Service
{
	/// <summary>
	/// These enums are left out of renaming so that member names keep matching the service's names.
	/// </summary>
	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_ActivityCommentTypeEnum
	{
		/// <summary>
		/// StatusChange is 0, so a default comment type reads as a status change.
		/// </summary>
		StatusChange = 0,
		Comment = 1,
		Roadblock = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_AutoFillPDFDataTypeEnum
	{
		None = 0,
		ProjectName = 1,
		ProjectNumber = 2,
		BuildingName = 3,
		RoomName = 4,
		Level = 5,
		Drawing = 6,
		/// <summary>
		/// From 7 on, the members come in three groups of User, Company, Date: LastModified is 7 to
		/// 9, Created 10 to 12 and Completed 13 to 15.
		/// </summary>
		LastModifiedByUser = 7,
		LastModifiedByCompany = 8,
		LastModifiedDate = 9,
		CreatedByUser = 10,
		CreatedByCompany = 11,
		CreatedDate = 12,
		CompletedByUser = 13,
		CompletedByCompany = 14,
		CompletedDate = 15,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_AutoFillPDFFieldModeEnum
	{
		None = 0,
		OnCreate = 1,
		OnEdit = 2,
		OnCompletion = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_CaptureAccessLevelEnum
	{
		/// <summary>
		/// Ordered by rights, WriteAccess 2 above ReadAccess 1 above NoAccess 0, and the default is
		/// NoAccess.
		/// </summary>
		NoAccess = 0,
		ReadAccess = 1,
		WriteAccess = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_ChecklistFolderTypeEnum
	{
		Folder = 0,
		Checklist = 1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_FileStoreFolderTypeEnum
	{
		/// <summary>
		/// Undefined is 0 and therefore the default folder type.
		/// </summary>
		Undefined = 0,
		Files = 1,
		PublishedFiles = 2,
		DistributionList = 3,
		VersionSet = 4,
		SharedFiles = 5,
		Drawings = 6,
		DependentFile = 7,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_FreeBimPromotionRequestModuleEnum
	{
		Design = 0,
		Construction = 1,
		FacilityManagement = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_FreeBimPromotionRequestRoleEnum
	{
		/// <summary>
		/// Contractor is 0, so an unset role reads as Contractor rather than Other.
		/// </summary>
		Contractor = 0,
		Advisor = 1,
		BuildingOwner = 2,
		Other = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum APP_TaskFolderTypeEnum
	{
		Inbox = 0,
		Ongoing = 1,
		Closed = 2,
		AwaitingApproval = 3,
		ApprovedFollowup = 4,
		All = 5,
		/// <summary>
		/// Undefined is -1 rather than 0, so a default value reads as Inbox, not Undefined.
		/// </summary>
		Undefined = -1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ActivityConditionEnum
	{
		/// <summary>
		/// Draft is 0 and so the default condition.
		/// </summary>
		Draft = 0,
		Ready = 1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ActivityStatusEnum
	{
		/// <summary>
		/// Planned 0, Started 1 and Finished 2 follow the order of progress, unlike
		/// ChecklistStatusEnum.
		/// </summary>
		Planned = 0,
		Started = 1,
		Finished = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum AutoMailMaximumTimeSpanEnum
	{
		/// <summary>
		/// Unknown 0 is the default and differs from NoEmail 1.
		/// </summary>
		Unknown = 0,
		NoEmail = 1,
		Maximum3Hours = 2,
		Maximum24Hours = 3,
		Maximum168Hours = 4,
		/// <summary>
		/// The numbering is not in order of duration: fifteen minutes is 5, after the hourly
		/// limits.
		/// </summary>
		Maximun15Minutes = 5,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum BooleanOperatorEnum
	{
		/// <summary>
		/// Unknown is 0 and the default; AndNot is a member of its own, not a combination.
		/// </summary>
		Unknown = 0,
		And = 1,
		Or = 2,
		AndNot = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum BuildImageDataSourceEnum
	{
		/// <summary>
		/// Checklist is 0 here but 2 in RegistrationType, so the two do not convert by number.
		/// </summary>
		Checklist = 0,
		Task = 1,
		ProgressPhoto = 2,
	}

	/// <summary>
	/// No member has 0, so a default-initialised shape matches none of the members.
	/// </summary>
	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum BuildMarkupShapeTypeEnum
	{
		/// <summary>
		/// There is no member with the value 11.
		/// </summary>
		Cloud = 1,
		Rectangle = 2,
		Circle = 3,
		Triangle = 4,
		Line = 5,
		Arrow = 6,
		TwoHeadedArrow = 7,
		Pen = 8,
		Highlight = 9,
		Text = 10,
		LineMeasurement = 12,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum BuildingConstructionTypeEnum
	{
		/// <summary>
		/// Building is 0 and the default; unlike ProjectConstructionType, there is no member for
		/// both.
		/// </summary>
		Building = 0,
		Road = 1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum CaptureTypeEnum
	{
		Unknown = 0,
		Photo = 1,
		Image360 = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum CellValuesSortTypeEnum
	{
		/// <summary>
		/// Pad10 is 0, so a default value means Pad10, not None.
		/// </summary>
		Pad10 = 0,
		None = 1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ChecklistExportChecklistTaskPrintTypeEnum
	{
		SingleReport = 0,
		CorrespondanceReport = 1,
		OverviewDrawing = 2,
		StatusReport = 3,
		CorrespondanceReportSimple = 4,
		SingleReportLargeImages = 5,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ChecklistItemDataTypeEnum
	{
		/// <summary>
		/// Header 1 and Body 2 here are one higher than in TemplateItemTypeEnum, where they are 0
		/// and 1, so a cast through int between the two shifts the meaning.
		/// </summary>
		Unknown = 0,
		Header = 1,
		Body = 2,
		Attachment = 3,
		Signature = 4,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ChecklistStatusEnum
	{
		/// <summary>
		/// Planned is 2, after Completed 1, so the numbers do not follow the order of progress;
		/// Started 0 is the default.
		/// </summary>
		Started = 0,
		Completed = 1,
		Planned = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum CommentBimElementTypeEnum
	{
		/// <summary>
		/// Starts at 1, so a default value matches no member.
		/// </summary>
		Selection = 1,
		Isolation = 2,
		Color = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum CommentTypeUsageEnum
	{
		/// <summary>
		/// Undefined is 0 and the default usage.
		/// </summary>
		Undefined = 0,
		Normal = 1,
		Checklist = 2,
		BoxReview = 3,
		BoxApproval = 4,
		Handover = 5,
		SafetyObservation = 6,
		SafetyIssue = 7,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ControlPlanTypeEnum
	{
		/// <summary>
		/// Starts at 1 with no 0 member, so a default value is neither plan type.
		/// </summary>
		InspectionPlan = 1,
		TestPlan = 2,
	}

	/// <summary>
	/// All is 100, apart from the module numbers 0 to 19.
	/// </summary>
	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum CalbedexFieldModuleEnum
	{
		Unknown = 0,
		Field = 1,
		QualityAssurance = 2,
		FileStore = 3,
		Handover = 4,
		Safety = 5,
		Drawings = 6,
		SuperAdmin = 7,
		Enterprise = 8,
		Tender = 9,
		ProjectDashboard = 10,
		DailyLog = 11,
		OwnersPortal = 12,
		Location = 13,
		EmbeddedModule = 14,
		Settings = 15,
		ProductInfo = 16,
		FmPromotion = 17,
		ProjectExpired = 18,
		SoldUnitsPortal = 19,
		All = 100,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum DataTypeEnum
	{
		/// <summary>
		/// DataTypeEnum and PropertyTypeEnum share names but not numbers: Integer is 3 here and 2
		/// there, and Boolean is 7 against 4.
		/// </summary>
		Unknown = 0,
		Text = 1,
		Notes = 2,
		Integer = 3,
		Float = 4,
		Enum = 5,
		Tree = 6,
		Boolean = 7,
		Date = 8,
		Building = 9,
		BuildingPart = 10,
		Estate = 11,
		Room = 12,
		URL = 13,
		FileExtension = 14,
		DateTime = 15,
		DocumentContent = 16,
		Long = 17,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum EnterpriseCompanyTypeEnum
	{
		/// <summary>
		/// There is no 0 member, so the default value names neither company type.
		/// </summary>
		ProjectCompany = 1,
		CompanyBookCompany = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum FeatureEnum
	{
		/// <summary>
		/// The numbers have gaps, such as 2, 4 to 6 and 8; a value in a gap is a legal enum value
		/// with no name.
		/// </summary>
		DailyLogModule = 1,
		qualityAssuranceModule = 3,
		boxApprovalGroups = 7,
		DeprecatedFiles = 9,
		metadataFromDrawing = 10,
		bimElementsOnHandoverDrawing = 11,
		handoverlight = 14,
		elementGroupQRCode = 18,
		fileFlow = 19,
		dialogFlow = 23,
		bimChecker = 38,
		iBinderImport = 39,
		DefaultDrawings = 42,
		handoverImportFromBox = 43,
		FreeBimComments = 44,
		SafetyObservations = 45,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum FieldSettingDateGroupEnum
	{
		Unknown = 0,
		Week = 1,
		Month = 2,
		Quarter = 3,
		Year = 4,
		/// <summary>
		/// Day is 5, after Year 4, so the numbers do not run from shortest to longest period.
		/// </summary>
		Day = 5,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum FilterModeEnum
	{
		/// <summary>
		/// Starts at 1, so a default value is neither Standard nor Advanced.
		/// </summary>
		Standard = 1,
		Advanced = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum FilterOperatorTypeEnum
	{
		/// <summary>
		/// Equals is 0 and therefore the default operator.
		/// </summary>
		Equals = 0,
		EqualsNot = 1,
		Contains = 2,
		ContainsNot = 3,
		IsEmpty = 4,
		NotEmpty = 5,
		LessThan = 6,
		LessEqualThan = 7,
		GreaterThan = 8,
		GreaterEqualThan = 9,
		StartsWith = 10,
		EndsWith = 11,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum FolderFilterKindEnum
	{
		Undefined = 0,
		ParentView = 1,
		UnifiedInbox = 5,
		Inbox = 10,
		Ongoing = 20,
		Rejected = 30,
		AwaitingApproval = 40,
		Completed = 50,
		ApprovedFollowup = 60,
		Approved = 65,
		UnifiedClosed = 70,
		Discontinued = 80,
		All = 100,
		ParentViewRfi = 1001,
		InboxRfi = 1010,
		OngoingRfi = 1020,
		RejectedClosedRfi = 1060,
		ApprovedClosedRfi = 1070,
		DiscontinuedRfi = 1080,
		/// <summary>
		/// Archived is 1090 and lies in the Rfi range.
		/// </summary>
		Archived = 1090,
		/// <summary>
		/// Several Rfi kinds are their plain kind plus 1000, such as Inbox 10 and InboxRfi 1010, or
		/// Ongoing 20 and OngoingRfi 1020. AllRfi, though, is 1000 rather than 1100, so no single
		/// offset maps every kind.
		/// </summary>
		AllRfi = 1000,
		/// <summary>
		/// CustomFolder, at 10000, lies above both ranges.
		/// </summary>
		CustomFolder = 10000,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum HandoverFieldExportSelectionTypeEnum
	{
		Undefined = 0,
		Task = 1,
		Checklist = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum HoldPointActionEnum
	{
		/// <summary>
		/// Forward is 0 and the default action.
		/// </summary>
		Forward = 0,
		Complete = 1,
		Return = 2,
		Update = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum LocationImageTypeEnum
	{
		Location3D = 0,
		Location2DNear = 1,
		Location2DOverview = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum LocationLinkTypeEnum
	{
		Position = 0,
		ZoneLayer = 1,
		Room = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ObjectTypeFieldEnum
	{
		/// <summary>
		/// Starts at 1 and skips numbers such as 16, 32 and 54; TaskSubmissionStatistics sits far
		/// above the rest.
		/// </summary>
		Checklist = 1,
		SuperAdminProjectList = 2,
		QualityAssurance = 3,
		FileStoreFiles = 4,
		DistributionListFiles = 5,
		Tasklist = 6,
		FmBuildingPart = 7,
		HandoverCompany = 8,
		BimDrawing = 9,
		BimBuildingModel = 10,
		Room = 11,
		Component = 12,
		System = 13,
		VersionSet = 14,
		FileStoreLog = 15,
		AllChecklists = 17,
		VersionSetOverview = 18,
		ControlPlans = 19,
		EnterpriseTask = 20,
		EnterpriseProject = 21,
		License = 22,
		WorkTypes = 23,
		QuickFields = 24,
		DistributionLists = 25,
		EnterpriseCompany = 26,
		Contact = 27,
		BoxPrintSetHistory = 28,
		FileStoreFolder = 29,
		AdministratorContact = 30,
		MailLog = 31,
		DailyLogWeather = 33,
		DailyLogManpower = 34,
		DomainSettings = 35,
		ReviewPackageUsers = 38,
		ActiveDirectoryUsers = 39,
		MRRLog = 40,
		UploadLog = 41,
		TenderQuestionAndAnswer = 42,
		TenderMessage = 43,
		BoxComment = 44,
		QrCodes = 45,
		FieldUserGroups = 46,
		ReviewPackageMessages = 47,
		BuildDocumentation = 48,
		PlanningAllActivites = 49,
		MailArchive = 50,
		FileDeliveries = 51,
		OwnersPortal = 52,
		BuildImageData = 53,
		MrrLogChanges = 55,
		PlannedChecklist = 57,
		EnterpriseContacts = 58,
		BoxPackage = 59,
		CaptureItem = 60,
		Zone = 61,
		CaptureLocationPoint = 62,
		CaptureElement = 63,
		CaptureGroup = 64,
		MailArchiveOverview = 65,
		Planner = 67,
		BuildingSetup = 68,
		ProjectTaskVersions = 69,
		SoldUnit = 70,
		SoldUnitFiles = 71,
		SoldUnitMessages = 72,
		MailAlertHistory = 73,
		TaskSubmissionStatistics = 99967,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum PostActionEnum
	{
		/// <summary>
		/// None is a member of its own at 1, so a default value is Undefined, not None.
		/// </summary>
		Undefined = 0,
		None = 1,
		Delete = 2,
		Save = 3,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum PropertyTypeEnum
	{
		/// <summary>
		/// Invalid is 0, so a default property type reads as Invalid.
		/// </summary>
		Invalid = 0,
		Text = 1,
		Integer = 2,
		Float = 3,
		Boolean = 4,
		Date = 5,
		Enum = 6,
		Color = 7,
		BIMRoomProperty = 8,
		Timespan = 9,
		Document = 10,
		Company = 11,
		Zone = 12,
		DateTime = 13,
		Note = 14,
		User = 15,
		Signature = 16,
		Conditional = 17,
		MultiSelectList = 18,
		Person = 19,
		MultiSelectPerson = 20,
		ProjectCompany = 21,
		BimElementProperty = 22,
		ESPDDocument = 23,
		RoomProperty = 24,
		Severity = 25,
		SafetyCategory = 26,
		SafetySubcategory = 27,
		Delimiter = 28,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum PropertyUsageEnum
	{
		Unknown = 0,
		Task = 1,
		HandoverFiles = 2,
		BoxFiles = 3,
		BuildingParts = 4,
		FmRooms = 5,
		Tender = 6,
		ProjectMetaData = 7,
		TenderRequirement = 8,
		ProjectStandard = 9,
		SoldUnitsPortalFiles = 10,
		/// <summary>
		/// AllCommmentTypes stands apart at 100, above the usages 0 to 10.
		/// </summary>
		AllCommmentTypes = 100,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum QrCodeTypeEnum
	{
		/// <summary>
		/// QrCodeType in Field.Models repeats these numbers, 1 to 4, with no 0 member.
		/// </summary>
		Zone = 1,
		Room = 2,
		Element3D = 3,
		Asset2D = 4,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum RemoteResponseExecutionResultEnum
	{
		/// <summary>
		/// Success is 0, so a default value counts as success.
		/// </summary>
		Success = 0,
		ServerError = 1,
		AuthenticationFail = 2,
		PermissionFail = 3,
		FlowFail = 4,
		BuildingIncomplete = 5,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum RoleTypeEnum
	{
		/// <summary>
		/// Starts at 1, so a default value is no role.
		/// </summary>
		Task = 1,
		Rfi = 2,
		BoxApproval = 3,
		HandoverReview = 4,
		SafetyReview = 5,
		ChecklistHoldPoint = 6,
		SafetyIssue = 7,
		SafetyObservation = 8,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum SeverityEnum
	{
		/// <summary>
		/// Ordered by severity, so numeric comparison follows it: Critical 3 is below VeryCritical
		/// 4, and a default value is Low.
		/// </summary>
		Low = 0,
		Moderate = 1,
		High = 2,
		Critical = 3,
		VeryCritical = 4,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum SortTypeEnum
	{
		/// <summary>
		/// None is 0 and the default; Ascending and Descending are 1 and 2.
		/// </summary>
		None = 0,
		Ascending = 1,
		Descending = 2,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum TaskActionEnum
	{
		New = 0,
		/// <summary>
		/// Create is an alias for New, both 0; since two names share the value, ToString on 0 may
		/// give either name.
		/// </summary>
		Create = New,
		Update = 1,
		Assign = 2,
		ApproveClose = 3,
		ApproveFollowup = 4,
		Complete = 5,
		Reject = 6,
		ChecklistAssociation = 7,
		UpdateRfi = 8,
		RequestInfoRfi = 9,
		ForwardRfi = 10,
		RejectCloseRfi = 11,
		ApproveCloseRfi = 12,
		RequestExternalInput = 13,
		RequestExternalAnswer = 14,
		DiscontinuedClose = 15,
		DiscontinuedCloseRfi = 16,
		CreateObservation = 17,
		CreateSafetyIssueFromObservation = 18,
		ArchiveObservation = 19,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum TemplateItemTypeEnum
	{
		/// <summary>
		/// Header 0 is the default here, while ChecklistItemDataTypeEnum uses 1 for Header.
		/// </summary>
		Header = 0,
		Body = 1,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum TemplateTypeEnum
	{
		/// <summary>
		/// Unspecified is 0 and the default template type.
		/// </summary>
		Unspecified = 0,
		Checklist = 1,
		ControlPlan = 2,
		Task = 3,
		Rfi = 4,
		BoxReview = 5,
		ReflectedChecklist = 6,
		BuildingPart = 7,
		SafetyObservation = 8,
		SafetyForm = 9,
		TenderRequirement = 10,
		ChecklistHoldPoint = 11,
		SafetyIssue = 12,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum TemplateValueTypeEnum
	{
		/// <summary>
		/// Undefined is 0 and the default value type.
		/// </summary>
		Undefined = 0,
		Text = 1,
		List = 2,
		RGY = 3,
		WorkDescription = 4,
		Heading = 5,
		Signature = 6,
		Integer = 7,
		Float = 8,
		Boolean = 9,
		Date = 10,
		DateTime = 11,
		Dynamic = 12,
		Conditional = 13,
		Person = 14,
		MultiSelectPerson = 15,
		Company = 16,
		MultiSelectList = 17,
		BIMProperty = 18,
		ControlPlanArea = 19,
		Weather = 20,
		RoomProperty = 21,
		Attachment = 22,
		SafetyCount = 23,
		HoldPoint = 24,
		HoldPointApproval = 25,
		Subheading = 26,
		SafetyIndex = 27,
		Calculation = 28,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum TenderPropertyTypeEnum
	{
		/// <summary>
		/// Undefined is 0; Disabled 1 is a separate member.
		/// </summary>
		Undefined = 0,
		Disabled = 1,
		Administrator = 2,
		Bidder = 3,
		Both = 4,
		Uneditable = 5,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum UnitTypeEnum
	{
		/// <summary>
		/// NoUnit is 0, so an unset unit reads as no unit.
		/// </summary>
		NoUnit = 0,
		Currency = 1,
		Length = 2,
		Mass = 3,
		Time = 4,
		Area = 5,
		Speed = 6,
		Filesize = 7,
		Percentage = 8,
		Custom = 9,
		Amount = 10,
		Volume = 11,
		Energy = 12,
		EnergyPerArea = 13,
		VolumePerArea = 14,
		HeatConsumption = 15,
		HeatConsumptionPerArea = 16,
	}

	[System.Reflection.Obfuscation (Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ViewChartTypeEnum
	{
		/// <summary>
		/// Unknown is 0 and the default chart type.
		/// </summary>
		Unknown = 0,
		Pie = 1,
		Bar = 2,
		Line = 3,
		BarHorizontal = 4,
		TestChart = 5,
		Donut = 6,
	}
}

#pragma warning restore CS1591
