/*
 * Registers the device for remote push notifications under tags built from the signed-in user's
 * email, GUID, project and endpoint, and schedules local reminders about unsent outbox
 * registrations. TryStartingNotifications checks the notification permission, asks for it on iOS,
 * and then calls Start. Start does nothing in the FreeBIM product or when the NotificationsEnabled
 * setting is off. Start and Stop share the hub name and connection string from
 * GetPushConnectionKeys. Every outbox notification uses one fixed ID, so scheduling and clearing
 * address the same notification.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Models;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class FieldPushNotifications
    {
        /// <summary>
        /// Keys of the data dictionary attached to a notification; the ACTION entry holds one of
        /// the Actions values.
        /// </summary>
        public class DataKeys
        {
            public const string PROJECTID = "project_id";
            public const string TASKID = "task_id";
            public const string CHECKLISTID = "checklist_id";
            public const string ANNOUNCEMENTID = "announcement_id";
            public const string ACTION = "action";
            public const string ACTIVITYID = "activity_id";
        }
        public class Actions
        {
            public const string OPENTASK = "open_task";
            public const string OPENCHECKLIST = "open_checklist";
            public const string OPENOUTBOX = "open_outbox";
            public const string OPENANNOUNCEMENT = "open_announcement";
            public const string OPENACTIVITY = "open_activity";
        }
        /// <summary>
        /// Prefixes for the tags built in GetTags, each followed by the user's email, project ID or
        /// endpoint.
        /// </summary>
        public class UserTags
        {
            public const string USERID = "userid_";
            public const string ENDPOINT = "endpoint_";
            public const string PROJECTID = "projectid_";
        }

        /// <summary>
        /// Stored in AppSettings under the property's own name, so renaming the property loses the
        /// saved value.
        /// </summary>
        public static bool UserDismissedNotificationCard
        {
            get { return AppSettings.GetBoolean(nameof(UserDismissedNotificationCard)); }
            set { AppSettings.SetBoolean(nameof(UserDismissedNotificationCard), value); }
        }

        /// <summary>
        /// Gates Start and local outbox notifications; Stop does not read it, so unregistering
        /// still runs after it is switched off.
        /// </summary>
        public static bool NotificationsEnabled
        {
            get { return AppSettings.GetBoolean(nameof(NotificationsEnabled)); }
            set { AppSettings.SetBoolean(nameof(NotificationsEnabled), value); }
        }

        /// <summary>
        /// Fixed ID for every outbox notification, so ClearScheduledOrDeliveredOutboxNotification
        /// removes what SendOutboxLocalNotification scheduled.
        /// </summary>
        public const int OutboxNotificationID = 3001;

        /// <summary>
        /// Tries to start notifications. If permission is not granted, the permission request (iOS only)
        /// will be issued. If permission is denied the permission denied alert (setting alert) will be presented.
        /// </summary>
        /// <returns>True if permission is granted</returns>
        public static async Task<bool> TryStartingNotifications()
        {
            bool permissionGranted = await PermissionUtil.CheckPermission(Permission.Notification);

            if (!permissionGranted)
            {
                // Android has no request step here: a missing permission goes straight to the
                // settings alert and returns false.
                if (Device.RuntimePlatform == Device.Android)
                {
                    PermissionUtil.ShowPermissionDeniedAlert(Permission.Notification);
                    return false;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // on iOS we should explicitly ask for notification permission
                    var result = await PermissionUtil.RequestPermission(Permission.Notification);
                    if (!result)
                    {
                        PermissionUtil.ShowPermissionDeniedAlert(Permission.Notification);
                        return false;
                    }
                }
            }

            // Reached with permission already held, granted on iOS, or on a platform that matches
            // neither branch; Start may still return without registering.
            await Start();

            return true;
        }

        public static async Task Start()
        {
            // Returns without registering, but the task still completes normally, so callers
            // cannot tell this apart from a successful start.
            if (ProductSettings.IsFreeBIM || !NotificationsEnabled)
            {
                return;
            }
            var (hub, key) = GetPushConnectionKeys();
            var tags = GetTags();
            await PushNotifications.Start(hub, key, tags.ToArray());
        }

        public static void Stop()
        {
            // Unlike Start, this is not gated on NotificationsEnabled.
            if (ProductSettings.IsFreeBIM)
            {
                return;
            }
            var (hub, key) = GetPushConnectionKeys();
            PushNotifications.Stop(hub, key);
        }

        /// <summary>
        /// Returns the hub name and connection string as one tuple so Start and Stop always address
        /// the same hub.
        /// </summary>
        private static (string, string) GetPushConnectionKeys()
        {
            const string keys = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
            return ("<NOTIFICATION_HUB_NAME>", keys);
        }

        /// <summary>
        /// Example: email "a b", GUID g and project 7 give "userid_a-b", "userid_a-b_g" and
        /// "projectid_7". An endpoint tag is added only when the endpoint is not blank. Only the
        /// email parts are sanitized.
        /// </summary>
        private static List<string> GetTags()
        {
            // Notice that the TAG character-length should not exceed 120.

            // user id
            var userIDTag = UserTags.USERID + SanitizeTag(UserData.Email);
            // user id + GUID fallback, if multiple users have same email
            var userIDAndGuidTag = UserTags.USERID + SanitizeTag(UserData.Email + "_" + UserData.Guid);
            // the project id
            var projectID = UserTags.PROJECTID + UserData.ProjectID.ToString();

            var tags = new List<string> {userIDTag, userIDAndGuidTag, projectID};

            if (!string.IsNullOrWhiteSpace(UserData.EndPoint))
            {
                tags.Add(UserTags.ENDPOINT + UserData.EndPoint);
            }

            return tags;
        }

        private static string SanitizeTag(string tag)
        {
            // Each character other than letters, digits and _ @ # . : - becomes a hyphen, so "a
            // b/c" becomes "a-b-c". The 120-character cut applies before the prefix is added.
            var sanitizedTag = Regex.Replace(tag, @"[^a-zA-Z0-9_@#\.:\-]", "-");
            if (sanitizedTag.Length > 120)
            {
                sanitizedTag = sanitizedTag.Substring(0, 120);
            }

            return sanitizedTag;
        }

        public static void SetOutboxNotificationIfNeeded()
        {
            var count = RegistrationUtilities.GetTotalOutboxCount();
            if (count > 0)
            {
                // Reminds only when something is unsent. Super admins get it after 10 seconds and
                // everyone else after 900 seconds (15 minutes).
                var seconds = UserData.IsSuperAdmin ? 10 : 900;
                var title = L.T("Outbox");
                var message = count == 1
                    ? L.T("You have 1 unsent registration in your outbox.")
                    : string.Format(L.T("You have {0} unsent registrations in your outbox."), count);
                SendOutboxLocalNotification(title, message, seconds);
            }
        }

        public static void SendOutboxFailedNotification()
        {
            var title = L.T("Outbox");
            var message = L.T("Failed to send registration");

            // Uses the default delay of 0 seconds.
            SendOutboxLocalNotification(title, message);
        }

        private static void SendOutboxLocalNotification(string title, string message, int secondsAfterNow = 0)
        {
            if (!NotificationsEnabled)
            {
                return;
            }
            // The data carries the open-outbox action and the current project ID under the
            // DataKeys names.
            var actionType = new Dictionary<string, string> {{DataKeys.ACTION, Actions.OPENOUTBOX}, { DataKeys.PROJECTID, UserData.ProjectID.ToString() } };
            new Common.Models.Notification(title, message, actionType, secondsAfterNow).Schedule(OutboxNotificationID);
        }
        /// <summary>
        /// Clears the fixed outbox ID whether the notification is still pending or already shown.
        /// </summary>
        public static void ClearScheduledOrDeliveredOutboxNotification()
        {
            var localNotificationService = DependencyService.Get<ILocalNotificationService>();
            localNotificationService.ClearScheduledOrDeliveredNotification(OutboxNotificationID);
        }
    }
}
