/*
 * Turns link URLs and push-notification payloads into AppLink values that name what to open (task,
 * checklist, asset, preferences, outbox, announcement, activity or a shared file), and writes some
 * of them back as URLs. CreateFromURL sends file paths to the OpenFile share constructor and all
 * other strings to CreateEmailAppLink, which splits "scheme:type/id/id" text.
 * CreateFromNotificationData reads a key/value payload, and reports and returns null when it
 * cannot build a link. ToUrl writes OpenTask and OpenOutbox in the same form the parser reads, so
 * a link can be written and parsed again. No state is shared beyond the constants.
 */
using System;
using System.Collections.Generic;
using Common.Utilities;
using Newtonsoft.Json;

namespace Field.Models
{
	public class AppLink
    {
        /// <summary>
        /// ToUrl falls back to this scheme when it is given a null or empty one.
        /// </summary>
        public const string DefaultDataScheme = "calbedex";
        public const string FreeBIMDataScheme = "daluxviewer";
        public const string DebugNotificationDataScheme_Android = "daluxfielddebugnotification";
        public const string AlphaNotificationDataScheme_Android = "daluxfieldalphanotification";
        public const string BetaNotificationDataScheme_Android = "daluxfieldbetanotification";
        public const string ReleaseNotificationDataScheme_Android = "daluxfieldnotification";

        /// <summary>
        /// CreateEmailAppLink matches these path names ignoring case. ToUrl writes them exactly as
        /// declared.
        /// </summary>
        const string OPEN_TASK = "opentask";
        const string OPEN_CHECKLIST = "openchecklist";
        const string OPEN_ASSET = "openasset";
        const string OPEN_PREFERENCES = "openpref";
        const string OPEN_OUTBOX = "openoutbox";
        const string OPEN_ANNOUNCEMENT = "openannouncement";
        const string OPEN_ACTIVITY = "openactivity";

        /// <summary>
        /// CreateEmailAppLink compares the URL scheme to this value with case-sensitive equality,
        /// and only this scheme turns a parsed link's origin into PushNotification.
        /// </summary>
        public static string NotificationDataScheme_Android => ReleaseNotificationDataScheme_Android;
        /// <summary>
        /// Builds the URL with the release notification scheme, which CreateEmailAppLink maps to
        /// the PushNotification origin.
        /// </summary>
        public string NotificationUriString_Android => ToUrl(NotificationDataScheme_Android);

        /// <summary>
        /// ItemID is left null for preferences and outbox links. Both IDs stay null for OpenFile
        /// links built from a file path.
        /// </summary>
        public int? ItemID;
        public int? ProjectID;
        /// <summary>
        /// Only the constructor that takes a file URL sets this field.
        /// </summary>
        public string FileUrl;
        public string ExternalAuth;
        public AppLinkTypeEnum Type;
        public AppLinkOrigin Origin;

        /// <summary>
        /// Leaves the IDs and FileUrl null. The factory methods fill the IDs through object
        /// initializers.
        /// </summary>
        public AppLink(AppLinkTypeEnum type, AppLinkOrigin origin)
        {
            Type = type;
            Origin = origin;
        }

        public AppLink(string fileUrl, AppLinkTypeEnum type, AppLinkOrigin origin) : this(type, origin)
        {
            FileUrl = fileUrl.RemoveFileProtocol();
        }

        /// <summary>
        /// Parses "scheme:type/itemID/projectID", or "scheme:type/projectID" for preferences and
        /// outbox. Example: "calbedex:opentask/12/34" splits on '/' into "calbedex:opentask", "12"
        /// and "34", giving ItemID 12 and ProjectID 34. Returns null for an unknown type or
        /// non-numeric IDs.
        /// </summary>
        static AppLink CreateEmailAppLink(string appLinkUrl)
        {
            AppLink appLink = null;

            // Without any '/', only one component exists and the method returns null. For example,
            // "calbedex:openoutbox" gives null. Segments after the third are ignored.
            string[] urlComponents = appLinkUrl.Split('/');

            if (urlComponents.Length > 1)
            {
                // Any text before the colon is accepted as the scheme. It only decides the origin
                // further down, so "x:opentask/12/34" still gives a task link.
                string scheme = urlComponents[0];

                string[] schemeComponents = scheme.Split(':');

                // A first segment with zero or several colons is rejected.
                if (schemeComponents.Length == 2)
                {
                    string scheme_type = schemeComponents[1];

                    if (scheme_type.Equals(OPEN_TASK, StringComparison.OrdinalIgnoreCase))
                    {
                        string itemID = urlComponents[1];
                        // When only an item ID is present, projectID is null, int.TryParse returns
                        // false, and no link is built.
                        string projectID = urlComponents.Length > 2 ? urlComponents[2] : null;

                        if (int.TryParse(itemID, out int taskItemID) && int.TryParse(projectID, out int taskProjectID))
                        {
                            appLink = new AppLink(AppLinkTypeEnum.OpenTask, AppLinkOrigin.AppLink) { ItemID = taskItemID, ProjectID = taskProjectID };
                        }
                    }

                    // This starts a new if chain after the task test. The type names differ, so at
                    // most one branch assigns appLink.
                    if (scheme_type.Equals(OPEN_CHECKLIST, StringComparison.OrdinalIgnoreCase))
                    {
                        string itemID = urlComponents[1];
                        string projectID = urlComponents.Length > 2 ? urlComponents[2] : null;

                        if (int.TryParse(itemID, out int checklistItemID) && int.TryParse(projectID, out int checklistProjectID))
                        {
                            appLink = new AppLink(AppLinkTypeEnum.OpenChecklist, AppLinkOrigin.AppLink) { ItemID = checklistItemID, ProjectID = checklistProjectID };
                        }
                    }
                    else if (scheme_type.Equals(OPEN_ASSET, StringComparison.OrdinalIgnoreCase))
                    {
                        string itemID = urlComponents[1];
                        string projectID = urlComponents.Length > 2 ? urlComponents[2] : null;

                        if (int.TryParse(itemID, out int assetItemID) && int.TryParse(projectID, out int assetProjectID))
                        {
                            appLink = new AppLink(AppLinkTypeEnum.OpenAsset, AppLinkOrigin.AppLink) { ItemID = assetItemID, ProjectID = assetProjectID };
                        }
                    }
                    else if (scheme_type.Equals(OPEN_PREFERENCES, StringComparison.OrdinalIgnoreCase))
                    {
                        // Preferences and outbox links take the project ID from the second
                        // segment, and any later segment is ignored.
                        string projectID = urlComponents[1];

                        if (int.TryParse(projectID, out int prefProjectID))
                        {
                            appLink = new AppLink(AppLinkTypeEnum.OpenPreferences, AppLinkOrigin.AppLink) { ProjectID = prefProjectID };
                        }
                    }
                    else if (scheme_type.Equals(OPEN_OUTBOX, StringComparison.OrdinalIgnoreCase))
                    {
                        string projectID = urlComponents[1];

                        if (int.TryParse(projectID, out int outBoxProjectID))
                        {
                            appLink = new AppLink(AppLinkTypeEnum.OpenOutbox, AppLinkOrigin.AppLink) { ProjectID = outBoxProjectID };
                        }
                    }

                    //Changing to push notification with custom data scheme
                    if (schemeComponents[0] == NotificationDataScheme_Android && appLink != null)
                    {
                        // For example, a task URL with the NotificationDataScheme_Android scheme
                        // and IDs 12 and 34 gives OpenTask with origin PushNotification. The same
                        // URL with the scheme in different case keeps origin AppLink.
                        appLink.Origin = AppLinkOrigin.PushNotification;
                    }
                }
            }

            return appLink;
        }

        public static AppLink CreateFromURL(string appLinkUrl)
        {
            // Null or whitespace input gives null.
            if (string.IsNullOrWhiteSpace(appLinkUrl)) { return null; }

            // File paths become a share link to open the file. Everything else is parsed as an
            // action URL.
            if (appLinkUrl.IsFile())
            {
                // Share links carry only FileUrl, with no item or project ID.
                return new AppLink(appLinkUrl, AppLinkTypeEnum.OpenFile, AppLinkOrigin.Share);
            }
            else
            {
                return CreateEmailAppLink(appLinkUrl);
            }
        }

        public static AppLink CreateFromNotificationData(IDictionary<string, string> data)
        {
            // A missing action leaves action null. No case matches, so the data gets reported and
            // null is returned.
            data.TryGetValue("action", out string action);

            // If parsing fails, int.TryParse leaves this at 0, but hasProjectId is then false, so
            // the 0 is never used.
            var projectId = 0;
            // Every action needs the project ID, so it is parsed once. Each case requires both its
            // own item ID and hasProjectId to succeed.
            var hasProjectId = data.TryGetValue("project_id", out string projectIdString) && int.TryParse(projectIdString, out projectId);

            AppLink appLink = null;

            // Actions are matched exactly and are case-sensitive, unlike URL types. Example:
            // {"action":"open_task","task_id":"12","project_id":"34"} gives OpenTask with ItemID
            // 12 and ProjectID 34. No action here produces asset or preferences links.
            switch (action)
            {
                case "open_task":
                    var taskItemId = 0;
                    if (data.TryGetValue("task_id", out string taskIdString) && int.TryParse(taskIdString, out taskItemId) && hasProjectId)
                    {
                        appLink = new AppLink(AppLinkTypeEnum.OpenTask, AppLinkOrigin.PushNotification)
                        {
                            ItemID = taskItemId,
                            ProjectID = projectId
                        };
                    }
                    break;
                case "open_checklist":
                    var checklistItemId = 0;
                    if (data.TryGetValue("checklist_id", out string checklistIdString) && int.TryParse(checklistIdString, out checklistItemId) && hasProjectId)
                    {
                        appLink = new AppLink(AppLinkTypeEnum.OpenChecklist, AppLinkOrigin.PushNotification)
                        {
                            ItemID = checklistItemId,
                            ProjectID = projectId
                        };
                    }
                    break;
                // Outbox needs no item key, so a valid project_id is enough.
                case "open_outbox":
                    if (hasProjectId)
                    {
                        appLink = new AppLink(AppLinkTypeEnum.OpenOutbox, AppLinkOrigin.PushNotification)
                        {
                            ProjectID = projectId
                        };
                    }
                    break;
                case "open_announcement":
                    // Announcements read their item ID from "announcement_id" and need project_id
                    // as well.
                    var itemId = 0;
                    if (data.TryGetValue("announcement_id", out string announcementIdString) && int.TryParse(announcementIdString, out itemId) && hasProjectId)
                    {
                        appLink = new AppLink(AppLinkTypeEnum.OpenAnnouncement, AppLinkOrigin.PushNotification)
                        {
                            ProjectID = projectId,
                            ItemID = itemId
                        };
                    }
                    break;
                case "open_activity":
                    var activityItemId = 0;
                    // Activities read their item ID from "activity_id". A non-numeric value fails
                    // the whole case and leads to the error report below.
                    if (data.TryGetValue("activity_id", out string activityIdString) && int.TryParse(activityIdString, out activityItemId) && hasProjectId)
                    {
                        appLink = new AppLink(AppLinkTypeEnum.OpenActivity, AppLinkOrigin.PushNotification)
                        {
                            ProjectID = projectId,
                            ItemID = activityItemId
                        };
                    }
                    break;
            }

            // Any unparsable payload is reported as JSON so the raw keys and values can be
            // inspected. The caller receives null.
            if (appLink == null)
            {
                // The whole dictionary is serialized, including keys that were not read, so the
                // report shows exactly what arrived.
                var message = JsonConvert.SerializeObject(data);
                CalbedexUtil.ReportError("Failed to parse and convert notification data to AppLink. Data dictionary: " + message);
            }

            return appLink;
        }

        /// <summary>
        /// Only OpenTask and OpenOutbox can be written back as URLs. Other types throw. A null
        /// ItemID or ProjectID throws InvalidOperationException from Value.
        /// </summary>
        public string ToUrl(string dataScheme = null)
        {
            // Callers can pass null or an empty string to get the default scheme, as the optional
            // parameter does.
            if (string.IsNullOrEmpty(dataScheme))
            {
                dataScheme = DefaultDataScheme;
            }

            // The URL carries only the scheme, type and IDs, so Origin is not written. A link
            // parsed back from it gets origin AppLink, unless the notification scheme was used,
            // which gives PushNotification.
            switch (Type)
            {
                case AppLinkTypeEnum.OpenTask:
                    // Example: task 12 in project 34 with the default scheme gives
                    // "calbedex:opentask/12/34", which CreateFromURL parses back.
                    return $"{dataScheme}:{OPEN_TASK}/{ItemID.Value}/{ProjectID.Value}";
                case AppLinkTypeEnum.OpenOutbox:
                    // Example: outbox for project 34 with the default scheme gives
                    // "calbedex:openoutbox/34", which parses back with ProjectID 34 and a null
                    // ItemID.
                    return $"{dataScheme}:{OPEN_OUTBOX}/{ProjectID.Value}";
                default:
                    // The message names the unsupported type. For an OpenChecklist link, for
                    // example, it reads "ToUrl() needs to implement OpenChecklist.".
                    throw new NotImplementedException("ToUrl() needs to implement " + Enum.GetName(typeof(AppLinkTypeEnum), Type) + ".");
            }
        }
    }
}
