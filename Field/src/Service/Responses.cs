/*
 * Every class here only closes RemoteResponse<T> over one payload type and adds no members, so
 * each behaves exactly like RemoteResponse<T> for its T. Code that reads a command's answer picks
 * the class whose payload matches what that command sends back. Payloads are single models, lists
 * of models, or bare values such as int, string and byte arrays. Class names do not always name
 * the payload, so match by the generic argument and not by the name.
 */
using System.Collections.Generic;

namespace Field.Service
{
	// The answers of the project server's commands: each a RemoteResponse with its Value.
	public class ResponseAPP_ActivityOverview : RemoteResponse<APP_ActivityOverview> { }
	public class ResponseAPP_Announcement : RemoteResponse<APP_Announcement> { }
	public class ResponseAPP_CaptureLocationPoint : RemoteResponse<APP_CaptureLocationPoint> { }
	public class ResponseAPP_ChecklistConfiguration : RemoteResponse<APP_ChecklistConfiguration> { }
	public class ResponseAPP_ControlPlanConfiguration : RemoteResponse<APP_ControlPlanConfiguration> { }
	public class ResponseAPP_ControlPlanItemsExtents : RemoteResponse<APP_ControlPlanItemsExtents> { }
	public class ResponseAPP_ControlPlanRegistration : RemoteResponse<APP_ControlPlanRegistration> { }
	public class ResponseAPP_DashboardActivitiesCard : RemoteResponse<APP_DashboardActivitiesCard> { }
	public class ResponseAPP_DashboardAnnouncementCard : RemoteResponse<APP_DashboardAnnouncementCard> { }
	public class ResponseAPP_DashboardInboxCard : RemoteResponse<APP_DashboardInboxCard> { }
	public class ResponseAPP_Draft : RemoteResponse<APP_Draft> { }
	public class ResponseAPP_DrawingBottomSheetItemDetails : RemoteResponse<APP_DrawingBottomSheetItemDetails> { }
	public class ResponseAPP_DrawingQRInfo : RemoteResponse<APP_DrawingQRInfo> { }
	public class ResponseAPP_FileInformation : RemoteResponse<APP_FileInformation> { }
	public class ResponseAPP_FileStoreSearch : RemoteResponse<APP_FileStoreSearch> { }
	public class ResponseAPP_FileStoreUpdatedFiles : RemoteResponse<APP_FileStoreUpdatedFiles> { }
	public class ResponseAPP_FileUpload : RemoteResponse<APP_FileUpload> { }
	public class ResponseAPP_FreeBimPromotion : RemoteResponse<APP_FreeBimPromotion> { }
	public class ResponseAPP_LandingData : RemoteResponse<APP_LandingData> { }
	public class ResponseAPP_ProjectConfiguration : RemoteResponse<APP_ProjectConfiguration> { }
	public class ResponseAPP_ResponsibleDetails : RemoteResponse<APP_ResponsibleDetails> { }
	public class ResponseAPP_Task : RemoteResponse<APP_Task> { }
	public class ResponseAPP_TaskConfiguration : RemoteResponse<APP_TaskConfiguration> { }
	public class ResponseAPP_TaskFolderResult : RemoteResponse<APP_TaskFolderResult> { }
	public class ResponseAPP_UserActivities : RemoteResponse<APP_UserActivities> { }
	/// <summary>
	/// The payload is a raw byte array, the only binary value among these answers; every other
	/// payload here is a model, a list or text.
	/// </summary>
	public class ResponseArrayByte : RemoteResponse<byte[]> { }
	/// <summary>
	/// Despite its short name, this payload is a single APP_DraftData; ResponseListData further
	/// down carries a list of the same type.
	/// </summary>
	public class ResponseData : RemoteResponse<APP_DraftData> { }
	public class ResponseDrawingVersionCheck : RemoteResponse<DrawingVersionCheck> { }
	/// <summary>
	/// The payload is a value type, so unlike the model, list and string payloads it can never be
	/// null.
	/// </summary>
	public class ResponseInt : RemoteResponse<int> { }
	/// <summary>
	/// From here on the ListX classes carry a whole List&lt;T&gt; as their one value, so callers
	/// iterate the value instead of receiving one item.
	/// </summary>
	public class ResponseListAPP_AddressBookUser : RemoteResponse<List<APP_AddressBookUser>> { }
	public class ResponseListAPP_Announcement : RemoteResponse<List<APP_Announcement>> { }
	public class ResponseListAPP_CaptureCompactItem : RemoteResponse<List<APP_CaptureCompactItem>> { }
	public class ResponseListAPP_ChecklistFolder : RemoteResponse<List<APP_ChecklistFolder>> { }
	public class ResponseListAPP_ControlPlanRegistration : RemoteResponse<List<APP_ControlPlanRegistration>> { }
	public class ResponseListAPP_DistributionList : RemoteResponse<List<APP_DistributionList>> { }
	public class ResponseListAPP_Draft : RemoteResponse<List<APP_Draft>> { }
	public class ResponseListAPP_DrawingBottomSheetItemDetails : RemoteResponse<List<APP_DrawingBottomSheetItemDetails>> { }
	public class ResponseListAPP_DrawingLink : RemoteResponse<List<APP_DrawingLink>> { }
	public class ResponseListAPP_DrawingMarkup : RemoteResponse<List<APP_DrawingMarkup>> { }
	public class ResponseListAPP_FileStoreFile : RemoteResponse<List<APP_FileStoreFile>> { }
	public class ResponseListAPP_Group : RemoteResponse<List<APP_Group>> { }
	public class ResponseListAPP_Task : RemoteResponse<List<APP_Task>> { }
	public class ResponseListAPP_VersionSet : RemoteResponse<List<APP_VersionSet>> { }
	public class ResponseListAPP_ViewActivityComments : RemoteResponse<List<APP_ViewActivityComments>> { }
	public class ResponseListChecklistCompactItem : RemoteResponse<List<ChecklistCompactItem>> { }
	public class ResponseListData : RemoteResponse<List<APP_DraftData>> { }
	public class ResponseListDrawingFileMapping : RemoteResponse<List<DrawingFileMapping>> { }
	public class ResponseListProjectCompactItem3 : RemoteResponse<List<ProjectCompactItem3>> { }
	public class ResponseListString : RemoteResponse<List<string>> { }
	public class ResponseListTaskCompactItem : RemoteResponse<List<TaskCompactItem>> { }
	public class ResponseListTaskNotificationTemplatePDF : RemoteResponse<List<TaskNotificationTemplatePDF>> { }
	public class ResponseListViewChecklist : RemoteResponse<List<ViewChecklist>> { }
	/// <summary>
	/// The payload is APP_FileStoreFolderResult even though the class name says only Result.
	/// </summary>
	public class ResponseResult : RemoteResponse<APP_FileStoreFolderResult> { }
	public class ResponseString : RemoteResponse<string> { }
	public class ResponseUserProfileData : RemoteResponse<UserProfileData> { }
	public class ResponseViewChecklist : RemoteResponse<ViewChecklist> { }
	public class ResponseViewTaskReminder : RemoteResponse<ViewTaskReminder> { }

	/// <summary>
	/// GetProject3's answer: the project with the user's language settings for it.
	/// </summary>
	public class ResponseProject2 : RemoteResponse
	{
		/// <summary>
		/// Unlike the classes above, this one derives from the non-generic RemoteResponse and
		/// carries its data as four properties of its own instead of one generic value.
		/// </summary>
		public ProjectItem Project { get; set; }
		public bool UseProjectLanguage { get; set; }
		public string UserLanguageID { get; set; }
		public string LanguageFile { get; set; }
	}
}
