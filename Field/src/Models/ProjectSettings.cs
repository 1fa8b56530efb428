/*
 * Holds one user's saved settings for one project, on top of SettingsBase: the current location,
 * the chosen registration mode, and the checklist type or control-plan items picked for each mode.
 * It also keeps the filters for each mode and the IDs of files and folders kept offline. Most
 * getters create a missing list or filter on first use, so callers get a live object they can
 * change in place. Distribution-list and version-set files are stored as flat int lists of
 * (ListID, AssetMasterID) pairs, which GetOfflineFileStoreListFiles and
 * SetOfflineFileStoreListFiles convert in both directions. Only the Update*RegistrationSettings
 * methods call Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Field.Service;
using Field.Utilities;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;

namespace Field.Models
{
	/// <summary>
	/// Settings exclusive to a project.
	/// </summary>
	public class ProjectSettings : SettingsBase
    {
        /// <summary>
        /// The fields marked IgnoreDataMember are skipped by data-contract serialization, so these
        /// selections and filters are not stored with the properties below.
        /// </summary>
        [IgnoreDataMember]
        public int TaskTypeID;
        [IgnoreDataMember]
        public int ChecklistTypeID;
        [IgnoreDataMember]
        public List<int> InspectionPlanItemIDs;
		[IgnoreDataMember]
		public int InspectionPlanChecklistTypeID;
		[IgnoreDataMember]
		public List<int> TestPlanItemIDs;
		[IgnoreDataMember]
		public int TestPlanChecklistTypeID;
        [IgnoreDataMember]
        public TaskFilter TaskFilter;
        [IgnoreDataMember]
        public ChecklistFilter ChecklistFilter;
        [IgnoreDataMember]
        public ControlPlanRegistrationFilter TestPlanRegistrationFilter;
        [IgnoreDataMember]
		public ChecklistFilter TestPlanChecklistFilter;
        [IgnoreDataMember]
        public ControlPlanRegistrationFilter InspectionPlanRegistrationFilter;
        [IgnoreDataMember]
		public ChecklistFilter InspectionPlanChecklistFilter;
        [IgnoreDataMember]
        public CaptureFilter Capture360Filter;
        [IgnoreDataMember]
        public CaptureFilter CapturePhotoAlbumFilter;
        
        public int BuildingBaseID { get; set; }
		public string DrawingExternalID { get; set; }
		public string LevelExternalID { get; set; }
        public bool ShowMap { get; set; }
        public RegistrationMode RegistrationMode { get; set; }

        public int ResponsibleRoleID { get; set; }
        public DateTime? Deadline { get; set; }

        public DateTime? LastTimeAnnouncementPageOpened { get; set; }

        /// <summary>
        /// Offline TaskFolders
        /// </summary>
        public List<int> OfflineTaskFolders2 { get; set; }

        /// <summary>
        /// Offline ChecklistTypes
        /// </summary>
        public List<int> OfflineChecklistTypes { get; set; }
        
        public List<int> OfflineBuildings { get; set; }
        public bool Offline3D { get; set; }

        /// <summary>
        /// List of downloaded files (AssetMasterIDs) from the root private bookcase
        /// </summary>
        public List<int> OfflineFileStoreAssetMasterIDs { get; set; }
        
        /// <summary>
        /// List of downloaded/synced folders from the root private bookcase
        /// </summary>
        public List<int> OfflineFileStoreFolderIDs { get; set; }

        /// <summary>
        /// List of downloaded files (AssetMasterIDs) from the root published bookcase
        /// </summary>
        public List<int> OfflineFileStorePublishedAssetMasterIDs { get; set; }

        /// <summary>
        /// List of downloaded files (AssetMasterIDs) from the root shared bookcase
        /// </summary>
        public List<int> OfflineFileStoreSharedAssetMasterIDs { get; set; }

        /// <summary>
        /// List of downloaded/synced folders from the root published bookcase
        /// </summary>
        public List<int> OfflineFileStorePublishedFolderIDs { get; set; }

        /// <summary>
        /// List of downloaded/synced folders from the root shared bookcase
        /// </summary>
        public List<int> OfflineFileStoreSharedFolderIDs { get; set; }

        /// <summary>
        /// List of downloaded files (ListIDs and AssetMasterIDs) from the root distribution list bookcase
        /// </summary>
        public List<int> OfflineFileStoreDistributionListFiles { get; set; }

        /// <summary>
        /// List of downloaded files (ListIDs and AssetMasterIDs) from the root version set bookcase
        /// </summary>
        public List<int> OfflineFileStoreVersionSetFiles { get; set; }
		
		public List<string> FileStoreSearchHistory { get; set; }
		
		public int FreeBimPromotionVersion { get; set; }

        public ProjectSettings(int projectID) : base(typeof(ProjectSettings))
        {
            // The key joins the project ID with a hash of the user's email so each user keeps
            // separate settings per project; an MD5 hash, as GetHashCode on strings changes at every start.
            Prefix = $"{projectID}_{DependencyServiceFactory.AppUtils.HashMD5(UserData.Email)}";
        }

        public BimSelection GetSelection()
        {
            return BimSelection.From(this);
        }

        /// <summary>
        /// Replaces only the private, published, distribution-list and version-set file lists. The
        /// shared-bookcase lists, the filters, the registration IDs and the offline building
        /// settings keep their values, and nothing is saved here.
        /// </summary>
        public void Clear()
        {
            BuildingBaseID = 0;
            DrawingExternalID = string.Empty;
            LevelExternalID = string.Empty;
            ShowMap = false;
			
			OfflineFileStoreAssetMasterIDs = new List<int>();
	        OfflineFileStoreFolderIDs = new List<int>();
			
	        OfflineFileStorePublishedAssetMasterIDs = new List<int>();
	        OfflineFileStorePublishedFolderIDs = new List<int>();
			
	        OfflineFileStoreDistributionListFiles = new List<int>();
	        OfflineFileStoreVersionSetFiles = new List<int>();
        }

        /// <summary>
        /// Returns the stored list itself, creating and keeping it if it is null, so AddOfflineFile
        /// and RemoveOfflineFile change the settings through the returned reference. Any folder
        /// type other than the three bookcase types throws.
        /// </summary>
        public List<int> GetOfflineFileStoreAssetMasterIDs(APP_FileStoreFolderTypeEnum type)
        {
            switch (type)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                    return OfflineFileStoreAssetMasterIDs ?? (OfflineFileStoreAssetMasterIDs = new List<int>());
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                    return OfflineFileStorePublishedAssetMasterIDs ?? (OfflineFileStorePublishedAssetMasterIDs = new List<int>());
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    return OfflineFileStoreSharedAssetMasterIDs ?? (OfflineFileStoreSharedAssetMasterIDs = new List<int>());
            }

            throw new ArgumentOutOfRangeException($"type: {type.ToString()}");
        }

        /// <summary>
        /// Same lazy, in-place pattern as GetOfflineFileStoreAssetMasterIDs, applied to the folder
        /// ID lists of the three bookcase types.
        /// </summary>
        public List<int> GetOfflineFileStoreFolderIDs(APP_FileStoreFolderTypeEnum type)
        {
            switch (type)
            {
                case APP_FileStoreFolderTypeEnum.Files:
                    return OfflineFileStoreFolderIDs ?? (OfflineFileStoreFolderIDs = new List<int>());
                case APP_FileStoreFolderTypeEnum.PublishedFiles:
                    return OfflineFileStorePublishedFolderIDs ?? (OfflineFileStorePublishedFolderIDs = new List<int>());
                case APP_FileStoreFolderTypeEnum.SharedFiles:
                    return OfflineFileStoreSharedFolderIDs ?? (OfflineFileStoreSharedFolderIDs = new List<int>());
            }
            throw new ArgumentOutOfRangeException($"type: {type.ToString()}");
        }
        
        /// <summary>
        /// A null file throws NullReferenceException when FolderType is read. Folder types outside
        /// the five handled cases are ignored.
        /// </summary>
        public void RemoveOfflineFile(APP_FileStoreFile file)
	    {
		    switch (file.FolderType)
		    {
		    case APP_FileStoreFolderTypeEnum.Files:
		    case APP_FileStoreFolderTypeEnum.PublishedFiles:
		    case APP_FileStoreFolderTypeEnum.SharedFiles:
			    // RemoveAll drops every copy of the ID, so a file that was added twice is fully
			    // removed.
			    GetOfflineFileStoreAssetMasterIDs(file.FolderType)
				    .RemoveAll(x => x == file.AssetMasterID);
			    break;
		    case APP_FileStoreFolderTypeEnum.DistributionList:
		    case APP_FileStoreFolderTypeEnum.VersionSet:
			    // A list file is identified by both ListID and AssetMasterID, so a missing ListID
			    // is rejected.
			    if (!file.ListID.HasValue)
				    throw new ArgumentOutOfRangeException();
			    // The pair list is a newly built copy, so the removal only takes effect once
			    // SetOfflineFileStoreListFiles writes it back.
			    var files = GetOfflineFileStoreListFiles(file.FolderType);
			    files.RemoveAll(f => f.ListID == file.ListID && f.AssetMasterID == file.AssetMasterID);
			    SetOfflineFileStoreListFiles(files, file.FolderType);
			    break;
		    }
	    }

	    /// <summary>
	    /// Nothing checks for duplicates, so adding the same file twice stores its ID twice.
	    /// </summary>
	    public void AddOfflineFile(APP_FileStoreFile file)
	    {
		    switch (file.FolderType)
		    {
		    case APP_FileStoreFolderTypeEnum.Files:
		    case APP_FileStoreFolderTypeEnum.PublishedFiles:
		    case APP_FileStoreFolderTypeEnum.SharedFiles:
			    GetOfflineFileStoreAssetMasterIDs(file.FolderType)
				    .Add(file.AssetMasterID);
			    break;
		    case APP_FileStoreFolderTypeEnum.DistributionList:
		    case APP_FileStoreFolderTypeEnum.VersionSet:
			    if (!file.ListID.HasValue)
				    throw new ArgumentOutOfRangeException();
			    var files = GetOfflineFileStoreListFiles(file.FolderType);
			    // GetValueOrDefault cannot fall back to 0 here, because ListID was checked above.
			    // For example, ListID 7 with AssetMasterID 42 is appended to the stored flat list
			    // as 7, 42.
			    files.Add((file.ListID.GetValueOrDefault(), file.AssetMasterID));
			    SetOfflineFileStoreListFiles(files, file.FolderType);
			    break;
		    }
		}

	    /// <summary>
	    /// Returns false for a null file and for any folder type not handled below.
	    /// </summary>
	    public bool ContainsOfflineFile(APP_FileStoreFile file)
	    {
		    if (file == null)
			    return false;
		    switch (file.FolderType)
		    {
		    case APP_FileStoreFolderTypeEnum.Files:
		    case APP_FileStoreFolderTypeEnum.PublishedFiles:
		    case APP_FileStoreFolderTypeEnum.SharedFiles:
			    return GetOfflineFileStoreAssetMasterIDs(file.FolderType).Contains(file.AssetMasterID);
		    case APP_FileStoreFolderTypeEnum.DistributionList:
		    case APP_FileStoreFolderTypeEnum.VersionSet:
			    // ListID is nullable and is compared to a stored int, so a file with no ListID
			    // never matches.
			    return GetOfflineFileStoreListFiles(file.FolderType)
				    .Any(f => f.AssetMasterID == file.AssetMasterID && f.ListID == file.ListID);
		    default:
			    return false;
		    }
	    }
	    
	    /// <summary>
	    /// Decodes the flat list two entries at a time, for example [7, 42, 7, 43] becomes (7, 42)
	    /// and (7, 43). A null list gives an empty result. The returned list is new, so changes to
	    /// it are not stored until they are passed to SetOfflineFileStoreListFiles.
	    /// </summary>
	    public List<(int ListID, int AssetMasterID)> GetOfflineFileStoreListFiles(APP_FileStoreFolderTypeEnum type)
	    {
		    List<int> flatList;
		    switch (type)
		    {
		    case APP_FileStoreFolderTypeEnum.DistributionList:
			    flatList = OfflineFileStoreDistributionListFiles;
			    break;
		    case APP_FileStoreFolderTypeEnum.VersionSet:
			    flatList = OfflineFileStoreVersionSetFiles;
			    break;
		    default:
			    throw new ArgumentOutOfRangeException(nameof(type));
		    }
		    
		    var result = new List<(int ListID, int AssetMasterID)>();
		    if (flatList == null)
			    return result;
		    // With an odd count, reading flatList[i + 1] on the last pass would be out of range.
		    // Because an empty list is returned instead, a later Add writes back a list holding
		    // only the new pair.
		    if (flatList.Count % 2 != 0) // security-check
			    return result;
		    for (int i = 0; i < flatList.Count; i += 2)
		    {
			    result.Add((flatList[i], flatList[i + 1]));
		    }

		    return result;
	    }

	    /// <summary>
	    /// Flattens the pairs in order, ListID first and then AssetMasterID, and replaces the
	    /// stored property with a new list instead of changing the old one.
	    /// </summary>
	    private void SetOfflineFileStoreListFiles(List<(int ListID, int AssetMasterID)> files,
		    APP_FileStoreFolderTypeEnum type)
	    {
		    var flatList = new List<int>();
		    foreach (var (listID, assetMasterID) in files)
		    {
			    flatList.Add(listID);
			    flatList.Add(assetMasterID);
		    }

		    switch (type)
		    {
		    case APP_FileStoreFolderTypeEnum.DistributionList:
			    OfflineFileStoreDistributionListFiles = flatList;
			    break;
		    case APP_FileStoreFolderTypeEnum.VersionSet:
			    OfflineFileStoreVersionSetFiles = flatList;
			    break;
		    default:
			    throw new ArgumentOutOfRangeException(nameof(type));
		    }
	    }

	    /// <summary>
	    /// Routes the filter to one of three slots by its own Mode and keeps the reference. A null
	    /// filter is ignored, and nothing is saved.
	    /// </summary>
	    public void SetChecklistFilter(ChecklistFilter filter)
        {
            if (filter == null)
                return;
            switch (filter.Mode)
            {
                case RegistrationMode.Form:
                    ChecklistFilter = filter;
                    break;
                case RegistrationMode.InspectionPlan:
                    InspectionPlanChecklistFilter = filter;
                    break;
                case RegistrationMode.TestPlan:
                    TestPlanChecklistFilter = filter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter.Mode));
            }
        }

        /// <summary>
        /// A missing filter is created with its Mode set to the requested mode, so passing it back
        /// to SetChecklistFilter lands in the same slot. Modes outside the three handled here
        /// return null.
        /// </summary>
        public ChecklistFilter GetChecklistFilter(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.Form:
                    return ChecklistFilter ??
                           (ChecklistFilter = new ChecklistFilter
                           {
                               Mode = mode
                           });
                case RegistrationMode.InspectionPlan:
                    return InspectionPlanChecklistFilter ??
                           (InspectionPlanChecklistFilter = new ChecklistFilter
                           {
                               Mode = mode
                           });
                case RegistrationMode.TestPlan:
                    return TestPlanChecklistFilter ??
                           (TestPlanChecklistFilter = new ChecklistFilter
                           {
                               Mode = mode
                           });
            }

            return null;
        }

        /// <summary>
        /// When the plan-type mapping yields null, the Form mode is used. For the two plan modes,
        /// choosing a checklist type clears that mode's item IDs.
        /// UpdateControlPlanRegistrationSettings does the reverse and zeroes the type, so each plan
        /// mode holds either a type or items.
        /// </summary>
        public void UpdateChecklistRegistrationSettings(int typeID, ControlPlanTypeEnum? planType = null)
        {
           var mode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(planType) ?? RegistrationMode.Form;
            switch (mode)
            {
                case RegistrationMode.TestPlan:
                    TestPlanItemIDs = null;
                    TestPlanChecklistTypeID = typeID;
                    break;
                case RegistrationMode.InspectionPlan:
                    InspectionPlanItemIDs = null;
                    InspectionPlanChecklistTypeID = typeID;
                    break;
                case RegistrationMode.Form:
                    ChecklistTypeID = typeID;
                    break;
            }

            Save();
        }

        /// <summary>
        /// If the Form filter no longer contains the current checklist type, the type becomes the
        /// filter's TypeID, or 0 when the filter has none. This change is not saved.
        /// </summary>
        public void UpdateChecklistFromFilter()
        {
            var filter = GetChecklistFilter(RegistrationMode.Form);
            if (!filter.Contains(ChecklistTypeID))
                ChecklistTypeID = filter.TypeID ?? 0;
        }

        /// <summary>
        /// Routes by PlanType into the inspection-plan or test-plan slot. A null filter is ignored,
        /// other plan types throw, and nothing is saved.
        /// </summary>
        public void SetControlPlanRegistrationFilter(ControlPlanRegistrationFilter filter)
        {
            if (filter == null)
                return;
            switch (filter.PlanType)
            {
                case ControlPlanTypeEnum.InspectionPlan:
                    InspectionPlanRegistrationFilter = filter;
                    break;
                case ControlPlanTypeEnum.TestPlan:
                    TestPlanRegistrationFilter = filter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter.PlanType));
            }
        }

        /// <summary>
        /// Creates the filter for the plan type on first request and keeps it for later calls.
        /// </summary>
        public ControlPlanRegistrationFilter GetControlPlanRegistrationFilter(ControlPlanTypeEnum type)
        {
            switch (type)
            {
                case ControlPlanTypeEnum.InspectionPlan:
                    return InspectionPlanRegistrationFilter ??
                           (InspectionPlanRegistrationFilter = new ControlPlanRegistrationFilter(type));
                case ControlPlanTypeEnum.TestPlan:
                    return TestPlanRegistrationFilter ??
                           (TestPlanRegistrationFilter = new ControlPlanRegistrationFilter(type));
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// Maps the registration mode to a plan type. Form and any other mode return null.
        /// </summary>
        public ControlPlanRegistrationFilter GetControlPlanRegistrationFilter(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.InspectionPlan:
                    return GetControlPlanRegistrationFilter(ControlPlanTypeEnum.InspectionPlan);
                case RegistrationMode.TestPlan:
                    return GetControlPlanRegistrationFilter(ControlPlanTypeEnum.TestPlan);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Setting item IDs zeroes the plan's checklist type. A plan type outside the two handled
        /// here changes nothing but is still saved.
        /// </summary>
        public void UpdateControlPlanRegistrationSettings(List<int> itemIDs, ControlPlanTypeEnum planType)
        {
            switch (planType)
            {
                case ControlPlanTypeEnum.InspectionPlan:
                    InspectionPlanItemIDs = itemIDs;
                    InspectionPlanChecklistTypeID = 0;
                    break;
                case ControlPlanTypeEnum.TestPlan:
                    TestPlanItemIDs = itemIDs;
                    TestPlanChecklistTypeID = 0;
                    break;
            }

            Save();
        }

        /// <summary>
        /// Intended for the two plan modes: any mode other than InspectionPlan reads the test-plan
        /// values. A type of 0 and null or empty item IDs count as no selection and pass. If the
        /// chosen type or items fall outside the current filters, the selection is cleared. For
        /// example, InspectionPlan with type 5 not in the checklist filter ends with null item IDs,
        /// type 0, and a save.
        /// </summary>
        public void UpdateControlPlanRegistrationFromFilter(RegistrationMode mode)
        {
            var checklistFilter = GetChecklistFilter(mode);
            var controlPlanFilter = GetControlPlanRegistrationFilter(mode);

            var typeID = mode == RegistrationMode.InspectionPlan
                ? InspectionPlanChecklistTypeID
                : TestPlanChecklistTypeID;
            var itemIDs = mode == RegistrationMode.InspectionPlan
                ? InspectionPlanItemIDs
                : TestPlanItemIDs;

            var hasTypeFilter = typeID == 0 || checklistFilter.Contains(typeID);
            var hasItemFilter = itemIDs == null || !itemIDs.Any() || controlPlanFilter.Contains(itemIDs);
            if (!hasTypeFilter || !hasItemFilter)
                UpdateControlPlanRegistrationSettings(null, ControlPlanUtilities.ControlPlanTypeToRegistrationMode((RegistrationMode?)mode).Value);
        }
    }
}
