/*
 * Sends the app's analytics through the shared Common.Utilities.Analytics class. Initialize sets
 * that class up with a tracking ID, bundle identifier and app name chosen by product, plus the
 * version number and user GUID; TrackAppLink then reports an opened app link as an event. The
 * nested Category, Action and Label classes hold the strings passed as an event's category, action
 * and label, so every caller uses the same spelling. Category also maps a file-store folder type
 * to the category for a file or a folder of that type.
 */
using Common.Utilities;
using Common.Models;
using System;
using Field.Models;
using Field.Service;

namespace Field.Utilities
{
    public class FieldAnalytics
    {
        /// <summary>
        /// Tracking IDs come in pairs per product; only the production constants of each pair are
        /// referenced below.
        /// </summary>
        private const string FieldAppTrackingIDDev = "<FIELD_APP_TRACKING_ID_DEV>";
        private const string FieldAppTrackingIDProd = "<FIELD_APP_TRACKING_ID_PROD>";

        private const string FreeBimAppTrackingIDDev = "<FREEBIM_APP_TRACKING_ID_DEV>";
        private const string FreeBimAppTrackingIDProd = "<FREEBIM_APP_TRACKING_ID_PROD>";

        /// <summary>
        /// Only production tracking IDs are ever chosen here; the dev IDs are declared but never
        /// selected in this method.
        /// </summary>
        public static void Initialize(Models.Product product, string userGuid)
        {
            // These Field defaults stay unless the product is FreeBim, so a product without its
            // own branch reports under the Field tracking ID, bundle identifier and app name.
            string trackingID = FieldAppTrackingIDProd;
            string bundleIdentifier = "dk.calbedex.daluxqa";
            string appName = "Calbedex Field";

            // The FreeBim product reports under its own tracking ID, bundle identifier and app
            // name; every other product uses the Field values.
            if (product == Models.Product.FreeBim)
            {
                trackingID = FreeBimAppTrackingIDProd;
                bundleIdentifier = "com.calbedex.freebim";
                appName = "Calbedex BIM Viewer";
            }

            // The version comes from VersionCheckBase.VersionNumber rather than a parameter, so
            // every call reports that shared value; userGuid is passed through as given.
            Common.Utilities.Analytics.Initialize(trackingID, bundleIdentifier, appName, VersionCheckBase.VersionNumber, userGuid);
        }

        /// <summary>
        /// Origin and Type are read from appLink without a check, so a null appLink throws
        /// NullReferenceException at the switch.
        /// </summary>
        public static void TrackAppLink(AppLink appLink)
        {
            // Any origin not listed below is reported with the generic "App link" action.
            string action = Action.AppLink;
            switch (appLink.Origin)
            {
                // For example, a link with Origin Share is tracked with action "Share" and the
                // enum name of its Type as label; Enum.GetName gives null for a Type value not
                // defined in AppLinkTypeEnum.
                case AppLinkOrigin.PushNotification:
                    action = Action.PushNotification;
                    break;
                case AppLinkOrigin.Share:
                    action = Action.Share;
                    break;
                case AppLinkOrigin.InternalAppLink:
                    action = Action.InternalAppLink;
                    break;
            }
            // All app-link events are logged under the Registration category, with the link type's
            // enum name as the label.
            Common.Utilities.Analytics.TrackEvent(Category.Registration, action, Enum.GetName(typeof(AppLinkTypeEnum), appLink.Type));
        }

        /// <summary>
        /// Category names passed as the first argument of a tracked event.
        /// </summary>
        public class Category
        {
            public const string Registration = "Registration";
            public const string Recovery = "Recovery";
            public const string Measure = "Measure";
            public const string User = "User";

            //File store analytics
            public const string File = "File";
            /// <summary>
            /// Each file-store area has a file and a folder constant; the two mapping methods below
            /// choose between them, so a new folder type needs both constants and a case in each
            /// method.
            /// </summary>
            public const string FileFolder = "FileFolder";
            public const string PublishedFile = "PublishedFile";
            public const string SharedFile = "SharedFile";
            public const string PublishedFileFolder = "PublishedFileFolder";
            public const string SharedFileFolder = "SharedFileFolder";
            public const string VersionSetFile = "VersionSetFile";
            public const string VersionSetFolder = "VersionSetFolder";
            public const string DistributionListFile = "DistributionListFile";
            public const string DistributionListFolder = "DistributionListFolder";

            /// <summary>
            /// Categories outside the file store, each used as given by callers.
            /// </summary>
            public const string App = "App";
            public const string FreeBIM = "FreeBIM";
            public const string Capture = "Capture";
            public const string ChecklistItemPage = "ChecklistItemPage";
            public const string DrawingSelectionTreePage = "DrawingSelectionTreePage";
            public const string Safety = "Safety";
            public const string AppUpdateMigration = "AppUpdateMigration";

            /// <summary>
            /// Maps a folder type to the category used when tracking a file; unknown types give an
            /// empty category.
            /// </summary>
            public static String  GetCategoryForFileStoreFolderTypeFile(APP_FileStoreFolderTypeEnum fileStoreFolderTypeFile)
            {
                // For example, VersionSet gives "VersionSetFile", while the folder method returns
                // "VersionSetFolder" for the same value.
                switch (fileStoreFolderTypeFile)
                {
                    case APP_FileStoreFolderTypeEnum.Files: return Category.File;
                    case APP_FileStoreFolderTypeEnum.PublishedFiles: return Category.PublishedFile;
                    case APP_FileStoreFolderTypeEnum.SharedFiles: return Category.SharedFile;
                    case APP_FileStoreFolderTypeEnum.VersionSet: return Category.VersionSetFile;
                    case APP_FileStoreFolderTypeEnum.DistributionList: return Category.DistributionListFile;
                    default: return String.Empty;
                }
            }

            /// <summary>
            /// Same mapping as above, but for tracking a folder rather than a file.
            /// </summary>
            public static String GetCategoryForFileStoreFolderTypeFolder(APP_FileStoreFolderTypeEnum fileStoreFolderTypeFolder)
            {
                // The cases match the file method's cases one for one, so both methods give an
                // empty string for the same unlisted types.
                switch (fileStoreFolderTypeFolder)
                {
                    case APP_FileStoreFolderTypeEnum.Files: return Category.FileFolder;
                    case APP_FileStoreFolderTypeEnum.PublishedFiles: return Category.PublishedFileFolder;
                    case APP_FileStoreFolderTypeEnum.SharedFiles: return Category.SharedFileFolder;
                    case APP_FileStoreFolderTypeEnum.VersionSet: return Category.VersionSetFolder;
                    case APP_FileStoreFolderTypeEnum.DistributionList: return Category.DistributionListFolder;
                    default: return String.Empty;
                }
            }
        }

        /// <summary>
        /// Action strings are sent exactly as written, mostly as readable phrases with spaces;
        /// RemoveFromDevice is the one multi-word value written without spaces.
        /// </summary>
        public class Action
        {
            public const string New = "New";
            public const string Send = "Send";
            public const string Stop = "Stop";
            public const string Start = "Start";
            public const string DeleteRecoveryData = "Delete recovery data";
            public const string RecoverData = "Recover data";
            /// <summary>
            /// AppLink, PushNotification, Share and InternalAppLink are the actions TrackAppLink
            /// chooses between according to the link's origin.
            /// </summary>
            public const string AppLink = "App link";
            public const string PushNotification = "Push notification";
            public const string Share = "Share";
            public const string InternalAppLink = "Internal app link";
            public const string LatestTask = "Latest task";
            public const string LogOut = "Log out";
            public const string LogIn = "Log in";
            public const string Click = "Click";
            public const string OpenOutdatedPDF = "Open outdated PDF";
            public const string ShowOnDrawing = "Show on drawing";
            public const string Download = "Download";
            public const string RemoveFromDevice = "RemoveFromDevice";
            public const string Upload = "Upload";
            public const string StartAxisMeasuring = "Start axis measuring";
            public const string StartAxisMeasureCut = "Start axis measure cut";
            public const string NavigatedToNextItem = "Navigated to next item";
            public const string NavigatedToPreviousItem = "Navigated to previous item";
            public const string CreateSafetyIssueFromObservation = "Created a Safety issue based on an observation";
        }

        /// <summary>
        /// Label strings that narrow an event within its category and action.
        /// </summary>
        public class Label
        {
            public const string Task = "Task";
            public const string Checklist = "Checklist";
            public const string ChecklistPdf = "ChecklistPdf";
            public const string ControlPlan = "ControlPlan";
            public const string ControlPlanRegistration = "ControlPlanRegistration";
            public const string TwoD = "2D";
            /// <summary>
            /// TwoD and ThreeD are sent as "2D" and "3D", not as their member names.
            /// </summary>
            public const string ThreeD = "3D";
            /// <summary>
            /// The value sent is "CaptureImage360", which differs from the member name, so reports
            /// show that string.
            /// </summary>
            public const string CapturePhoto360 = "CaptureImage360";
            public const string CapturePhotoAlbum = "CapturePhotoAlbum";
        }
    }
}
