/*
 * Base class for field sync actions. Location is kept as flat, serializable properties; the
 * SetLocation overloads fill them and the Location property rebuilds them into one
 * LocationCompactItem. TryCommitAttachments is the shared upload step. It reserves one upload slot
 * per attachment, uploads all attachments concurrently, and hands each slot's guid back to the
 * caller through a callback. GetErrorMessage turns the stored error into text for the user.
 */
using Common.Caching.Synchronization;
using Common.Models;
using Common.Utilities;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Field.Caching.Synchronization
{
    public abstract class FieldSyncAction<T> : SyncAction<T>, IFieldSyncAction where T : new()
    {
        // Serializable properties

        public int ProjectID { get; set; }
        public string DrawingExternalID { get; set; }
        public string LevelExternalID { get; set; }
        // View
        public double View2U { get; set; }
        public double View2V { get; set; }
        public double View3X { get; set; }
        public double View3Y { get; set; }
        public double View3Z { get; set; }
        // Target
        public double? Target3X { get; set; }
        public double? Target3Y { get; set; }
        public double? Target3Z { get; set; }
        // PDF
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public LocationType LocationType { get; set; }

        // Location

        public LocationCompactItem Location
        {
            get
            {
                // Builds a new object on every read, so changing the returned item does not change
                // the action; View3X/Y/Z are not set by either SetLocation overload.
                return new LocationCompactItem
                {
                    LevelExternalID = LevelExternalID,
                    DrawingExternalID = DrawingExternalID,
                    LocationTypeID = LocationType.ToLocationType(),
                    // Target
                    Target3X = Target3X,
                    Target3Y = Target3Y,
                    Target3Z = Target3Z,
                    // View
                    View3X = View3X,
                    View3Y = View3Y,
                    View3Z = View3Z,
                    View2U = View2U,
                    View2V = View2V,
                    // PDF
                    Latitude = Latitude,
                    Longitude = Longitude
                };
            }
        }

        /// <summary>
        /// Sets location properties.
        /// </summary>
        /// <param name="location">Selected drawing location</param>
        public void SetLocation(Field.Service.PostLocation location)
        {
            // A null location leaves every location property unchanged.
            if (location != null)
            {
                DrawingExternalID = location.DrawingExternalID;
                LevelExternalID = location.LevelExternalID;
                View2U = location.MapU;
                View2V = location.MapV;
                Target3X = location.TargetX;
                Target3Y = location.TargetY;
                Target3Z = location.TargetZ;
                LocationType = location.GetLocationType();
                Latitude = location.Latitude;
                Longitude = location.Longitude;

                // When the location has no target, the world coordinates are stored as the target,
                // so Target3X/Y/Z hold whichever point is available.
                if (!location.GetTarget().HasValue)
                {
                    Target3X = location.WorldX;
                    Target3Y = location.WorldY;
                    Target3Z = location.WorldZ;
                }
            }
        }

        /// <summary>
        /// Unlike the other overload, this copies the target as it is, with no fallback to world
        /// coordinates.
        /// </summary>
        public void SetLocation(Field.Service.LocationCompactItem location)
        {
            if (location != null)
            {
                DrawingExternalID = location.DrawingExternalID;
                LevelExternalID = location.LevelExternalID;
                View2U = location.View2U;
                View2V = location.View2V;
                Target3X = location.Target3X;
                Target3Y = location.Target3Y;
                Target3Z = location.Target3Z;
                LocationType = location.GetLocationType();
                Latitude = location.Latitude;
                Longitude = location.Longitude;
            }
        }

        // HTTP

        protected async static Task<bool> TryCommitAttachments<U>(FieldServiceMobileClient service, IEnumerable<U> documents, Func<U, byte[]> getData, Func<U, string> getExtensionWithoutDot, Action<U, string> onAttachmentCommitted)
        {
            try
            {
                // Materializing once means a lazy source such as a Where query is enumerated a
                // single time, and Count matches the attachments that get slots.
                var attachments = documents.ToList();

                // An empty list succeeds without contacting the service.
                if (!attachments.Any())
                {
                    return true;
                }

                // Get slots

                Stack<string> slots;

                // If slots cannot be created, no upload starts and no item is changed, so callers
                // still hold all their data.
                try
                {
                    var createSlots = await service.CreateBinaryStoreUploadSlotsAsync(attachments.Count);

                    // Each Pop hands out a distinct slot; if the service returns fewer slots than
                    // attachments, Pop throws and the outer catch returns false.
                    slots = new Stack<string>(createSlots.Value);
                }
                catch
                {
                    return false;
                }

                // Upload attachments

                var binaryUpload = WS.BinaryUpload;

                // ToList after the pairing pops every slot on the calling thread before any upload
                // task runs, because Stack<T> is not thread-safe.
                var tasks = attachments
                    .Select(x => (slots.Pop(), x))
                    .ToList()
                    .Select(binary => new Func<Task>(() => Task.Run(async () =>
                    {
                        var attachment = binary.x;
                        var binaryStoreGuid = binary.Item1;

                        // Example: an extension of ".jpg" or "jpg" both give "<new guid>.jpg",
                        // because Trim removes the dot.
                        var filename = Guid.NewGuid().ToString() + "." + getExtensionWithoutDot(attachment).Trim('.');

                        await binaryUpload.UploadAsync(getData(attachment), filename, binaryStoreGuid);

                        // The callback runs only after that item's upload completes, so items
                        // whose upload fails keep their original data.
                        onAttachmentCommitted(attachment, binaryStoreGuid);
                    })))
                    .ToList();

                await CalbedexUtil.RunConcurrently(tasks);

                return true;
            }
            catch (Exception e)
            {
                // Any exception that reaches here, such as a failed upload, is reported and turned
                // into false; items whose uploads already finished keep their new guids.
                CalbedexUtil.ReportError(e);
                return false;
            }
        }

        // Error methods

        public string GetErrorMessage()
        {
            // Only these two exact messages map to the wrong-credentials text.
            if (ErrorMessage == "Unrecognized auth" || ErrorMessage == "Unrecognized user/password")
            {
                return L.T("Wrong password or username");
            }
            else if (CalbedexUtil.IsInternetConnectivityError(ErrorMessage))
            {
                return L.T("Please check your internet connection.");
            }
            else if (ErrorCode == "InvalidInput" || ErrorCode == "InvalidUserInput")
            {
                // Input errors are shown in full, with only their line breaks adjusted.
                return Language.FixNewLines(ErrorMessage);
            }
            else
            {
                // Other messages are cut to their first 100 characters; a null message returns
                // null, because the lifted comparison with null is false.
                return ErrorMessage?.Length > 100 ? ErrorMessage.Substring(0, 100) : ErrorMessage;
            }
        }
    }
}
