/*
 * Wraps a remote command service for one project. Each public method names a server command,
 * attaches its arguments to a CommandBuilder and hands the builder to BaseClient for sending.
 * NewCommand seeds every command with the stored request info, project ID and version, so callers
 * supply only per-call arguments. Each command is exposed three ways: a blocking method that
 * returns the typed response, a Begin method that passes an error handler and a callback to
 * BeginSendCommand, and an Async method that awaits SendCommandAsync. The three copies of each
 * command build identical argument lists. Argument names are string literals, so renaming a C#
 * parameter leaves the built command unchanged, while editing a literal changes it.
 */
using System;
using System.Collections.Generic;

using System.Xml.Linq;
using System.Threading.Tasks;
using CalbedexShared.RPC;

namespace Field.Service
{
	/// <summary>
	/// Holds the caller's request info, project ID and command version, and turns each public call
	/// into one named command. That command goes to one of the BaseClient members SendCommand,
	/// BeginSendCommand or SendCommandAsync. The service URL goes only to the base constructor;
	/// this class never reads it again.
	/// </summary>
	public class FieldServiceMobileClient : BaseClient
	{
		/// <summary>
		/// Attached under the name requestInfo to every command NewCommand builds. The field is
		/// protected and not readonly, so a subclass that reassigns it changes the request info
		/// carried by every command built afterwards.
		/// </summary>
		protected BasicRequestInfo _requestInfo;
		/// <summary>
		/// Added to every command under the name projectID. That includes commands such as
		/// GetProjectServiceBaseUrl, which also take a separate project number. One client instance
		/// therefore sends one project ID unless a subclass reassigns this field.
		/// </summary>
		protected int _projectID;
		/// <summary>
		/// Passed to each new CommandBuilder. It starts at 1 and nothing in this class changes it,
		/// so every command here is built with version 1 unless a subclass assigns another value
		/// before NewCommand runs.
		/// </summary>
		protected int _version = 1;

		/// <summary>
		/// Keeps the request info and project ID for later commands and passes the service URL to
		/// BaseClient. No argument is checked here; whatever is passed, including null, is what
		/// NewCommand later hands to the Add calls.
		/// </summary>
		public FieldServiceMobileClient(BasicRequestInfo requestInfo, int projectID, string serviceurl)
			: base(serviceurl)
		{
			_requestInfo = requestInfo;
			_projectID = projectID;
		}

		/// <summary>
		/// Every public method in this class calls this with the server command name and then
		/// chains its own arguments. The two shared arguments are added first, so they come ahead
		/// of the call-specific ones. Example: GetTask(5) on a client built for project 42 adds
		/// requestInfo, then projectID 42, then taskID 5, in that order.
		/// </summary>
		protected CommandBuilder NewCommand(string name)
		{
			// The name is passed through unchanged. The sync, Begin and Async wrappers of one
			// operation all pass the same literal, including suffixes such as the 4 in
			// CommitTask4, so changing one copy alone makes the three diverge.
			var command = new CommandBuilder(name, _version);
			// Request info goes through AddArgument with an explicit type, while the project ID on
			// the next line uses AddArgumentSimple. The file keeps this split throughout:
			// composite values, lists, enums, nullable ints, DateTime and byte arrays use
			// AddArgument; plain ints, bools and strings use AddArgumentSimple.
			command.AddArgument<BasicRequestInfo>("requestInfo", _requestInfo);
			command.AddArgumentSimple<int>("projectID", _projectID);
			// Returns the builder with the two shared arguments already in place. Callers keep
			// chaining Add calls on it, and the chained result is what each method passes to the
			// base send member.
			return command;
		}

		/// <summary>
		/// AcceptInvitation carries no arguments of its own, so the command holds nothing beyond
		/// the shared request info and project ID.
		/// </summary>
		public RemoteResponse AcceptInvitation()
		{
			var cmd = NewCommand("AcceptInvitation");
			// Blocks until base.SendCommand returns the typed response. Nothing in this class
			// catches exceptions, so anything SendCommand throws reaches the caller directly; the
			// same holds for every blocking method below.
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the whole comment object as one argument named postActivityComment. It goes
		/// through AddArgument rather than AddArgumentSimple, as composite types do throughout this
		/// file.
		/// </summary>
		public RemoteResponse AddCommentToActivity(APP_PostActivityComment postActivityComment)
		{
			var cmd = NewCommand("AddCommentToActivity")
				.AddArgument<APP_PostActivityComment>("postActivityComment", postActivityComment)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Adds siteUserID, then groupID. Both are plain ints, so swapping them at a call site
		/// still compiles but sends each value under the other's name. The result type is
		/// ResponseAddUserResult, where AcceptInvitation and similar calls return RemoteResponse.
		/// </summary>
		public ResponseAddUserResult AddGroupUser(int siteUserID, int groupID)
		{
			var cmd = NewCommand("AddGroupUser")
				.AddArgumentSimple<int>("siteUserID", siteUserID)
				.AddArgumentSimple<int>("groupID", groupID)
				;
			var response = base.SendCommand<ResponseAddUserResult>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the file as one byte array beside the folder and file names. This method does no
		/// splitting or size check, so the whole array is attached to a single command.
		/// </summary>
		public RemoteResponse BackupFile2(string folderName, string fileName, byte[] fileBytes)
		{
			var cmd = NewCommand("BackupFile2")
				.AddArgumentSimple("folderName", folderName)
				.AddArgumentSimple("fileName", fileName)
				.AddArgument<byte[]>("fileBytes", fileBytes)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Passes the capture point as one composite argument. No validation of its fields happens
		/// here; GetCaptureLocationPoint further down reads a point back by ID.
		/// </summary>
		public RemoteResponse CommitCaptureLocationPoint(APP_PostCaptureLocationPoint postCaptureLocationPoint)
		{
			var cmd = NewCommand("CommitCaptureLocationPoint")
				.AddArgument<APP_PostCaptureLocationPoint>("postCaptureLocationPoint", postCaptureLocationPoint)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// The hold-points flag is added through AddArgumentSimple&lt;bool&gt; as its own top-level
		/// argument beside the checklist object, not as a field inside it.
		/// </summary>
		public RemoteResponse CommitChecklist4(PostChecklist checklist, bool isHoldPointsChecklist)
		{
			var cmd = NewCommand("CommitChecklist4")
				.AddArgument<PostChecklist>("checklist", checklist)
				.AddArgumentSimple<bool>("isHoldPointsChecklist", isHoldPointsChecklist)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends a single composite argument named controlPlanRegistration.
		/// GetControlPlanRegistration and GetControlPlanRegistrations further down read
		/// registrations back by checklist ID.
		/// </summary>
		public RemoteResponse CommitControlPlanRegistration(APP_PostControlPlanRegistration controlPlanRegistration)
		{
			var cmd = NewCommand("CommitControlPlanRegistration")
				.AddArgument<APP_PostControlPlanRegistration>("controlPlanRegistration", controlPlanRegistration)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Returns ResponseAPP_Task, the same type GetTask returns, so code that handles a fetched
		/// task's response can also handle the response to this commit.
		/// </summary>
		public ResponseAPP_Task CommitTask4(PostTask task)
		{
			var cmd = NewCommand("CommitTask4")
				.AddArgument<PostTask>("task", task)
				;
			var response = base.SendCommand<ResponseAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Pairs with GetUserProfile, which returns ResponseUserProfileData. This call sends a
		/// UserProfileData object under the name data.
		/// </summary>
		public RemoteResponse CommitUserProfile(UserProfileData data)
		{
			var cmd = NewCommand("CommitUserProfile")
				.AddArgument<UserProfileData>("data", data)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends numberOfSlots as given and gets a ResponseListString back. Zero or a negative
		/// count is not rejected here.
		/// </summary>
		public ResponseListString CreateBinaryStoreUploadSlots(int numberOfSlots)
		{
			var cmd = NewCommand("CreateBinaryStoreUploadSlots")
				.AddArgumentSimple<int>("numberOfSlots", numberOfSlots)
				;
			var response = base.SendCommand<ResponseListString>(cmd);
			return response;
		}

		/// <summary>
		/// Identifies the draft by a string named draftGuid, while GetDraft and GetDraftsData use
		/// int IDs. The two kinds of key are not interchangeable at these call sites.
		/// </summary>
		public RemoteResponse DeleteDraft(string draftGuid)
		{
			var cmd = NewCommand("DeleteDraft")
				.AddArgumentSimple("draftGuid", draftGuid)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches the files of one distribution list by its int ID. The ByMasterID variant below
		/// adds a list of asset master IDs.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetDistributionListFiles2(int distributionListID)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFiles2")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Same shape as FileStoreGetDistributionListFiles2 plus assetMasterIDs, sent as a
		/// List&lt;int&gt; through AddArgument. An empty or null list is passed to AddArgument
		/// unchanged, since nothing here checks it.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetDistributionListFilesByMasterID(int distributionListID, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFilesByMasterID")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments, so the only thing selecting the lists is the shared request
		/// info and project ID.
		/// </summary>
		public ResponseListAPP_DistributionList FileStoreGetDistributionLists2()
		{
			var cmd = NewCommand("FileStoreGetDistributionLists2")
				;
			var response = base.SendCommand<ResponseListAPP_DistributionList>(cmd);
			return response;
		}

		/// <summary>
		/// Sends all drawing IDs in one command rather than one command per drawing, and gets the
		/// mappings back as a single list response.
		/// </summary>
		public ResponseListDrawingFileMapping FileStoreGetDrawingFileMappings(List<int> drawingIDs)
		{
			var cmd = NewCommand("FileStoreGetDrawingFileMappings")
				.AddArgument<List<int>>("drawingIDs", drawingIDs)
				;
			var response = base.SendCommand<ResponseListDrawingFileMapping>(cmd);
			return response;
		}

		/// <summary>
		/// uploadID uses AddArgumentSimple&lt;int&gt;, but listID is int? and goes through
		/// AddArgument. That call runs whether or not listID has a value, so how a null is encoded
		/// is left to CommandBuilder.
		/// </summary>
		public ResponseAPP_FileInformation FileStoreGetFileInformation3(int uploadID, APP_FileStoreFolderTypeEnum type, int? listID)
		{
			var cmd = NewCommand("FileStoreGetFileInformation3")
				.AddArgumentSimple<int>("uploadID", uploadID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			var response = base.SendCommand<ResponseAPP_FileInformation>(cmd);
			return response;
		}

		/// <summary>
		/// The folder type comes before folderID. The enum goes through AddArgument, while the ID
		/// uses AddArgumentSimple&lt;int&gt;.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetFiles2(APP_FileStoreFolderTypeEnum type, int folderID)
		{
			var cmd = NewCommand("FileStoreGetFiles2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("folderID", folderID)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Both arguments go through AddArgument: the folder-type enum and the List&lt;int&gt; of
		/// asset master IDs.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetFilesByMasterID2(APP_FileStoreFolderTypeEnum type, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetFilesByMasterID2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the folder type and latestLogID. It returns the generic ResponseResult, whereas
		/// the file getters around it return typed lists.
		/// </summary>
		public ResponseResult FileStoreGetFolders2(APP_FileStoreFolderTypeEnum type, int latestLogID)
		{
			var cmd = NewCommand("FileStoreGetFolders2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("latestLogID", latestLogID)
				;
			var response = base.SendCommand<ResponseResult>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments and returns a single int wrapped in ResponseInt.
		/// </summary>
		public ResponseInt FileStoreGetLatestLogID()
		{
			var cmd = NewCommand("FileStoreGetLatestLogID")
				;
			var response = base.SendCommand<ResponseInt>(cmd);
			return response;
		}

		/// <summary>
		/// All query details travel inside one APP_FileStoreUpdatedFilesData object named data.
		/// Adding a criterion therefore means changing that type, not this method's argument list.
		/// </summary>
		public ResponseAPP_FileStoreUpdatedFiles FileStoreGetUpdatedFiles3(APP_FileStoreUpdatedFilesData data)
		{
			var cmd = NewCommand("FileStoreGetUpdatedFiles3")
				.AddArgument<APP_FileStoreUpdatedFilesData>("data", data)
				;
			var response = base.SendCommand<ResponseAPP_FileStoreUpdatedFiles>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments and returns ResponseAPP_FileUpload. FileStoreUpload below
		/// sends a separate APP_FileUploadData object.
		/// </summary>
		public ResponseAPP_FileUpload FileStoreGetUploadInfo2()
		{
			var cmd = NewCommand("FileStoreGetUploadInfo2")
				;
			var response = base.SendCommand<ResponseAPP_FileUpload>(cmd);
			return response;
		}

		/// <summary>
		/// Selects the files of one version set by versionSetID.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetVersionSetFiles(int versionSetID)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFiles")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Version-set counterpart of FileStoreGetDistributionListFilesByMasterID: the int
		/// container ID comes first, then the list of master IDs.
		/// </summary>
		public ResponseListAPP_FileStoreFile FileStoreGetVersionSetFilesByMasterID(int versionSetID, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFilesByMasterID")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = base.SendCommand<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Lists version sets using only the shared arguments.
		/// </summary>
		public ResponseListAPP_VersionSet FileStoreGetVersionSets()
		{
			var cmd = NewCommand("FileStoreGetVersionSets")
				;
			var response = base.SendCommand<ResponseListAPP_VersionSet>(cmd);
			return response;
		}

		/// <summary>
		/// Four arguments in fixed order: search text, folder type, container ID and the
		/// onlyThisFolder flag. The search string goes to AddArgumentSimple as given, with no
		/// trimming or empty check.
		/// </summary>
		public ResponseAPP_FileStoreSearch FileStoreSearch2(string search, APP_FileStoreFolderTypeEnum type, int containerID, bool onlyThisFolder)
		{
			var cmd = NewCommand("FileStoreSearch2")
				.AddArgumentSimple("search", search)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("containerID", containerID)
				.AddArgumentSimple<bool>("onlyThisFolder", onlyThisFolder)
				;
			var response = base.SendCommand<ResponseAPP_FileStoreSearch>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the upload description as one APP_FileUploadData under the name data.
		/// CommitUserProfile and FileStoreGetUpdatedFiles3 use the same argument name for other
		/// types.
		/// </summary>
		public RemoteResponse FileStoreUpload(APP_FileUploadData data)
		{
			var cmd = NewCommand("FileStoreUpload")
				.AddArgument<APP_FileUploadData>("data", data)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// fromDate goes through AddArgument&lt;DateTime&gt;, not AddArgumentSimple. Nothing here
		/// converts its kind or time zone; any encoding is left to CommandBuilder.
		/// </summary>
		public ResponseInt GetActiveAnnouncementCountSinceDateTime(DateTime fromDate)
		{
			var cmd = NewCommand("GetActiveAnnouncementCountSinceDateTime")
				.AddArgument<DateTime>("fromDate", fromDate)
				;
			var response = base.SendCommand<ResponseInt>(cmd);
			return response;
		}

		/// <summary>
		/// Returns the full list of active announcements, where the method above returns only a
		/// count.
		/// </summary>
		public ResponseListAPP_Announcement GetActiveAnnouncements()
		{
			var cmd = NewCommand("GetActiveAnnouncements")
				;
			var response = base.SendCommand<ResponseListAPP_Announcement>(cmd);
			return response;
		}

		/// <summary>
		/// Takes an int zoneID, whereas the checklist, task and landing-data zone lookups further
		/// down take a zone name string.
		/// </summary>
		public ResponseAPP_ActivityItemsForZone GetActivitiesForZone(int zoneID)
		{
			var cmd = NewCommand("GetActivitiesForZone")
				.AddArgumentSimple<int>("zoneID", zoneID)
				;
			var response = base.SendCommand<ResponseAPP_ActivityItemsForZone>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches base data for one activity. GetActivityOverview below takes the same argument
		/// name activityID but returns a different response type.
		/// </summary>
		public ResponseAPP_ActivityBaseData GetActivityBaseData(int activityID)
		{
			var cmd = NewCommand("GetActivityBaseData")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			var response = base.SendCommand<ResponseAPP_ActivityBaseData>(cmd);
			return response;
		}

		/// <summary>
		/// Sends one activityID and returns the overview type, not the base-data type above.
		/// </summary>
		public ResponseAPP_ActivityOverview GetActivityOverview(int activityID)
		{
			var cmd = NewCommand("GetActivityOverview")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			var response = base.SendCommand<ResponseAPP_ActivityOverview>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches one announcement by announcementID.
		/// </summary>
		public ResponseAPP_Announcement GetAnnouncement(int announcementID)
		{
			var cmd = NewCommand("GetAnnouncement")
				.AddArgumentSimple<int>("announcementID", announcementID)
				;
			var response = base.SendCommand<ResponseAPP_Announcement>(cmd);
			return response;
		}

		/// <summary>
		/// Six arguments in this order: buildingID, roomExternalID, buildingBaseID,
		/// roomDisplayName, roomNumber, roomName. The two int IDs and the four strings can be
		/// swapped within their type at a call site without a compile error.
		/// </summary>
		public ResponseAPP_DrawingBottomSheetItemDetails GetBottomSheetDetailsForRoom(int buildingID, string roomExternalID, int buildingBaseID, string roomDisplayName, string roomNumber, string roomName)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForRoom")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomDisplayName", roomDisplayName)
				.AddArgumentSimple("roomNumber", roomNumber)
				.AddArgumentSimple("roomName", roomName)
				;
			var response = base.SendCommand<ResponseAPP_DrawingBottomSheetItemDetails>(cmd);
			return response;
		}

		/// <summary>
		/// Zone names go as one List&lt;string&gt;, so a single command covers many zones. The
		/// response is a list of the item type the room variant returns singly.
		/// </summary>
		public ResponseListAPP_DrawingBottomSheetItemDetails GetBottomSheetDetailsForZones(List<string> zoneNames)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForZones")
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			var response = base.SendCommand<ResponseListAPP_DrawingBottomSheetItemDetails>(cmd);
			return response;
		}

		/// <summary>
		/// buildingBaseID comes before elementUniqueID here, while GetChecklistItemsForElement and
		/// GetTaskItemsForBuildingElement take the element ID first. Positional call sites need
		/// care when moving between them.
		/// </summary>
		public ResponseAPP_LandingData GetBuildingElementLandingDataQR(int buildingBaseID, string elementUniqueID)
		{
			var cmd = NewCommand("GetBuildingElementLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				;
			var response = base.SendCommand<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments and returns compact capture items.
		/// </summary>
		public ResponseListAPP_CaptureCompactItem GetCaptureCompactItems()
		{
			var cmd = NewCommand("GetCaptureCompactItems")
				;
			var response = base.SendCommand<ResponseListAPP_CaptureCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches one capture location point by ID, the read side of CommitCaptureLocationPoint.
		/// </summary>
		public ResponseAPP_CaptureLocationPoint GetCaptureLocationPoint(int captureLocationPointID)
		{
			var cmd = NewCommand("GetCaptureLocationPoint")
				.AddArgumentSimple<int>("captureLocationPointID", captureLocationPointID)
				;
			var response = base.SendCommand<ResponseAPP_CaptureLocationPoint>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches one checklist by ID. GetChecklists below fetches many through a List&lt;int&gt;
		/// in one command.
		/// </summary>
		public ResponseViewChecklist GetChecklist(int checklistID)
		{
			var cmd = NewCommand("GetChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				;
			var response = base.SendCommand<ResponseViewChecklist>(cmd);
			return response;
		}

		/// <summary>
		/// Filters compact checklist items by a list of type IDs. The 3 belongs to the command
		/// literal and appears in all three copies of this call.
		/// </summary>
		public ResponseListChecklistCompactItem GetChecklistCompactItems3(List<int> typeIDs)
		{
			var cmd = NewCommand("GetChecklistCompactItems3")
				.AddArgument<List<int>>("typeIDs", typeIDs)
				;
			var response = base.SendCommand<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Like the other configuration getters in this file, it sends nothing beyond the shared
		/// arguments.
		/// </summary>
		public ResponseAPP_ChecklistConfiguration GetChecklistConfiguration()
		{
			var cmd = NewCommand("GetChecklistConfiguration")
				;
			var response = base.SendCommand<ResponseAPP_ChecklistConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Returns checklist folders, again selected only by the shared request info and project
		/// ID.
		/// </summary>
		public ResponseListAPP_ChecklistFolder GetChecklistFolders()
		{
			var cmd = NewCommand("GetChecklistFolders")
				;
			var response = base.SendCommand<ResponseListAPP_ChecklistFolder>(cmd);
			return response;
		}

		/// <summary>
		/// Element lookup sends the elementUniqueID string first, then buildingBaseID.
		/// </summary>
		public ResponseListChecklistCompactItem GetChecklistItemsForElement(string elementUniqueID, int buildingBaseID)
		{
			var cmd = NewCommand("GetChecklistItemsForElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = base.SendCommand<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Room lookup sends roomName, not the roomExternalID that the landing-data and
		/// bottom-sheet room calls use.
		/// </summary>
		public ResponseListChecklistCompactItem GetChecklistItemsForRoom(string roomName, int buildingBaseID)
		{
			var cmd = NewCommand("GetChecklistItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = base.SendCommand<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Zone lookup sends only the name string; no building ID is added.
		/// </summary>
		public ResponseListChecklistCompactItem GetChecklistItemsForZone(string zoneName)
		{
			var cmd = NewCommand("GetChecklistItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = base.SendCommand<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the IDs as one List&lt;int&gt; through AddArgument and returns
		/// ResponseListViewChecklist.
		/// </summary>
		public ResponseListViewChecklist GetChecklists(List<int> checklistIDs)
		{
			var cmd = NewCommand("GetChecklists")
				.AddArgument<List<int>>("checklistIDs", checklistIDs)
				;
			var response = base.SendCommand<ResponseListViewChecklist>(cmd);
			return response;
		}

		/// <summary>
		/// The literal activityId ends in lower-case d, unlike activityID in GetActivityBaseData.
		/// Keep each literal as written; the three copies of each call agree on it.
		/// </summary>
		public ResponseListAPP_ViewActivityComments GetCommentsForActivity(int activityId)
		{
			var cmd = NewCommand("GetCommentsForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				;
			var response = base.SendCommand<ResponseListAPP_ViewActivityComments>(cmd);
			return response;
		}

		/// <summary>
		/// Returns control plan configuration using only the shared arguments.
		/// </summary>
		public ResponseAPP_ControlPlanConfiguration GetControlPlanConfiguration()
		{
			var cmd = NewCommand("GetControlPlanConfiguration")
				;
			var response = base.SendCommand<ResponseAPP_ControlPlanConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// All three arguments go through AddArgument: the list of item IDs, the control plan type
		/// enum and the list of zone names.
		/// </summary>
		public ResponseAPP_ControlPlanItemsExtents GetControlPlanItemsExtents(List<int> controlPlanItemIDs, ControlPlanTypeEnum controlPlanType, List<string> zoneNames)
		{
			var cmd = NewCommand("GetControlPlanItemsExtents")
				.AddArgument<List<int>>("controlPlanItemIDs", controlPlanItemIDs)
				.AddArgument<ControlPlanTypeEnum>("controlPlanType", controlPlanType)
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			var response = base.SendCommand<ResponseAPP_ControlPlanItemsExtents>(cmd);
			return response;
		}

		/// <summary>
		/// Keyed by an argument named reflectedChecklistID rather than by a registration ID.
		/// </summary>
		public ResponseAPP_ControlPlanRegistration GetControlPlanRegistration(int reflectedChecklistID)
		{
			var cmd = NewCommand("GetControlPlanRegistration")
				.AddArgumentSimple<int>("reflectedChecklistID", reflectedChecklistID)
				;
			var response = base.SendCommand<ResponseAPP_ControlPlanRegistration>(cmd);
			return response;
		}

		/// <summary>
		/// Plural form of the call above, taking a List&lt;int&gt; of the same kind of checklist
		/// ID.
		/// </summary>
		public ResponseListAPP_ControlPlanRegistration GetControlPlanRegistrations(List<int> reflectedChecklistIDs)
		{
			var cmd = NewCommand("GetControlPlanRegistrations")
				.AddArgument<List<int>>("reflectedChecklistIDs", reflectedChecklistIDs)
				;
			var response = base.SendCommand<ResponseListAPP_ControlPlanRegistration>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches the activities card for a dashboard; each card has its own command with no
		/// per-call arguments.
		/// </summary>
		public ResponseAPP_DashboardActivitiesCard GetDashboardActivitiesCard()
		{
			var cmd = NewCommand("GetDashboardActivitiesCard")
				;
			var response = base.SendCommand<ResponseAPP_DashboardActivitiesCard>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches the announcement card on its own.
		/// </summary>
		public ResponseAPP_DashboardAnnouncementCard GetDashboardAnnouncementCard()
		{
			var cmd = NewCommand("GetDashboardAnnouncementCard")
				;
			var response = base.SendCommand<ResponseAPP_DashboardAnnouncementCard>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches the inbox card on its own.
		/// </summary>
		public ResponseAPP_DashboardInboxCard GetDashboardInboxCard()
		{
			var cmd = NewCommand("GetDashboardInboxCard")
				;
			var response = base.SendCommand<ResponseAPP_DashboardInboxCard>(cmd);
			return response;
		}

		/// <summary>
		/// Returns ResponseData, a generic wrapper, rather than a typed draft. GetDrafts below
		/// returns the typed ResponseListAPP_Draft.
		/// </summary>
		public ResponseData GetDraft(int draftID)
		{
			var cmd = NewCommand("GetDraft")
				.AddArgumentSimple<int>("draftID", draftID)
				;
			var response = base.SendCommand<ResponseData>(cmd);
			return response;
		}

		/// <summary>
		/// Lists drafts as typed items using only the shared arguments.
		/// </summary>
		public ResponseListAPP_Draft GetDrafts()
		{
			var cmd = NewCommand("GetDrafts")
				;
			var response = base.SendCommand<ResponseListAPP_Draft>(cmd);
			return response;
		}

		/// <summary>
		/// Batch form of GetDraft: one List&lt;int&gt; in, one ResponseListData out.
		/// </summary>
		public ResponseListData GetDraftsData(List<int> draftIDs)
		{
			var cmd = NewCommand("GetDraftsData")
				.AddArgument<List<int>>("draftIDs", draftIDs)
				;
			var response = base.SendCommand<ResponseListData>(cmd);
			return response;
		}

		/// <summary>
		/// Uses the same nullable listID pattern as FileStoreGetFileInformation3, with drawingID in
		/// place of uploadID.
		/// </summary>
		public ResponseListAPP_DrawingLink GetDrawingLinks2(int drawingID, APP_FileStoreFolderTypeEnum type, int? listID)
		{
			var cmd = NewCommand("GetDrawingLinks2")
				.AddArgumentSimple<int>("drawingID", drawingID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			var response = base.SendCommand<ResponseListAPP_DrawingLink>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches the markups of one drawing by drawingID.
		/// </summary>
		public ResponseListAPP_DrawingMarkup GetDrawingMarkups(int drawingID)
		{
			var cmd = NewCommand("GetDrawingMarkups")
				.AddArgumentSimple<int>("drawingID", drawingID)
				;
			var response = base.SendCommand<ResponseListAPP_DrawingMarkup>(cmd);
			return response;
		}

		/// <summary>
		/// Returns a ResponseArrayByte; this method does not interpret the bytes.
		/// </summary>
		public ResponseArrayByte GetEPSGGrid()
		{
			var cmd = NewCommand("GetEPSGGrid")
				;
			var response = base.SendCommand<ResponseArrayByte>(cmd);
			return response;
		}

		/// <summary>
		/// Returns ResponseListAPP_AddressBookUser, the same type GetProjectUsers2 returns, so both
		/// lists fit the same handling code.
		/// </summary>
		public ResponseListAPP_AddressBookUser GetFreeBimProjectUsers2()
		{
			var cmd = NewCommand("GetFreeBimProjectUsers2")
				;
			var response = base.SendCommand<ResponseListAPP_AddressBookUser>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments. The matching request object is sent by
		/// SendFreeBimPromotionRequest further down.
		/// </summary>
		public ResponseAPP_FreeBimPromotion GetFreeBimPromotion()
		{
			var cmd = NewCommand("GetFreeBimPromotion")
				;
			var response = base.SendCommand<ResponseAPP_FreeBimPromotion>(cmd);
			return response;
		}

		/// <summary>
		/// Returns a ResponseListAPP_Group, sending only the shared arguments.
		/// </summary>
		public ResponseListAPP_Group GetGroups()
		{
			var cmd = NewCommand("GetGroups")
				;
			var response = base.SendCommand<ResponseListAPP_Group>(cmd);
			return response;
		}

		/// <summary>
		/// Passes the ID of the drawing the caller currently holds and returns a version-check
		/// response. This client makes no comparison of its own.
		/// </summary>
		public ResponseDrawingVersionCheck GetLatestDrawing(int currentDrawingID)
		{
			var cmd = NewCommand("GetLatestDrawing")
				.AddArgumentSimple<int>("currentDrawingID", currentDrawingID)
				;
			var response = base.SendCommand<ResponseDrawingVersionCheck>(cmd);
			return response;
		}

		/// <summary>
		/// Takes taskIDs, siteUserIDs and frontPageTemplateID in the same order as NotifyTaskUsers.
		/// It returns a list of TaskNotificationTemplatePDF, the element type NotifyTaskUsers
		/// accepts as frontPagePDFs.
		/// </summary>
		public ResponseListTaskNotificationTemplatePDF GetNotifyTaskUserAttachmentUrls(List<int> taskIDs, List<int> siteUserIDs, int frontPageTemplateID)
		{
			var cmd = NewCommand("GetNotifyTaskUserAttachmentUrls")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			var response = base.SendCommand<ResponseListTaskNotificationTemplatePDF>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments and returns the address as a ResponseString.
		/// </summary>
		public ResponseString GetPrintServiceAddress()
		{
			var cmd = NewCommand("GetPrintServiceAddress")
				;
			var response = base.SendCommand<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// The command literal ends in 3 while the response type is ResponseProject2. The two
		/// numbers are independent; neither follows from the other.
		/// </summary>
		public ResponseProject2 GetProject3()
		{
			var cmd = NewCommand("GetProject3")
				;
			var response = base.SendCommand<ResponseProject2>(cmd);
			return response;
		}

		/// <summary>
		/// Compact project items with no per-call arguments.
		/// </summary>
		public ResponseListProjectCompactItem3 GetProjectCompactItems3()
		{
			var cmd = NewCommand("GetProjectCompactItems3")
				;
			var response = base.SendCommand<ResponseListProjectCompactItem3>(cmd);
			return response;
		}

		/// <summary>
		/// Project configuration, sent with only the shared arguments.
		/// </summary>
		public ResponseAPP_ProjectConfiguration GetProjectConfiguration()
		{
			var cmd = NewCommand("GetProjectConfiguration")
				;
			var response = base.SendCommand<ResponseAPP_ProjectConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Carries two project numbers. On a client built for project 42,
		/// GetProjectServiceBaseUrl(7) sends projectID 42 from NewCommand and requestedProjectID 7
		/// from this line.
		/// </summary>
		public ResponseString GetProjectServiceBaseUrl(int requestedProjectID)
		{
			var cmd = NewCommand("GetProjectServiceBaseUrl")
				.AddArgumentSimple<int>("requestedProjectID", requestedProjectID)
				;
			var response = base.SendCommand<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Project users, returned in the address-book list type.
		/// </summary>
		public ResponseListAPP_AddressBookUser GetProjectUsers2()
		{
			var cmd = NewCommand("GetProjectUsers2")
				;
			var response = base.SendCommand<ResponseListAPP_AddressBookUser>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the URL string as given; no parsing or validation happens here.
		/// </summary>
		public ResponseAPP_DrawingQRInfo GetQRDrawingInfo(string url)
		{
			var cmd = NewCommand("GetQRDrawingInfo")
				.AddArgumentSimple("url", url)
				;
			var response = base.SendCommand<ResponseAPP_DrawingQRInfo>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches responsible details by roleID.
		/// </summary>
		public ResponseAPP_ResponsibleDetails GetResponsibleDetails(int roleID)
		{
			var cmd = NewCommand("GetResponsibleDetails")
				.AddArgumentSimple<int>("roleID", roleID)
				;
			var response = base.SendCommand<ResponseAPP_ResponsibleDetails>(cmd);
			return response;
		}

		/// <summary>
		/// Sends buildingBaseID first, then roomExternalID, the same order as
		/// GetBuildingElementLandingDataQR.
		/// </summary>
		public ResponseAPP_LandingData GetRoomLandingDataQR(int buildingBaseID, string roomExternalID)
		{
			var cmd = NewCommand("GetRoomLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				;
			var response = base.SendCommand<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Fetches one task by taskID as ResponseAPP_Task.
		/// </summary>
		public ResponseAPP_Task GetTask(int taskID)
		{
			var cmd = NewCommand("GetTask")
				.AddArgumentSimple<int>("taskID", taskID)
				;
			var response = base.SendCommand<ResponseAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Filters are a List of FolderFilterKindEnum passed through AddArgument. An empty list is
		/// still attached as an argument.
		/// </summary>
		public ResponseListTaskCompactItem GetTaskCompactItems4(List<FolderFilterKindEnum> filters)
		{
			var cmd = NewCommand("GetTaskCompactItems4")
				.AddArgument<List<FolderFilterKindEnum>>("filters", filters)
				;
			var response = base.SendCommand<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Selects compact task items by a single viewID instead of a filter list.
		/// </summary>
		public ResponseListTaskCompactItem GetTaskCompactItemsByViewID(int viewID)
		{
			var cmd = NewCommand("GetTaskCompactItemsByViewID")
				.AddArgumentSimple<int>("viewID", viewID)
				;
			var response = base.SendCommand<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task configuration, sent with only the shared arguments.
		/// </summary>
		public ResponseAPP_TaskConfiguration GetTaskConfiguration()
		{
			var cmd = NewCommand("GetTaskConfiguration")
				;
			var response = base.SendCommand<ResponseAPP_TaskConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Returns task folders as ResponseAPP_TaskFolderResult rather than a list type.
		/// </summary>
		public ResponseAPP_TaskFolderResult GetTaskFolders2()
		{
			var cmd = NewCommand("GetTaskFolders2")
				;
			var response = base.SendCommand<ResponseAPP_TaskFolderResult>(cmd);
			return response;
		}

		/// <summary>
		/// Task counterpart of GetChecklistItemsForElement. Note the different name,
		/// BuildingElement rather than Element, in both the method and the literal.
		/// </summary>
		public ResponseListTaskCompactItem GetTaskItemsForBuildingElement(string elementUniqueID, int buildingBaseID)
		{
			var cmd = NewCommand("GetTaskItemsForBuildingElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = base.SendCommand<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task counterpart of GetChecklistItemsForRoom, with roomName first and buildingBaseID
		/// second.
		/// </summary>
		public ResponseListTaskCompactItem GetTaskItemsForRoom(string roomName, int buildingBaseID)
		{
			var cmd = NewCommand("GetTaskItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = base.SendCommand<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task counterpart of GetChecklistItemsForZone, selected by zone name only.
		/// </summary>
		public ResponseListTaskCompactItem GetTaskItemsForZone(string zoneName)
		{
			var cmd = NewCommand("GetTaskItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = base.SendCommand<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Batch form of GetTask: a List&lt;int&gt; in, ResponseListAPP_Task out.
		/// </summary>
		public ResponseListAPP_Task GetTasks(List<int> taskIDs)
		{
			var cmd = NewCommand("GetTasks")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			var response = base.SendCommand<ResponseListAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Takes no per-call arguments and returns ResponseAPP_UserActivities.
		/// </summary>
		public ResponseAPP_UserActivities GetUserActivities()
		{
			var cmd = NewCommand("GetUserActivities")
				;
			var response = base.SendCommand<ResponseAPP_UserActivities>(cmd);
			return response;
		}

		/// <summary>
		/// Read side of CommitUserProfile.
		/// </summary>
		public ResponseUserProfileData GetUserProfile()
		{
			var cmd = NewCommand("GetUserProfile")
				;
			var response = base.SendCommand<ResponseUserProfileData>(cmd);
			return response;
		}

		/// <summary>
		/// Takes a list of task IDs but returns one ResponseViewTaskReminder, not a list.
		/// </summary>
		public ResponseViewTaskReminder GetViewTaskReminder(List<int> taskIDs)
		{
			var cmd = NewCommand("GetViewTaskReminder")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			var response = base.SendCommand<ResponseViewTaskReminder>(cmd);
			return response;
		}

		/// <summary>
		/// Unlike the room and element landing calls, this one has no QR suffix and no building ID;
		/// only the zone name is sent.
		/// </summary>
		public ResponseAPP_LandingData GetZoneLandingData(string zoneName)
		{
			var cmd = NewCommand("GetZoneLandingData")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = base.SendCommand<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the address string under invitationEmail without any format check.
		/// </summary>
		public RemoteResponse InviteFreeBimUser(string invitationEmail)
		{
			var cmd = NewCommand("InviteFreeBimUser")
				.AddArgumentSimple("invitationEmail", invitationEmail)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Works like BackupFile2 but takes a database name and sends the whole file as one byte
		/// array named databaseFileBytes.
		/// </summary>
		public RemoteResponse MigrationBackupDatabase(string databaseName, byte[] databaseFileBytes)
		{
			var cmd = NewCommand("MigrationBackupDatabase")
				.AddArgumentSimple("databaseName", databaseName)
				.AddArgument<byte[]>("databaseFileBytes", databaseFileBytes)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Seven arguments in fixed order. useFrontPageTemplate and frontPagePDFs are added
		/// independently, so passing false with a non-empty list still attaches the list.
		/// </summary>
		public RemoteResponse NotifyTaskUsers(List<int> taskIDs, List<int> siteUserIDs, string message, bool logToTask, bool useFrontPageTemplate, List<TaskNotificationTemplatePDF> frontPagePDFs, int frontPageTemplateID)
		{
			var cmd = NewCommand("NotifyTaskUsers")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple("message", message)
				.AddArgumentSimple<bool>("logToTask", logToTask)
				.AddArgumentSimple<bool>("useFrontPageTemplate", useFrontPageTemplate)
				.AddArgument<List<TaskNotificationTemplatePDF>>("frontPagePDFs", frontPagePDFs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Print calls in this file return ResponseString; this method does not read or follow the
		/// returned string.
		/// </summary>
		public ResponseString PrintBuildingPart(int buildingPartID)
		{
			var cmd = NewCommand("PrintBuildingPart")
				.AddArgumentSimple<int>("buildingPartID", buildingPartID)
				;
			var response = base.SendCommand<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Export options travel as one ChecklistExportSettings object through AddArgument.
		/// </summary>
		public ResponseString PrintChecklist(int checklistID, ChecklistExportSettings settings)
		{
			var cmd = NewCommand("PrintChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				.AddArgument<ChecklistExportSettings>("settings", settings)
				;
			var response = base.SendCommand<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// includeAttachments and largeImages are both bools in that order, so swapping them at a
		/// call site compiles and sends each value under the other's name.
		/// </summary>
		public ResponseString PrintPdfReport(int taskID, bool includeAttachments, bool largeImages)
		{
			var cmd = NewCommand("PrintPdfReport")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple<bool>("includeAttachments", includeAttachments)
				.AddArgumentSimple<bool>("largeImages", largeImages)
				;
			var response = base.SendCommand<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Counterpart of AcceptInvitation, with the same shape and no per-call arguments.
		/// </summary>
		public RemoteResponse RejectInvitation()
		{
			var cmd = NewCommand("RejectInvitation")
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the message text as one string argument.
		/// </summary>
		public RemoteResponse ReportError(string message)
		{
			var cmd = NewCommand("ReportError")
				.AddArgumentSimple("message", message)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// taskID is followed by four strings, all through AddArgumentSimple. As far as this method
		/// is concerned, any of them may be null or empty.
		/// </summary>
		public RemoteResponse RequestExternalInputForTask(int taskID, string email, string name, string companyName, string message)
		{
			var cmd = NewCommand("RequestExternalInputForTask")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple("email", email)
				.AddArgumentSimple("name", name)
				.AddArgumentSimple("companyName", companyName)
				.AddArgumentSimple("message", message)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends a PostTask, the type CommitTask4 takes, under the name draft instead of task, and
		/// returns ResponseAPP_Draft.
		/// </summary>
		public ResponseAPP_Draft SaveDraft2(PostTask draft)
		{
			var cmd = NewCommand("SaveDraft2")
				.AddArgument<PostTask>("draft", draft)
				;
			var response = base.SendCommand<ResponseAPP_Draft>(cmd);
			return response;
		}

		/// <summary>
		/// Sends the promotion request as one composite argument named request.
		/// </summary>
		public RemoteResponse SendFreeBimPromotionRequest(APP_FreeBimPromotionRequest request)
		{
			var cmd = NewCommand("SendFreeBimPromotionRequest")
				.AddArgument<APP_FreeBimPromotionRequest>("request", request)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// The status enum goes through AddArgument, and the ID literal is activityId with a
		/// lower-case d, as in GetCommentsForActivity.
		/// </summary>
		public RemoteResponse SetStatusForActivity(int activityId, ActivityStatusEnum status)
		{
			var cmd = NewCommand("SetStatusForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				.AddArgument<ActivityStatusEnum>("status", status)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Sends id, then title; this method applies no length or empty check to title.
		/// </summary>
		public RemoteResponse UpdateQuickField2(int id, string title)
		{
			var cmd = NewCommand("UpdateQuickField2")
				.AddArgumentSimple<int>("id", id)
				.AddArgumentSimple("title", title)
				;
			var response = base.SendCommand<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Callback form of AcceptInvitation. It builds the same command, then hands it to
		/// BeginSendCommand with an error handler taking (Exception, XElement) and a callback
		/// taking the typed response. It returns void as soon as BeginSendCommand returns, so
		/// results reach the caller only through those delegates. Neither delegate is null-checked
		/// here; every Begin method below follows this pattern.
		/// </summary>
		public void BeginAcceptInvitation(Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("AcceptInvitation")
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of AddCommentToActivity; the callback receives a RemoteResponse.
		/// </summary>
		public void BeginAddCommentToActivity(APP_PostActivityComment postActivityComment, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("AddCommentToActivity")
				.AddArgument<APP_PostActivityComment>("postActivityComment", postActivityComment)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of AddGroupUser. The callback is typed Action&lt;ResponseAddUserResult&gt;
		/// to match the blocking return type.
		/// </summary>
		public void BeginAddGroupUser(int siteUserID, int groupID, Action<Exception, XElement> errorhandler, Action<ResponseAddUserResult> callback)
		{
			var cmd = NewCommand("AddGroupUser")
				.AddArgumentSimple<int>("siteUserID", siteUserID)
				.AddArgumentSimple<int>("groupID", groupID)
				;
			base.BeginSendCommand<ResponseAddUserResult>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of BackupFile2. The byte array is attached before the send begins, so the
		/// caller should not assume the array is finished with when this method returns.
		/// </summary>
		public void BeginBackupFile2(string folderName, string fileName, byte[] fileBytes, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("BackupFile2")
				.AddArgumentSimple("folderName", folderName)
				.AddArgumentSimple("fileName", fileName)
				.AddArgument<byte[]>("fileBytes", fileBytes)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CommitCaptureLocationPoint.
		/// </summary>
		public void BeginCommitCaptureLocationPoint(APP_PostCaptureLocationPoint postCaptureLocationPoint, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("CommitCaptureLocationPoint")
				.AddArgument<APP_PostCaptureLocationPoint>("postCaptureLocationPoint", postCaptureLocationPoint)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CommitChecklist4, with the flag after the checklist as in the blocking
		/// version.
		/// </summary>
		public void BeginCommitChecklist4(PostChecklist checklist, bool isHoldPointsChecklist, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("CommitChecklist4")
				.AddArgument<PostChecklist>("checklist", checklist)
				.AddArgumentSimple<bool>("isHoldPointsChecklist", isHoldPointsChecklist)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CommitControlPlanRegistration.
		/// </summary>
		public void BeginCommitControlPlanRegistration(APP_PostControlPlanRegistration controlPlanRegistration, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("CommitControlPlanRegistration")
				.AddArgument<APP_PostControlPlanRegistration>("controlPlanRegistration", controlPlanRegistration)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CommitTask4; its callback takes ResponseAPP_Task, the same type
		/// BeginGetTask delivers.
		/// </summary>
		public void BeginCommitTask4(PostTask task, Action<Exception, XElement> errorhandler, Action<ResponseAPP_Task> callback)
		{
			var cmd = NewCommand("CommitTask4")
				.AddArgument<PostTask>("task", task)
				;
			base.BeginSendCommand<ResponseAPP_Task>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CommitUserProfile.
		/// </summary>
		public void BeginCommitUserProfile(UserProfileData data, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("CommitUserProfile")
				.AddArgument<UserProfileData>("data", data)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of CreateBinaryStoreUploadSlots, delivering ResponseListString.
		/// </summary>
		public void BeginCreateBinaryStoreUploadSlots(int numberOfSlots, Action<Exception, XElement> errorhandler, Action<ResponseListString> callback)
		{
			var cmd = NewCommand("CreateBinaryStoreUploadSlots")
				.AddArgumentSimple<int>("numberOfSlots", numberOfSlots)
				;
			base.BeginSendCommand<ResponseListString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of DeleteDraft, still keyed by the string draftGuid.
		/// </summary>
		public void BeginDeleteDraft(string draftGuid, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("DeleteDraft")
				.AddArgumentSimple("draftGuid", draftGuid)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetDistributionListFiles2.
		/// </summary>
		public void BeginFileStoreGetDistributionListFiles2(int distributionListID, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFiles2")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the distribution-list master-ID lookup; the list argument comes before
		/// the two delegates.
		/// </summary>
		public void BeginFileStoreGetDistributionListFilesByMasterID(int distributionListID, List<int> assetMasterIDs, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFilesByMasterID")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetDistributionLists2. The delegates are its only parameters.
		/// </summary>
		public void BeginFileStoreGetDistributionLists2(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_DistributionList> callback)
		{
			var cmd = NewCommand("FileStoreGetDistributionLists2")
				;
			base.BeginSendCommand<ResponseListAPP_DistributionList>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetDrawingFileMappings.
		/// </summary>
		public void BeginFileStoreGetDrawingFileMappings(List<int> drawingIDs, Action<Exception, XElement> errorhandler, Action<ResponseListDrawingFileMapping> callback)
		{
			var cmd = NewCommand("FileStoreGetDrawingFileMappings")
				.AddArgument<List<int>>("drawingIDs", drawingIDs)
				;
			base.BeginSendCommand<ResponseListDrawingFileMapping>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetFileInformation3, with the same nullable listID handling.
		/// </summary>
		public void BeginFileStoreGetFileInformation3(int uploadID, APP_FileStoreFolderTypeEnum type, int? listID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_FileInformation> callback)
		{
			var cmd = NewCommand("FileStoreGetFileInformation3")
				.AddArgumentSimple<int>("uploadID", uploadID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			base.BeginSendCommand<ResponseAPP_FileInformation>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetFiles2.
		/// </summary>
		public void BeginFileStoreGetFiles2(APP_FileStoreFolderTypeEnum type, int folderID, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetFiles2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("folderID", folderID)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetFilesByMasterID2.
		/// </summary>
		public void BeginFileStoreGetFilesByMasterID2(APP_FileStoreFolderTypeEnum type, List<int> assetMasterIDs, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetFilesByMasterID2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetFolders2; the callback takes the generic ResponseResult.
		/// </summary>
		public void BeginFileStoreGetFolders2(APP_FileStoreFolderTypeEnum type, int latestLogID, Action<Exception, XElement> errorhandler, Action<ResponseResult> callback)
		{
			var cmd = NewCommand("FileStoreGetFolders2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("latestLogID", latestLogID)
				;
			base.BeginSendCommand<ResponseResult>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetLatestLogID, delivering ResponseInt.
		/// </summary>
		public void BeginFileStoreGetLatestLogID(Action<Exception, XElement> errorhandler, Action<ResponseInt> callback)
		{
			var cmd = NewCommand("FileStoreGetLatestLogID")
				;
			base.BeginSendCommand<ResponseInt>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetUpdatedFiles3.
		/// </summary>
		public void BeginFileStoreGetUpdatedFiles3(APP_FileStoreUpdatedFilesData data, Action<Exception, XElement> errorhandler, Action<ResponseAPP_FileStoreUpdatedFiles> callback)
		{
			var cmd = NewCommand("FileStoreGetUpdatedFiles3")
				.AddArgument<APP_FileStoreUpdatedFilesData>("data", data)
				;
			base.BeginSendCommand<ResponseAPP_FileStoreUpdatedFiles>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetUploadInfo2.
		/// </summary>
		public void BeginFileStoreGetUploadInfo2(Action<Exception, XElement> errorhandler, Action<ResponseAPP_FileUpload> callback)
		{
			var cmd = NewCommand("FileStoreGetUploadInfo2")
				;
			base.BeginSendCommand<ResponseAPP_FileUpload>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetVersionSetFiles.
		/// </summary>
		public void BeginFileStoreGetVersionSetFiles(int versionSetID, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFiles")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetVersionSetFilesByMasterID.
		/// </summary>
		public void BeginFileStoreGetVersionSetFilesByMasterID(int versionSetID, List<int> assetMasterIDs, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_FileStoreFile> callback)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFilesByMasterID")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			base.BeginSendCommand<ResponseListAPP_FileStoreFile>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreGetVersionSets.
		/// </summary>
		public void BeginFileStoreGetVersionSets(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_VersionSet> callback)
		{
			var cmd = NewCommand("FileStoreGetVersionSets")
				;
			base.BeginSendCommand<ResponseListAPP_VersionSet>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreSearch2; the four search arguments keep their order ahead of
		/// the delegates.
		/// </summary>
		public void BeginFileStoreSearch2(string search, APP_FileStoreFolderTypeEnum type, int containerID, bool onlyThisFolder, Action<Exception, XElement> errorhandler, Action<ResponseAPP_FileStoreSearch> callback)
		{
			var cmd = NewCommand("FileStoreSearch2")
				.AddArgumentSimple("search", search)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("containerID", containerID)
				.AddArgumentSimple<bool>("onlyThisFolder", onlyThisFolder)
				;
			base.BeginSendCommand<ResponseAPP_FileStoreSearch>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of FileStoreUpload.
		/// </summary>
		public void BeginFileStoreUpload(APP_FileUploadData data, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("FileStoreUpload")
				.AddArgument<APP_FileUploadData>("data", data)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the announcement count query; fromDate still goes through
		/// AddArgument&lt;DateTime&gt;.
		/// </summary>
		public void BeginGetActiveAnnouncementCountSinceDateTime(DateTime fromDate, Action<Exception, XElement> errorhandler, Action<ResponseInt> callback)
		{
			var cmd = NewCommand("GetActiveAnnouncementCountSinceDateTime")
				.AddArgument<DateTime>("fromDate", fromDate)
				;
			base.BeginSendCommand<ResponseInt>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetActiveAnnouncements.
		/// </summary>
		public void BeginGetActiveAnnouncements(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_Announcement> callback)
		{
			var cmd = NewCommand("GetActiveAnnouncements")
				;
			base.BeginSendCommand<ResponseListAPP_Announcement>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetActivitiesForZone, keyed by int zoneID.
		/// </summary>
		public void BeginGetActivitiesForZone(int zoneID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ActivityItemsForZone> callback)
		{
			var cmd = NewCommand("GetActivitiesForZone")
				.AddArgumentSimple<int>("zoneID", zoneID)
				;
			base.BeginSendCommand<ResponseAPP_ActivityItemsForZone>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetActivityBaseData.
		/// </summary>
		public void BeginGetActivityBaseData(int activityID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ActivityBaseData> callback)
		{
			var cmd = NewCommand("GetActivityBaseData")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			base.BeginSendCommand<ResponseAPP_ActivityBaseData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetActivityOverview.
		/// </summary>
		public void BeginGetActivityOverview(int activityID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ActivityOverview> callback)
		{
			var cmd = NewCommand("GetActivityOverview")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			base.BeginSendCommand<ResponseAPP_ActivityOverview>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetAnnouncement.
		/// </summary>
		public void BeginGetAnnouncement(int announcementID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_Announcement> callback)
		{
			var cmd = NewCommand("GetAnnouncement")
				.AddArgumentSimple<int>("announcementID", announcementID)
				;
			base.BeginSendCommand<ResponseAPP_Announcement>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetBottomSheetDetailsForRoom. The six room arguments precede the two
		/// delegates in the same order as the blocking version.
		/// </summary>
		public void BeginGetBottomSheetDetailsForRoom(int buildingID, string roomExternalID, int buildingBaseID, string roomDisplayName, string roomNumber, string roomName, Action<Exception, XElement> errorhandler, Action<ResponseAPP_DrawingBottomSheetItemDetails> callback)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForRoom")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomDisplayName", roomDisplayName)
				.AddArgumentSimple("roomNumber", roomNumber)
				.AddArgumentSimple("roomName", roomName)
				;
			base.BeginSendCommand<ResponseAPP_DrawingBottomSheetItemDetails>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetBottomSheetDetailsForZones.
		/// </summary>
		public void BeginGetBottomSheetDetailsForZones(List<string> zoneNames, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_DrawingBottomSheetItemDetails> callback)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForZones")
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			base.BeginSendCommand<ResponseListAPP_DrawingBottomSheetItemDetails>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetBuildingElementLandingDataQR.
		/// </summary>
		public void BeginGetBuildingElementLandingDataQR(int buildingBaseID, string elementUniqueID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_LandingData> callback)
		{
			var cmd = NewCommand("GetBuildingElementLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				;
			base.BeginSendCommand<ResponseAPP_LandingData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetCaptureCompactItems.
		/// </summary>
		public void BeginGetCaptureCompactItems(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_CaptureCompactItem> callback)
		{
			var cmd = NewCommand("GetCaptureCompactItems")
				;
			base.BeginSendCommand<ResponseListAPP_CaptureCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetCaptureLocationPoint.
		/// </summary>
		public void BeginGetCaptureLocationPoint(int captureLocationPointID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_CaptureLocationPoint> callback)
		{
			var cmd = NewCommand("GetCaptureLocationPoint")
				.AddArgumentSimple<int>("captureLocationPointID", captureLocationPointID)
				;
			base.BeginSendCommand<ResponseAPP_CaptureLocationPoint>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklist.
		/// </summary>
		public void BeginGetChecklist(int checklistID, Action<Exception, XElement> errorhandler, Action<ResponseViewChecklist> callback)
		{
			var cmd = NewCommand("GetChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				;
			base.BeginSendCommand<ResponseViewChecklist>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistCompactItems3.
		/// </summary>
		public void BeginGetChecklistCompactItems3(List<int> typeIDs, Action<Exception, XElement> errorhandler, Action<ResponseListChecklistCompactItem> callback)
		{
			var cmd = NewCommand("GetChecklistCompactItems3")
				.AddArgument<List<int>>("typeIDs", typeIDs)
				;
			base.BeginSendCommand<ResponseListChecklistCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistConfiguration.
		/// </summary>
		public void BeginGetChecklistConfiguration(Action<Exception, XElement> errorhandler, Action<ResponseAPP_ChecklistConfiguration> callback)
		{
			var cmd = NewCommand("GetChecklistConfiguration")
				;
			base.BeginSendCommand<ResponseAPP_ChecklistConfiguration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistFolders.
		/// </summary>
		public void BeginGetChecklistFolders(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_ChecklistFolder> callback)
		{
			var cmd = NewCommand("GetChecklistFolders")
				;
			base.BeginSendCommand<ResponseListAPP_ChecklistFolder>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistItemsForElement, element ID first.
		/// </summary>
		public void BeginGetChecklistItemsForElement(string elementUniqueID, int buildingBaseID, Action<Exception, XElement> errorhandler, Action<ResponseListChecklistCompactItem> callback)
		{
			var cmd = NewCommand("GetChecklistItemsForElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			base.BeginSendCommand<ResponseListChecklistCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistItemsForRoom.
		/// </summary>
		public void BeginGetChecklistItemsForRoom(string roomName, int buildingBaseID, Action<Exception, XElement> errorhandler, Action<ResponseListChecklistCompactItem> callback)
		{
			var cmd = NewCommand("GetChecklistItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			base.BeginSendCommand<ResponseListChecklistCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklistItemsForZone.
		/// </summary>
		public void BeginGetChecklistItemsForZone(string zoneName, Action<Exception, XElement> errorhandler, Action<ResponseListChecklistCompactItem> callback)
		{
			var cmd = NewCommand("GetChecklistItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			base.BeginSendCommand<ResponseListChecklistCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetChecklists.
		/// </summary>
		public void BeginGetChecklists(List<int> checklistIDs, Action<Exception, XElement> errorhandler, Action<ResponseListViewChecklist> callback)
		{
			var cmd = NewCommand("GetChecklists")
				.AddArgument<List<int>>("checklistIDs", checklistIDs)
				;
			base.BeginSendCommand<ResponseListViewChecklist>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetCommentsForActivity; the literal keeps activityId with a lower-case
		/// d.
		/// </summary>
		public void BeginGetCommentsForActivity(int activityId, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_ViewActivityComments> callback)
		{
			var cmd = NewCommand("GetCommentsForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				;
			base.BeginSendCommand<ResponseListAPP_ViewActivityComments>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetControlPlanConfiguration.
		/// </summary>
		public void BeginGetControlPlanConfiguration(Action<Exception, XElement> errorhandler, Action<ResponseAPP_ControlPlanConfiguration> callback)
		{
			var cmd = NewCommand("GetControlPlanConfiguration")
				;
			base.BeginSendCommand<ResponseAPP_ControlPlanConfiguration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetControlPlanItemsExtents.
		/// </summary>
		public void BeginGetControlPlanItemsExtents(List<int> controlPlanItemIDs, ControlPlanTypeEnum controlPlanType, List<string> zoneNames, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ControlPlanItemsExtents> callback)
		{
			var cmd = NewCommand("GetControlPlanItemsExtents")
				.AddArgument<List<int>>("controlPlanItemIDs", controlPlanItemIDs)
				.AddArgument<ControlPlanTypeEnum>("controlPlanType", controlPlanType)
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			base.BeginSendCommand<ResponseAPP_ControlPlanItemsExtents>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetControlPlanRegistration.
		/// </summary>
		public void BeginGetControlPlanRegistration(int reflectedChecklistID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ControlPlanRegistration> callback)
		{
			var cmd = NewCommand("GetControlPlanRegistration")
				.AddArgumentSimple<int>("reflectedChecklistID", reflectedChecklistID)
				;
			base.BeginSendCommand<ResponseAPP_ControlPlanRegistration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetControlPlanRegistrations.
		/// </summary>
		public void BeginGetControlPlanRegistrations(List<int> reflectedChecklistIDs, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_ControlPlanRegistration> callback)
		{
			var cmd = NewCommand("GetControlPlanRegistrations")
				.AddArgument<List<int>>("reflectedChecklistIDs", reflectedChecklistIDs)
				;
			base.BeginSendCommand<ResponseListAPP_ControlPlanRegistration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDashboardActivitiesCard.
		/// </summary>
		public void BeginGetDashboardActivitiesCard(Action<Exception, XElement> errorhandler, Action<ResponseAPP_DashboardActivitiesCard> callback)
		{
			var cmd = NewCommand("GetDashboardActivitiesCard")
				;
			base.BeginSendCommand<ResponseAPP_DashboardActivitiesCard>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDashboardAnnouncementCard.
		/// </summary>
		public void BeginGetDashboardAnnouncementCard(Action<Exception, XElement> errorhandler, Action<ResponseAPP_DashboardAnnouncementCard> callback)
		{
			var cmd = NewCommand("GetDashboardAnnouncementCard")
				;
			base.BeginSendCommand<ResponseAPP_DashboardAnnouncementCard>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDashboardInboxCard.
		/// </summary>
		public void BeginGetDashboardInboxCard(Action<Exception, XElement> errorhandler, Action<ResponseAPP_DashboardInboxCard> callback)
		{
			var cmd = NewCommand("GetDashboardInboxCard")
				;
			base.BeginSendCommand<ResponseAPP_DashboardInboxCard>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDraft; the callback receives the generic ResponseData.
		/// </summary>
		public void BeginGetDraft(int draftID, Action<Exception, XElement> errorhandler, Action<ResponseData> callback)
		{
			var cmd = NewCommand("GetDraft")
				.AddArgumentSimple<int>("draftID", draftID)
				;
			base.BeginSendCommand<ResponseData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDrafts.
		/// </summary>
		public void BeginGetDrafts(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_Draft> callback)
		{
			var cmd = NewCommand("GetDrafts")
				;
			base.BeginSendCommand<ResponseListAPP_Draft>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDraftsData.
		/// </summary>
		public void BeginGetDraftsData(List<int> draftIDs, Action<Exception, XElement> errorhandler, Action<ResponseListData> callback)
		{
			var cmd = NewCommand("GetDraftsData")
				.AddArgument<List<int>>("draftIDs", draftIDs)
				;
			base.BeginSendCommand<ResponseListData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDrawingLinks2.
		/// </summary>
		public void BeginGetDrawingLinks2(int drawingID, APP_FileStoreFolderTypeEnum type, int? listID, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_DrawingLink> callback)
		{
			var cmd = NewCommand("GetDrawingLinks2")
				.AddArgumentSimple<int>("drawingID", drawingID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			base.BeginSendCommand<ResponseListAPP_DrawingLink>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetDrawingMarkups.
		/// </summary>
		public void BeginGetDrawingMarkups(int drawingID, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_DrawingMarkup> callback)
		{
			var cmd = NewCommand("GetDrawingMarkups")
				.AddArgumentSimple<int>("drawingID", drawingID)
				;
			base.BeginSendCommand<ResponseListAPP_DrawingMarkup>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetEPSGGrid; the callback receives the raw byte response.
		/// </summary>
		public void BeginGetEPSGGrid(Action<Exception, XElement> errorhandler, Action<ResponseArrayByte> callback)
		{
			var cmd = NewCommand("GetEPSGGrid")
				;
			base.BeginSendCommand<ResponseArrayByte>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the second project-users lookup above, delivering the address-book list
		/// type.
		/// </summary>
		public void BeginGetFreeBimProjectUsers2(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_AddressBookUser> callback)
		{
			var cmd = NewCommand("GetFreeBimProjectUsers2")
				;
			base.BeginSendCommand<ResponseListAPP_AddressBookUser>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the promotion getter.
		/// </summary>
		public void BeginGetFreeBimPromotion(Action<Exception, XElement> errorhandler, Action<ResponseAPP_FreeBimPromotion> callback)
		{
			var cmd = NewCommand("GetFreeBimPromotion")
				;
			base.BeginSendCommand<ResponseAPP_FreeBimPromotion>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetGroups.
		/// </summary>
		public void BeginGetGroups(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_Group> callback)
		{
			var cmd = NewCommand("GetGroups")
				;
			base.BeginSendCommand<ResponseListAPP_Group>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetLatestDrawing.
		/// </summary>
		public void BeginGetLatestDrawing(int currentDrawingID, Action<Exception, XElement> errorhandler, Action<ResponseDrawingVersionCheck> callback)
		{
			var cmd = NewCommand("GetLatestDrawing")
				.AddArgumentSimple<int>("currentDrawingID", currentDrawingID)
				;
			base.BeginSendCommand<ResponseDrawingVersionCheck>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetNotifyTaskUserAttachmentUrls.
		/// </summary>
		public void BeginGetNotifyTaskUserAttachmentUrls(List<int> taskIDs, List<int> siteUserIDs, int frontPageTemplateID, Action<Exception, XElement> errorhandler, Action<ResponseListTaskNotificationTemplatePDF> callback)
		{
			var cmd = NewCommand("GetNotifyTaskUserAttachmentUrls")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			base.BeginSendCommand<ResponseListTaskNotificationTemplatePDF>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetPrintServiceAddress.
		/// </summary>
		public void BeginGetPrintServiceAddress(Action<Exception, XElement> errorhandler, Action<ResponseString> callback)
		{
			var cmd = NewCommand("GetPrintServiceAddress")
				;
			base.BeginSendCommand<ResponseString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetProject3, delivering ResponseProject2.
		/// </summary>
		public void BeginGetProject3(Action<Exception, XElement> errorhandler, Action<ResponseProject2> callback)
		{
			var cmd = NewCommand("GetProject3")
				;
			base.BeginSendCommand<ResponseProject2>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetProjectCompactItems3.
		/// </summary>
		public void BeginGetProjectCompactItems3(Action<Exception, XElement> errorhandler, Action<ResponseListProjectCompactItem3> callback)
		{
			var cmd = NewCommand("GetProjectCompactItems3")
				;
			base.BeginSendCommand<ResponseListProjectCompactItem3>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetProjectConfiguration.
		/// </summary>
		public void BeginGetProjectConfiguration(Action<Exception, XElement> errorhandler, Action<ResponseAPP_ProjectConfiguration> callback)
		{
			var cmd = NewCommand("GetProjectConfiguration")
				;
			base.BeginSendCommand<ResponseAPP_ProjectConfiguration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetProjectServiceBaseUrl; both project numbers are still sent.
		/// </summary>
		public void BeginGetProjectServiceBaseUrl(int requestedProjectID, Action<Exception, XElement> errorhandler, Action<ResponseString> callback)
		{
			var cmd = NewCommand("GetProjectServiceBaseUrl")
				.AddArgumentSimple<int>("requestedProjectID", requestedProjectID)
				;
			base.BeginSendCommand<ResponseString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetProjectUsers2.
		/// </summary>
		public void BeginGetProjectUsers2(Action<Exception, XElement> errorhandler, Action<ResponseListAPP_AddressBookUser> callback)
		{
			var cmd = NewCommand("GetProjectUsers2")
				;
			base.BeginSendCommand<ResponseListAPP_AddressBookUser>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetQRDrawingInfo.
		/// </summary>
		public void BeginGetQRDrawingInfo(string url, Action<Exception, XElement> errorhandler, Action<ResponseAPP_DrawingQRInfo> callback)
		{
			var cmd = NewCommand("GetQRDrawingInfo")
				.AddArgumentSimple("url", url)
				;
			base.BeginSendCommand<ResponseAPP_DrawingQRInfo>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetResponsibleDetails.
		/// </summary>
		public void BeginGetResponsibleDetails(int roleID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_ResponsibleDetails> callback)
		{
			var cmd = NewCommand("GetResponsibleDetails")
				.AddArgumentSimple<int>("roleID", roleID)
				;
			base.BeginSendCommand<ResponseAPP_ResponsibleDetails>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetRoomLandingDataQR.
		/// </summary>
		public void BeginGetRoomLandingDataQR(int buildingBaseID, string roomExternalID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_LandingData> callback)
		{
			var cmd = NewCommand("GetRoomLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				;
			base.BeginSendCommand<ResponseAPP_LandingData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTask.
		/// </summary>
		public void BeginGetTask(int taskID, Action<Exception, XElement> errorhandler, Action<ResponseAPP_Task> callback)
		{
			var cmd = NewCommand("GetTask")
				.AddArgumentSimple<int>("taskID", taskID)
				;
			base.BeginSendCommand<ResponseAPP_Task>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskCompactItems4.
		/// </summary>
		public void BeginGetTaskCompactItems4(List<FolderFilterKindEnum> filters, Action<Exception, XElement> errorhandler, Action<ResponseListTaskCompactItem> callback)
		{
			var cmd = NewCommand("GetTaskCompactItems4")
				.AddArgument<List<FolderFilterKindEnum>>("filters", filters)
				;
			base.BeginSendCommand<ResponseListTaskCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskCompactItemsByViewID.
		/// </summary>
		public void BeginGetTaskCompactItemsByViewID(int viewID, Action<Exception, XElement> errorhandler, Action<ResponseListTaskCompactItem> callback)
		{
			var cmd = NewCommand("GetTaskCompactItemsByViewID")
				.AddArgumentSimple<int>("viewID", viewID)
				;
			base.BeginSendCommand<ResponseListTaskCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskConfiguration.
		/// </summary>
		public void BeginGetTaskConfiguration(Action<Exception, XElement> errorhandler, Action<ResponseAPP_TaskConfiguration> callback)
		{
			var cmd = NewCommand("GetTaskConfiguration")
				;
			base.BeginSendCommand<ResponseAPP_TaskConfiguration>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskFolders2.
		/// </summary>
		public void BeginGetTaskFolders2(Action<Exception, XElement> errorhandler, Action<ResponseAPP_TaskFolderResult> callback)
		{
			var cmd = NewCommand("GetTaskFolders2")
				;
			base.BeginSendCommand<ResponseAPP_TaskFolderResult>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskItemsForBuildingElement.
		/// </summary>
		public void BeginGetTaskItemsForBuildingElement(string elementUniqueID, int buildingBaseID, Action<Exception, XElement> errorhandler, Action<ResponseListTaskCompactItem> callback)
		{
			var cmd = NewCommand("GetTaskItemsForBuildingElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			base.BeginSendCommand<ResponseListTaskCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskItemsForRoom.
		/// </summary>
		public void BeginGetTaskItemsForRoom(string roomName, int buildingBaseID, Action<Exception, XElement> errorhandler, Action<ResponseListTaskCompactItem> callback)
		{
			var cmd = NewCommand("GetTaskItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			base.BeginSendCommand<ResponseListTaskCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTaskItemsForZone.
		/// </summary>
		public void BeginGetTaskItemsForZone(string zoneName, Action<Exception, XElement> errorhandler, Action<ResponseListTaskCompactItem> callback)
		{
			var cmd = NewCommand("GetTaskItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			base.BeginSendCommand<ResponseListTaskCompactItem>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetTasks.
		/// </summary>
		public void BeginGetTasks(List<int> taskIDs, Action<Exception, XElement> errorhandler, Action<ResponseListAPP_Task> callback)
		{
			var cmd = NewCommand("GetTasks")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			base.BeginSendCommand<ResponseListAPP_Task>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetUserActivities.
		/// </summary>
		public void BeginGetUserActivities(Action<Exception, XElement> errorhandler, Action<ResponseAPP_UserActivities> callback)
		{
			var cmd = NewCommand("GetUserActivities")
				;
			base.BeginSendCommand<ResponseAPP_UserActivities>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetUserProfile.
		/// </summary>
		public void BeginGetUserProfile(Action<Exception, XElement> errorhandler, Action<ResponseUserProfileData> callback)
		{
			var cmd = NewCommand("GetUserProfile")
				;
			base.BeginSendCommand<ResponseUserProfileData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetViewTaskReminder; it delivers a single reminder response for the
		/// whole ID list.
		/// </summary>
		public void BeginGetViewTaskReminder(List<int> taskIDs, Action<Exception, XElement> errorhandler, Action<ResponseViewTaskReminder> callback)
		{
			var cmd = NewCommand("GetViewTaskReminder")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			base.BeginSendCommand<ResponseViewTaskReminder>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of GetZoneLandingData.
		/// </summary>
		public void BeginGetZoneLandingData(string zoneName, Action<Exception, XElement> errorhandler, Action<ResponseAPP_LandingData> callback)
		{
			var cmd = NewCommand("GetZoneLandingData")
				.AddArgumentSimple("zoneName", zoneName)
				;
			base.BeginSendCommand<ResponseAPP_LandingData>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the invitation call, with the address passed unchecked.
		/// </summary>
		public void BeginInviteFreeBimUser(string invitationEmail, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("InviteFreeBimUser")
				.AddArgumentSimple("invitationEmail", invitationEmail)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of MigrationBackupDatabase.
		/// </summary>
		public void BeginMigrationBackupDatabase(string databaseName, byte[] databaseFileBytes, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("MigrationBackupDatabase")
				.AddArgumentSimple("databaseName", databaseName)
				.AddArgument<byte[]>("databaseFileBytes", databaseFileBytes)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of NotifyTaskUsers; all seven arguments precede the delegates in the
		/// blocking order.
		/// </summary>
		public void BeginNotifyTaskUsers(List<int> taskIDs, List<int> siteUserIDs, string message, bool logToTask, bool useFrontPageTemplate, List<TaskNotificationTemplatePDF> frontPagePDFs, int frontPageTemplateID, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("NotifyTaskUsers")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple("message", message)
				.AddArgumentSimple<bool>("logToTask", logToTask)
				.AddArgumentSimple<bool>("useFrontPageTemplate", useFrontPageTemplate)
				.AddArgument<List<TaskNotificationTemplatePDF>>("frontPagePDFs", frontPagePDFs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of PrintBuildingPart.
		/// </summary>
		public void BeginPrintBuildingPart(int buildingPartID, Action<Exception, XElement> errorhandler, Action<ResponseString> callback)
		{
			var cmd = NewCommand("PrintBuildingPart")
				.AddArgumentSimple<int>("buildingPartID", buildingPartID)
				;
			base.BeginSendCommand<ResponseString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of PrintChecklist.
		/// </summary>
		public void BeginPrintChecklist(int checklistID, ChecklistExportSettings settings, Action<Exception, XElement> errorhandler, Action<ResponseString> callback)
		{
			var cmd = NewCommand("PrintChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				.AddArgument<ChecklistExportSettings>("settings", settings)
				;
			base.BeginSendCommand<ResponseString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of PrintPdfReport, with the same two bools in the same order.
		/// </summary>
		public void BeginPrintPdfReport(int taskID, bool includeAttachments, bool largeImages, Action<Exception, XElement> errorhandler, Action<ResponseString> callback)
		{
			var cmd = NewCommand("PrintPdfReport")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple<bool>("includeAttachments", includeAttachments)
				.AddArgumentSimple<bool>("largeImages", largeImages)
				;
			base.BeginSendCommand<ResponseString>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of RejectInvitation.
		/// </summary>
		public void BeginRejectInvitation(Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("RejectInvitation")
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of ReportError.
		/// </summary>
		public void BeginReportError(string message, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("ReportError")
				.AddArgumentSimple("message", message)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of RequestExternalInputForTask.
		/// </summary>
		public void BeginRequestExternalInputForTask(int taskID, string email, string name, string companyName, string message, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("RequestExternalInputForTask")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple("email", email)
				.AddArgumentSimple("name", name)
				.AddArgumentSimple("companyName", companyName)
				.AddArgumentSimple("message", message)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of SaveDraft2.
		/// </summary>
		public void BeginSaveDraft2(PostTask draft, Action<Exception, XElement> errorhandler, Action<ResponseAPP_Draft> callback)
		{
			var cmd = NewCommand("SaveDraft2")
				.AddArgument<PostTask>("draft", draft)
				;
			base.BeginSendCommand<ResponseAPP_Draft>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of the promotion request.
		/// </summary>
		public void BeginSendFreeBimPromotionRequest(APP_FreeBimPromotionRequest request, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("SendFreeBimPromotionRequest")
				.AddArgument<APP_FreeBimPromotionRequest>("request", request)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of SetStatusForActivity.
		/// </summary>
		public void BeginSetStatusForActivity(int activityId, ActivityStatusEnum status, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("SetStatusForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				.AddArgument<ActivityStatusEnum>("status", status)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Callback form of UpdateQuickField2.
		/// </summary>
		public void BeginUpdateQuickField2(int id, string title, Action<Exception, XElement> errorhandler, Action<RemoteResponse> callback)
		{
			var cmd = NewCommand("UpdateQuickField2")
				.AddArgumentSimple<int>("id", id)
				.AddArgumentSimple("title", title)
				;
			base.BeginSendCommand<RemoteResponse>(cmd, errorhandler, callback);
		}

		/// <summary>
		/// Task-based form of AcceptInvitation. Because the method is async, an exception from
		/// NewCommand or from SendCommandAsync is captured in the returned task and surfaces when
		/// that task is awaited, not through an error handler as in the Begin methods. Every Async
		/// method below follows this pattern.
		/// </summary>
		public async Task<RemoteResponse> AcceptInvitationAsync()
		{
			var cmd = NewCommand("AcceptInvitation")
				;
			// The awaited value is returned unchanged; no status check happens in this class, so
			// every Async method hands the caller exactly what SendCommandAsync produced.
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of AddCommentToActivity.
		/// </summary>
		public async Task<RemoteResponse> AddCommentToActivityAsync(APP_PostActivityComment postActivityComment)
		{
			var cmd = NewCommand("AddCommentToActivity")
				.AddArgument<APP_PostActivityComment>("postActivityComment", postActivityComment)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of AddGroupUser, with siteUserID still ahead of groupID.
		/// </summary>
		public async Task<ResponseAddUserResult> AddGroupUserAsync(int siteUserID, int groupID)
		{
			var cmd = NewCommand("AddGroupUser")
				.AddArgumentSimple<int>("siteUserID", siteUserID)
				.AddArgumentSimple<int>("groupID", groupID)
				;
			var response = await base.SendCommandAsync<ResponseAddUserResult>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of BackupFile2.
		/// </summary>
		public async Task<RemoteResponse> BackupFile2Async(string folderName, string fileName, byte[] fileBytes)
		{
			var cmd = NewCommand("BackupFile2")
				.AddArgumentSimple("folderName", folderName)
				.AddArgumentSimple("fileName", fileName)
				.AddArgument<byte[]>("fileBytes", fileBytes)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CommitCaptureLocationPoint.
		/// </summary>
		public async Task<RemoteResponse> CommitCaptureLocationPointAsync(APP_PostCaptureLocationPoint postCaptureLocationPoint)
		{
			var cmd = NewCommand("CommitCaptureLocationPoint")
				.AddArgument<APP_PostCaptureLocationPoint>("postCaptureLocationPoint", postCaptureLocationPoint)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CommitChecklist4.
		/// </summary>
		public async Task<RemoteResponse> CommitChecklist4Async(PostChecklist checklist, bool isHoldPointsChecklist)
		{
			var cmd = NewCommand("CommitChecklist4")
				.AddArgument<PostChecklist>("checklist", checklist)
				.AddArgumentSimple<bool>("isHoldPointsChecklist", isHoldPointsChecklist)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CommitControlPlanRegistration.
		/// </summary>
		public async Task<RemoteResponse> CommitControlPlanRegistrationAsync(APP_PostControlPlanRegistration controlPlanRegistration)
		{
			var cmd = NewCommand("CommitControlPlanRegistration")
				.AddArgument<APP_PostControlPlanRegistration>("controlPlanRegistration", controlPlanRegistration)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CommitTask4.
		/// </summary>
		public async Task<ResponseAPP_Task> CommitTask4Async(PostTask task)
		{
			var cmd = NewCommand("CommitTask4")
				.AddArgument<PostTask>("task", task)
				;
			var response = await base.SendCommandAsync<ResponseAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CommitUserProfile.
		/// </summary>
		public async Task<RemoteResponse> CommitUserProfileAsync(UserProfileData data)
		{
			var cmd = NewCommand("CommitUserProfile")
				.AddArgument<UserProfileData>("data", data)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of CreateBinaryStoreUploadSlots.
		/// </summary>
		public async Task<ResponseListString> CreateBinaryStoreUploadSlotsAsync(int numberOfSlots)
		{
			var cmd = NewCommand("CreateBinaryStoreUploadSlots")
				.AddArgumentSimple<int>("numberOfSlots", numberOfSlots)
				;
			var response = await base.SendCommandAsync<ResponseListString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of DeleteDraft.
		/// </summary>
		public async Task<RemoteResponse> DeleteDraftAsync(string draftGuid)
		{
			var cmd = NewCommand("DeleteDraft")
				.AddArgumentSimple("draftGuid", draftGuid)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetDistributionListFiles2.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetDistributionListFiles2Async(int distributionListID)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFiles2")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the distribution-list master-ID lookup.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetDistributionListFilesByMasterIDAsync(int distributionListID, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetDistributionListFilesByMasterID")
				.AddArgumentSimple<int>("distributionListID", distributionListID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetDistributionLists2.
		/// </summary>
		public async Task<ResponseListAPP_DistributionList> FileStoreGetDistributionLists2Async()
		{
			var cmd = NewCommand("FileStoreGetDistributionLists2")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_DistributionList>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetDrawingFileMappings.
		/// </summary>
		public async Task<ResponseListDrawingFileMapping> FileStoreGetDrawingFileMappingsAsync(List<int> drawingIDs)
		{
			var cmd = NewCommand("FileStoreGetDrawingFileMappings")
				.AddArgument<List<int>>("drawingIDs", drawingIDs)
				;
			var response = await base.SendCommandAsync<ResponseListDrawingFileMapping>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetFileInformation3.
		/// </summary>
		public async Task<ResponseAPP_FileInformation> FileStoreGetFileInformation3Async(int uploadID, APP_FileStoreFolderTypeEnum type, int? listID)
		{
			var cmd = NewCommand("FileStoreGetFileInformation3")
				.AddArgumentSimple<int>("uploadID", uploadID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_FileInformation>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetFiles2.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetFiles2Async(APP_FileStoreFolderTypeEnum type, int folderID)
		{
			var cmd = NewCommand("FileStoreGetFiles2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("folderID", folderID)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetFilesByMasterID2.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetFilesByMasterID2Async(APP_FileStoreFolderTypeEnum type, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetFilesByMasterID2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetFolders2.
		/// </summary>
		public async Task<ResponseResult> FileStoreGetFolders2Async(APP_FileStoreFolderTypeEnum type, int latestLogID)
		{
			var cmd = NewCommand("FileStoreGetFolders2")
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("latestLogID", latestLogID)
				;
			var response = await base.SendCommandAsync<ResponseResult>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetLatestLogID.
		/// </summary>
		public async Task<ResponseInt> FileStoreGetLatestLogIDAsync()
		{
			var cmd = NewCommand("FileStoreGetLatestLogID")
				;
			var response = await base.SendCommandAsync<ResponseInt>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetUpdatedFiles3.
		/// </summary>
		public async Task<ResponseAPP_FileStoreUpdatedFiles> FileStoreGetUpdatedFiles3Async(APP_FileStoreUpdatedFilesData data)
		{
			var cmd = NewCommand("FileStoreGetUpdatedFiles3")
				.AddArgument<APP_FileStoreUpdatedFilesData>("data", data)
				;
			var response = await base.SendCommandAsync<ResponseAPP_FileStoreUpdatedFiles>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetUploadInfo2.
		/// </summary>
		public async Task<ResponseAPP_FileUpload> FileStoreGetUploadInfo2Async()
		{
			var cmd = NewCommand("FileStoreGetUploadInfo2")
				;
			var response = await base.SendCommandAsync<ResponseAPP_FileUpload>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetVersionSetFiles.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetVersionSetFilesAsync(int versionSetID)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFiles")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetVersionSetFilesByMasterID.
		/// </summary>
		public async Task<ResponseListAPP_FileStoreFile> FileStoreGetVersionSetFilesByMasterIDAsync(int versionSetID, List<int> assetMasterIDs)
		{
			var cmd = NewCommand("FileStoreGetVersionSetFilesByMasterID")
				.AddArgumentSimple<int>("versionSetID", versionSetID)
				.AddArgument<List<int>>("assetMasterIDs", assetMasterIDs)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_FileStoreFile>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreGetVersionSets.
		/// </summary>
		public async Task<ResponseListAPP_VersionSet> FileStoreGetVersionSetsAsync()
		{
			var cmd = NewCommand("FileStoreGetVersionSets")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_VersionSet>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreSearch2.
		/// </summary>
		public async Task<ResponseAPP_FileStoreSearch> FileStoreSearch2Async(string search, APP_FileStoreFolderTypeEnum type, int containerID, bool onlyThisFolder)
		{
			var cmd = NewCommand("FileStoreSearch2")
				.AddArgumentSimple("search", search)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgumentSimple<int>("containerID", containerID)
				.AddArgumentSimple<bool>("onlyThisFolder", onlyThisFolder)
				;
			var response = await base.SendCommandAsync<ResponseAPP_FileStoreSearch>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of FileStoreUpload.
		/// </summary>
		public async Task<RemoteResponse> FileStoreUploadAsync(APP_FileUploadData data)
		{
			var cmd = NewCommand("FileStoreUpload")
				.AddArgument<APP_FileUploadData>("data", data)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the announcement count query.
		/// </summary>
		public async Task<ResponseInt> GetActiveAnnouncementCountSinceDateTimeAsync(DateTime fromDate)
		{
			var cmd = NewCommand("GetActiveAnnouncementCountSinceDateTime")
				.AddArgument<DateTime>("fromDate", fromDate)
				;
			var response = await base.SendCommandAsync<ResponseInt>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetActiveAnnouncements.
		/// </summary>
		public async Task<ResponseListAPP_Announcement> GetActiveAnnouncementsAsync()
		{
			var cmd = NewCommand("GetActiveAnnouncements")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_Announcement>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetActivitiesForZone.
		/// </summary>
		public async Task<ResponseAPP_ActivityItemsForZone> GetActivitiesForZoneAsync(int zoneID)
		{
			var cmd = NewCommand("GetActivitiesForZone")
				.AddArgumentSimple<int>("zoneID", zoneID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ActivityItemsForZone>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetActivityBaseData.
		/// </summary>
		public async Task<ResponseAPP_ActivityBaseData> GetActivityBaseDataAsync(int activityID)
		{
			var cmd = NewCommand("GetActivityBaseData")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ActivityBaseData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetActivityOverview.
		/// </summary>
		public async Task<ResponseAPP_ActivityOverview> GetActivityOverviewAsync(int activityID)
		{
			var cmd = NewCommand("GetActivityOverview")
				.AddArgumentSimple<int>("activityID", activityID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ActivityOverview>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetAnnouncement.
		/// </summary>
		public async Task<ResponseAPP_Announcement> GetAnnouncementAsync(int announcementID)
		{
			var cmd = NewCommand("GetAnnouncement")
				.AddArgumentSimple<int>("announcementID", announcementID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_Announcement>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetBottomSheetDetailsForRoom.
		/// </summary>
		public async Task<ResponseAPP_DrawingBottomSheetItemDetails> GetBottomSheetDetailsForRoomAsync(int buildingID, string roomExternalID, int buildingBaseID, string roomDisplayName, string roomNumber, string roomName)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForRoom")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomDisplayName", roomDisplayName)
				.AddArgumentSimple("roomNumber", roomNumber)
				.AddArgumentSimple("roomName", roomName)
				;
			var response = await base.SendCommandAsync<ResponseAPP_DrawingBottomSheetItemDetails>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetBottomSheetDetailsForZones.
		/// </summary>
		public async Task<ResponseListAPP_DrawingBottomSheetItemDetails> GetBottomSheetDetailsForZonesAsync(List<string> zoneNames)
		{
			var cmd = NewCommand("GetBottomSheetDetailsForZones")
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_DrawingBottomSheetItemDetails>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetBuildingElementLandingDataQR.
		/// </summary>
		public async Task<ResponseAPP_LandingData> GetBuildingElementLandingDataQRAsync(int buildingBaseID, string elementUniqueID)
		{
			var cmd = NewCommand("GetBuildingElementLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetCaptureCompactItems.
		/// </summary>
		public async Task<ResponseListAPP_CaptureCompactItem> GetCaptureCompactItemsAsync()
		{
			var cmd = NewCommand("GetCaptureCompactItems")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_CaptureCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetCaptureLocationPoint.
		/// </summary>
		public async Task<ResponseAPP_CaptureLocationPoint> GetCaptureLocationPointAsync(int captureLocationPointID)
		{
			var cmd = NewCommand("GetCaptureLocationPoint")
				.AddArgumentSimple<int>("captureLocationPointID", captureLocationPointID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_CaptureLocationPoint>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklist.
		/// </summary>
		public async Task<ResponseViewChecklist> GetChecklistAsync(int checklistID)
		{
			var cmd = NewCommand("GetChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				;
			var response = await base.SendCommandAsync<ResponseViewChecklist>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistCompactItems3.
		/// </summary>
		public async Task<ResponseListChecklistCompactItem> GetChecklistCompactItems3Async(List<int> typeIDs)
		{
			var cmd = NewCommand("GetChecklistCompactItems3")
				.AddArgument<List<int>>("typeIDs", typeIDs)
				;
			var response = await base.SendCommandAsync<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistConfiguration.
		/// </summary>
		public async Task<ResponseAPP_ChecklistConfiguration> GetChecklistConfigurationAsync()
		{
			var cmd = NewCommand("GetChecklistConfiguration")
				;
			var response = await base.SendCommandAsync<ResponseAPP_ChecklistConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistFolders.
		/// </summary>
		public async Task<ResponseListAPP_ChecklistFolder> GetChecklistFoldersAsync()
		{
			var cmd = NewCommand("GetChecklistFolders")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_ChecklistFolder>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistItemsForElement.
		/// </summary>
		public async Task<ResponseListChecklistCompactItem> GetChecklistItemsForElementAsync(string elementUniqueID, int buildingBaseID)
		{
			var cmd = NewCommand("GetChecklistItemsForElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = await base.SendCommandAsync<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistItemsForRoom.
		/// </summary>
		public async Task<ResponseListChecklistCompactItem> GetChecklistItemsForRoomAsync(string roomName, int buildingBaseID)
		{
			var cmd = NewCommand("GetChecklistItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = await base.SendCommandAsync<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklistItemsForZone.
		/// </summary>
		public async Task<ResponseListChecklistCompactItem> GetChecklistItemsForZoneAsync(string zoneName)
		{
			var cmd = NewCommand("GetChecklistItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = await base.SendCommandAsync<ResponseListChecklistCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetChecklists.
		/// </summary>
		public async Task<ResponseListViewChecklist> GetChecklistsAsync(List<int> checklistIDs)
		{
			var cmd = NewCommand("GetChecklists")
				.AddArgument<List<int>>("checklistIDs", checklistIDs)
				;
			var response = await base.SendCommandAsync<ResponseListViewChecklist>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetCommentsForActivity.
		/// </summary>
		public async Task<ResponseListAPP_ViewActivityComments> GetCommentsForActivityAsync(int activityId)
		{
			var cmd = NewCommand("GetCommentsForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_ViewActivityComments>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetControlPlanConfiguration.
		/// </summary>
		public async Task<ResponseAPP_ControlPlanConfiguration> GetControlPlanConfigurationAsync()
		{
			var cmd = NewCommand("GetControlPlanConfiguration")
				;
			var response = await base.SendCommandAsync<ResponseAPP_ControlPlanConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetControlPlanItemsExtents.
		/// </summary>
		public async Task<ResponseAPP_ControlPlanItemsExtents> GetControlPlanItemsExtentsAsync(List<int> controlPlanItemIDs, ControlPlanTypeEnum controlPlanType, List<string> zoneNames)
		{
			var cmd = NewCommand("GetControlPlanItemsExtents")
				.AddArgument<List<int>>("controlPlanItemIDs", controlPlanItemIDs)
				.AddArgument<ControlPlanTypeEnum>("controlPlanType", controlPlanType)
				.AddArgument<List<string>>("zoneNames", zoneNames)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ControlPlanItemsExtents>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetControlPlanRegistration.
		/// </summary>
		public async Task<ResponseAPP_ControlPlanRegistration> GetControlPlanRegistrationAsync(int reflectedChecklistID)
		{
			var cmd = NewCommand("GetControlPlanRegistration")
				.AddArgumentSimple<int>("reflectedChecklistID", reflectedChecklistID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ControlPlanRegistration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetControlPlanRegistrations.
		/// </summary>
		public async Task<ResponseListAPP_ControlPlanRegistration> GetControlPlanRegistrationsAsync(List<int> reflectedChecklistIDs)
		{
			var cmd = NewCommand("GetControlPlanRegistrations")
				.AddArgument<List<int>>("reflectedChecklistIDs", reflectedChecklistIDs)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_ControlPlanRegistration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDashboardActivitiesCard.
		/// </summary>
		public async Task<ResponseAPP_DashboardActivitiesCard> GetDashboardActivitiesCardAsync()
		{
			var cmd = NewCommand("GetDashboardActivitiesCard")
				;
			var response = await base.SendCommandAsync<ResponseAPP_DashboardActivitiesCard>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDashboardAnnouncementCard.
		/// </summary>
		public async Task<ResponseAPP_DashboardAnnouncementCard> GetDashboardAnnouncementCardAsync()
		{
			var cmd = NewCommand("GetDashboardAnnouncementCard")
				;
			var response = await base.SendCommandAsync<ResponseAPP_DashboardAnnouncementCard>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDashboardInboxCard.
		/// </summary>
		public async Task<ResponseAPP_DashboardInboxCard> GetDashboardInboxCardAsync()
		{
			var cmd = NewCommand("GetDashboardInboxCard")
				;
			var response = await base.SendCommandAsync<ResponseAPP_DashboardInboxCard>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDraft.
		/// </summary>
		public async Task<ResponseData> GetDraftAsync(int draftID)
		{
			var cmd = NewCommand("GetDraft")
				.AddArgumentSimple<int>("draftID", draftID)
				;
			var response = await base.SendCommandAsync<ResponseData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDrafts.
		/// </summary>
		public async Task<ResponseListAPP_Draft> GetDraftsAsync()
		{
			var cmd = NewCommand("GetDrafts")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_Draft>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDraftsData.
		/// </summary>
		public async Task<ResponseListData> GetDraftsDataAsync(List<int> draftIDs)
		{
			var cmd = NewCommand("GetDraftsData")
				.AddArgument<List<int>>("draftIDs", draftIDs)
				;
			var response = await base.SendCommandAsync<ResponseListData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDrawingLinks2.
		/// </summary>
		public async Task<ResponseListAPP_DrawingLink> GetDrawingLinks2Async(int drawingID, APP_FileStoreFolderTypeEnum type, int? listID)
		{
			var cmd = NewCommand("GetDrawingLinks2")
				.AddArgumentSimple<int>("drawingID", drawingID)
				.AddArgument<APP_FileStoreFolderTypeEnum>("type", type)
				.AddArgument<int?>("listID", listID)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_DrawingLink>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetDrawingMarkups.
		/// </summary>
		public async Task<ResponseListAPP_DrawingMarkup> GetDrawingMarkupsAsync(int drawingID)
		{
			var cmd = NewCommand("GetDrawingMarkups")
				.AddArgumentSimple<int>("drawingID", drawingID)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_DrawingMarkup>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetEPSGGrid.
		/// </summary>
		public async Task<ResponseArrayByte> GetEPSGGridAsync()
		{
			var cmd = NewCommand("GetEPSGGrid")
				;
			var response = await base.SendCommandAsync<ResponseArrayByte>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the second project-users lookup above.
		/// </summary>
		public async Task<ResponseListAPP_AddressBookUser> GetFreeBimProjectUsers2Async()
		{
			var cmd = NewCommand("GetFreeBimProjectUsers2")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_AddressBookUser>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the promotion getter.
		/// </summary>
		public async Task<ResponseAPP_FreeBimPromotion> GetFreeBimPromotionAsync()
		{
			var cmd = NewCommand("GetFreeBimPromotion")
				;
			var response = await base.SendCommandAsync<ResponseAPP_FreeBimPromotion>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetGroups.
		/// </summary>
		public async Task<ResponseListAPP_Group> GetGroupsAsync()
		{
			var cmd = NewCommand("GetGroups")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_Group>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetLatestDrawing.
		/// </summary>
		public async Task<ResponseDrawingVersionCheck> GetLatestDrawingAsync(int currentDrawingID)
		{
			var cmd = NewCommand("GetLatestDrawing")
				.AddArgumentSimple<int>("currentDrawingID", currentDrawingID)
				;
			var response = await base.SendCommandAsync<ResponseDrawingVersionCheck>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetNotifyTaskUserAttachmentUrls.
		/// </summary>
		public async Task<ResponseListTaskNotificationTemplatePDF> GetNotifyTaskUserAttachmentUrlsAsync(List<int> taskIDs, List<int> siteUserIDs, int frontPageTemplateID)
		{
			var cmd = NewCommand("GetNotifyTaskUserAttachmentUrls")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			var response = await base.SendCommandAsync<ResponseListTaskNotificationTemplatePDF>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetPrintServiceAddress.
		/// </summary>
		public async Task<ResponseString> GetPrintServiceAddressAsync()
		{
			var cmd = NewCommand("GetPrintServiceAddress")
				;
			var response = await base.SendCommandAsync<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetProject3.
		/// </summary>
		public async Task<ResponseProject2> GetProject3Async()
		{
			var cmd = NewCommand("GetProject3")
				;
			var response = await base.SendCommandAsync<ResponseProject2>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetProjectCompactItems3.
		/// </summary>
		public async Task<ResponseListProjectCompactItem3> GetProjectCompactItems3Async()
		{
			var cmd = NewCommand("GetProjectCompactItems3")
				;
			var response = await base.SendCommandAsync<ResponseListProjectCompactItem3>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetProjectConfiguration.
		/// </summary>
		public async Task<ResponseAPP_ProjectConfiguration> GetProjectConfigurationAsync()
		{
			var cmd = NewCommand("GetProjectConfiguration")
				;
			var response = await base.SendCommandAsync<ResponseAPP_ProjectConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetProjectServiceBaseUrl.
		/// </summary>
		public async Task<ResponseString> GetProjectServiceBaseUrlAsync(int requestedProjectID)
		{
			var cmd = NewCommand("GetProjectServiceBaseUrl")
				.AddArgumentSimple<int>("requestedProjectID", requestedProjectID)
				;
			var response = await base.SendCommandAsync<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetProjectUsers2.
		/// </summary>
		public async Task<ResponseListAPP_AddressBookUser> GetProjectUsers2Async()
		{
			var cmd = NewCommand("GetProjectUsers2")
				;
			var response = await base.SendCommandAsync<ResponseListAPP_AddressBookUser>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetQRDrawingInfo.
		/// </summary>
		public async Task<ResponseAPP_DrawingQRInfo> GetQRDrawingInfoAsync(string url)
		{
			var cmd = NewCommand("GetQRDrawingInfo")
				.AddArgumentSimple("url", url)
				;
			var response = await base.SendCommandAsync<ResponseAPP_DrawingQRInfo>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetResponsibleDetails.
		/// </summary>
		public async Task<ResponseAPP_ResponsibleDetails> GetResponsibleDetailsAsync(int roleID)
		{
			var cmd = NewCommand("GetResponsibleDetails")
				.AddArgumentSimple<int>("roleID", roleID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_ResponsibleDetails>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetRoomLandingDataQR.
		/// </summary>
		public async Task<ResponseAPP_LandingData> GetRoomLandingDataQRAsync(int buildingBaseID, string roomExternalID)
		{
			var cmd = NewCommand("GetRoomLandingDataQR")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple("roomExternalID", roomExternalID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTask.
		/// </summary>
		public async Task<ResponseAPP_Task> GetTaskAsync(int taskID)
		{
			var cmd = NewCommand("GetTask")
				.AddArgumentSimple<int>("taskID", taskID)
				;
			var response = await base.SendCommandAsync<ResponseAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskCompactItems4.
		/// </summary>
		public async Task<ResponseListTaskCompactItem> GetTaskCompactItems4Async(List<FolderFilterKindEnum> filters)
		{
			var cmd = NewCommand("GetTaskCompactItems4")
				.AddArgument<List<FolderFilterKindEnum>>("filters", filters)
				;
			var response = await base.SendCommandAsync<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskCompactItemsByViewID.
		/// </summary>
		public async Task<ResponseListTaskCompactItem> GetTaskCompactItemsByViewIDAsync(int viewID)
		{
			var cmd = NewCommand("GetTaskCompactItemsByViewID")
				.AddArgumentSimple<int>("viewID", viewID)
				;
			var response = await base.SendCommandAsync<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskConfiguration.
		/// </summary>
		public async Task<ResponseAPP_TaskConfiguration> GetTaskConfigurationAsync()
		{
			var cmd = NewCommand("GetTaskConfiguration")
				;
			var response = await base.SendCommandAsync<ResponseAPP_TaskConfiguration>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskFolders2.
		/// </summary>
		public async Task<ResponseAPP_TaskFolderResult> GetTaskFolders2Async()
		{
			var cmd = NewCommand("GetTaskFolders2")
				;
			var response = await base.SendCommandAsync<ResponseAPP_TaskFolderResult>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskItemsForBuildingElement.
		/// </summary>
		public async Task<ResponseListTaskCompactItem> GetTaskItemsForBuildingElementAsync(string elementUniqueID, int buildingBaseID)
		{
			var cmd = NewCommand("GetTaskItemsForBuildingElement")
				.AddArgumentSimple("elementUniqueID", elementUniqueID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = await base.SendCommandAsync<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskItemsForRoom.
		/// </summary>
		public async Task<ResponseListTaskCompactItem> GetTaskItemsForRoomAsync(string roomName, int buildingBaseID)
		{
			var cmd = NewCommand("GetTaskItemsForRoom")
				.AddArgumentSimple("roomName", roomName)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				;
			var response = await base.SendCommandAsync<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTaskItemsForZone.
		/// </summary>
		public async Task<ResponseListTaskCompactItem> GetTaskItemsForZoneAsync(string zoneName)
		{
			var cmd = NewCommand("GetTaskItemsForZone")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = await base.SendCommandAsync<ResponseListTaskCompactItem>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetTasks.
		/// </summary>
		public async Task<ResponseListAPP_Task> GetTasksAsync(List<int> taskIDs)
		{
			var cmd = NewCommand("GetTasks")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			var response = await base.SendCommandAsync<ResponseListAPP_Task>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetUserActivities.
		/// </summary>
		public async Task<ResponseAPP_UserActivities> GetUserActivitiesAsync()
		{
			var cmd = NewCommand("GetUserActivities")
				;
			var response = await base.SendCommandAsync<ResponseAPP_UserActivities>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetUserProfile.
		/// </summary>
		public async Task<ResponseUserProfileData> GetUserProfileAsync()
		{
			var cmd = NewCommand("GetUserProfile")
				;
			var response = await base.SendCommandAsync<ResponseUserProfileData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetViewTaskReminder.
		/// </summary>
		public async Task<ResponseViewTaskReminder> GetViewTaskReminderAsync(List<int> taskIDs)
		{
			var cmd = NewCommand("GetViewTaskReminder")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				;
			var response = await base.SendCommandAsync<ResponseViewTaskReminder>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of GetZoneLandingData.
		/// </summary>
		public async Task<ResponseAPP_LandingData> GetZoneLandingDataAsync(string zoneName)
		{
			var cmd = NewCommand("GetZoneLandingData")
				.AddArgumentSimple("zoneName", zoneName)
				;
			var response = await base.SendCommandAsync<ResponseAPP_LandingData>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the invitation call.
		/// </summary>
		public async Task<RemoteResponse> InviteFreeBimUserAsync(string invitationEmail)
		{
			var cmd = NewCommand("InviteFreeBimUser")
				.AddArgumentSimple("invitationEmail", invitationEmail)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of MigrationBackupDatabase.
		/// </summary>
		public async Task<RemoteResponse> MigrationBackupDatabaseAsync(string databaseName, byte[] databaseFileBytes)
		{
			var cmd = NewCommand("MigrationBackupDatabase")
				.AddArgumentSimple("databaseName", databaseName)
				.AddArgument<byte[]>("databaseFileBytes", databaseFileBytes)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of NotifyTaskUsers; the front-page flag and list are still added
		/// independently of each other.
		/// </summary>
		public async Task<RemoteResponse> NotifyTaskUsersAsync(List<int> taskIDs, List<int> siteUserIDs, string message, bool logToTask, bool useFrontPageTemplate, List<TaskNotificationTemplatePDF> frontPagePDFs, int frontPageTemplateID)
		{
			var cmd = NewCommand("NotifyTaskUsers")
				.AddArgument<List<int>>("taskIDs", taskIDs)
				.AddArgument<List<int>>("siteUserIDs", siteUserIDs)
				.AddArgumentSimple("message", message)
				.AddArgumentSimple<bool>("logToTask", logToTask)
				.AddArgumentSimple<bool>("useFrontPageTemplate", useFrontPageTemplate)
				.AddArgument<List<TaskNotificationTemplatePDF>>("frontPagePDFs", frontPagePDFs)
				.AddArgumentSimple<int>("frontPageTemplateID", frontPageTemplateID)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of PrintBuildingPart.
		/// </summary>
		public async Task<ResponseString> PrintBuildingPartAsync(int buildingPartID)
		{
			var cmd = NewCommand("PrintBuildingPart")
				.AddArgumentSimple<int>("buildingPartID", buildingPartID)
				;
			var response = await base.SendCommandAsync<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of PrintChecklist.
		/// </summary>
		public async Task<ResponseString> PrintChecklistAsync(int checklistID, ChecklistExportSettings settings)
		{
			var cmd = NewCommand("PrintChecklist")
				.AddArgumentSimple<int>("checklistID", checklistID)
				.AddArgument<ChecklistExportSettings>("settings", settings)
				;
			var response = await base.SendCommandAsync<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of PrintPdfReport.
		/// </summary>
		public async Task<ResponseString> PrintPdfReportAsync(int taskID, bool includeAttachments, bool largeImages)
		{
			var cmd = NewCommand("PrintPdfReport")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple<bool>("includeAttachments", includeAttachments)
				.AddArgumentSimple<bool>("largeImages", largeImages)
				;
			var response = await base.SendCommandAsync<ResponseString>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of RejectInvitation.
		/// </summary>
		public async Task<RemoteResponse> RejectInvitationAsync()
		{
			var cmd = NewCommand("RejectInvitation")
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of ReportError.
		/// </summary>
		public async Task<RemoteResponse> ReportErrorAsync(string message)
		{
			var cmd = NewCommand("ReportError")
				.AddArgumentSimple("message", message)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of RequestExternalInputForTask.
		/// </summary>
		public async Task<RemoteResponse> RequestExternalInputForTaskAsync(int taskID, string email, string name, string companyName, string message)
		{
			var cmd = NewCommand("RequestExternalInputForTask")
				.AddArgumentSimple<int>("taskID", taskID)
				.AddArgumentSimple("email", email)
				.AddArgumentSimple("name", name)
				.AddArgumentSimple("companyName", companyName)
				.AddArgumentSimple("message", message)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of SaveDraft2.
		/// </summary>
		public async Task<ResponseAPP_Draft> SaveDraft2Async(PostTask draft)
		{
			var cmd = NewCommand("SaveDraft2")
				.AddArgument<PostTask>("draft", draft)
				;
			var response = await base.SendCommandAsync<ResponseAPP_Draft>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of the promotion request.
		/// </summary>
		public async Task<RemoteResponse> SendFreeBimPromotionRequestAsync(APP_FreeBimPromotionRequest request)
		{
			var cmd = NewCommand("SendFreeBimPromotionRequest")
				.AddArgument<APP_FreeBimPromotionRequest>("request", request)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of SetStatusForActivity.
		/// </summary>
		public async Task<RemoteResponse> SetStatusForActivityAsync(int activityId, ActivityStatusEnum status)
		{
			var cmd = NewCommand("SetStatusForActivity")
				.AddArgumentSimple<int>("activityId", activityId)
				.AddArgument<ActivityStatusEnum>("status", status)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

		/// <summary>
		/// Task-based form of UpdateQuickField2, the last of the three copies of each command; any
		/// change to an argument list above must be repeated here too.
		/// </summary>
		public async Task<RemoteResponse> UpdateQuickField2Async(int id, string title)
		{
			var cmd = NewCommand("UpdateQuickField2")
				.AddArgumentSimple<int>("id", id)
				.AddArgumentSimple("title", title)
				;
			var response = await base.SendCommandAsync<RemoteResponse>(cmd);
			return response;
		}

	}
}
