/*
 * Converts between the capture models (server location points, compact items, queued post objects
 * and photo files) and maps capture types to registration types, modes and analytics labels. New
 * location points and photos are built with ID 0 and a fresh Guid, which the gallery subtitle and
 * IsNew read as not yet uploaded. QuickAdd wraps a 360 photo file in a queued post item. It then
 * merges that item into the outbox action found under the callout's Guid, or commits a new action,
 * and drops the stale cached location point. The outdated checks read the project cache's
 * location-point and capture-list caches, and access levels come from the cached project
 * configuration. CapturePhotoFile is the shared photo record that carries ID, Guid, type, URLs and
 * date between these conversions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities.ExtensionMethods;
using Xamarin.Essentials;

namespace Field.Utilities
{
    public static class CaptureUtilities
    {
        /// <summary>
        /// Upper bound for a location point name.
        /// </summary>
        public const int LOCATION_POINT_NAME_MAX_LENGTH = 50;

        /// <summary>
        /// ID 0 marks a point not yet known to the server; a fresh Guid keeps it apart in the
        /// outbox.
        /// </summary>
        public static APP_PostCaptureLocationPoint CreateEmptyPost(BimSelection selection,
            CaptureTypeEnum captureType)
        {
            // A null selection still yields a post: Location is null, and for a non-Photo type the
            // name is null too, because no room or level name is found.
            return new APP_PostCaptureLocationPoint
            {
                ID = 0,
                Guid = Guid.NewGuid().ToString(),
                Name = GetLocationPointDefaultName(selection, captureType),
                Location = selection?.ToPostLocation(),
                Items = new List<APP_PostCaptureItem>(),
                LocationChanged = false
            };
        }

        /// <summary>
        /// Unlike From, this keeps the point's own Guid, so the post matches the existing point.
        /// Items starts empty and LocationChanged false, so photos and moves must be added
        /// afterwards.
        /// </summary>
        public static APP_PostCaptureLocationPoint ToPostLocationPoint(this APP_CaptureLocationPoint locationPoint)
        {
            return new APP_PostCaptureLocationPoint
            {
                ID = locationPoint.ID,
                Guid = locationPoint.Guid,
                Name = locationPoint.Name,
                Location = locationPoint.Location.ToPostLocation(),
                Items = new List<APP_PostCaptureItem>(),
                LocationChanged = false
            };
        }

        /// <summary>
        /// Keeps the server ID but gives a new Guid.
        /// </summary>
        public static APP_PostCaptureLocationPoint From(APP_CaptureCompactItem compactItem)
        {
            return new APP_PostCaptureLocationPoint
            {
                ID = compactItem.ID,
                Guid = Guid.NewGuid().ToString(),
                Name = compactItem.Name,
                Location = compactItem.Location.ToPostLocation(),
                Items = new List<APP_PostCaptureItem>(),
                LocationChanged = false
            };
        }

        /// <summary>
        /// Each part is trimmed first, so a room name of only spaces counts as missing and the
        /// level name is used instead. A room number without a room name is never used.
        /// </summary>
        public static string GetLocationPointDefaultName(BimSelection selection, CaptureTypeEnum captureType)
        {
            var roomName = selection?.Room?.Name?.Trim();
            var roomNumber = selection?.Room?.RoomNumber?.Trim();
            var levelName = selection?.Level?.Name?.Trim();
            // Room name plus number when a room is selected, else the level name. Photos add local
            // time, e.g. "Kitchen 1.04 - 05-03-2024 14:30".
            var name = !string.IsNullOrWhiteSpace(roomName)
                ? CalbedexUtil.Join(" ", roomName, roomNumber)
                : levelName;
            if (captureType == CaptureTypeEnum.Photo)
            {
                // Uses device local time at call time with minute precision, so two photo points
                // for the same room named in the same minute get the same name. The name is not
                // unique.
                return CalbedexUtil.Join(" - ", name, DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
            }

            return name;
        }

        /// <summary>
        /// CreationDate.ToDateTime() yields a nullable value, and .Value throws
        /// InvalidOperationException when the item's date cannot be converted.
        /// </summary>
        public static CapturePhotoFile ToCapturePhotoFile(APP_CaptureItem item)
        {
            return new CapturePhotoFile
            {
                ID = item.ID,
                Guid = item.Guid,
                Type = item.Type,
                ImageURL = item.ImageURL,
                ThumbnailURL = item.ThumbnailURL,
                CreationDate = item.CreationDate.ToDateTime().Value
            };
        }

        /// <summary>
        /// Overload for a queued item that carries its image as bytes in memory rather than as a
        /// URL.
        /// </summary>
        public static CapturePhotoFile ToCapturePhotoFile(APP_PostCaptureItem item)
        {
            // Writes the bytes to a temporary file used as both image and thumbnail.
            var tempImagefile = Photo360.CreateTemporary360PhotoFile(item.ImageBytes);

            return new CapturePhotoFile
            {
                ID = item.ID,
                Guid = item.Guid,
                Type = item.Type,
                CreationDate = item.CreationDate.ToDateTime().Value,
                ImageURL = tempImagefile,
                ThumbnailURL = tempImagefile
            };
        }

        /// <summary>
        /// Same as the byte overload, but the temporary file is built from the local file path
        /// stored with the queued action. The post object supplies ID, Guid, type and date.
        /// </summary>
        public static CapturePhotoFile ToCapturePhotoFile(this ActionBinaryItem<APP_PostCaptureItem> actionBinaryItem)
        {
            var item = actionBinaryItem.PostObject;

            var tempImagefile = Photo360.CreateTemporary360PhotoFile(actionBinaryItem.LocalFilePath);

            return new CapturePhotoFile
            {
                ID = item.ID,
                Guid = item.Guid,
                Type = item.Type,
                CreationDate = item.CreationDate.ToDateTime().Value,
                ImageURL = tempImagefile,
                ThumbnailURL = tempImagefile
            };
        }

        /// <summary>
        /// Reverse mapping that carries over only ID, Guid, type and date. The image and thumbnail
        /// URLs are not copied into the post item.
        /// </summary>
        internal static APP_PostCaptureItem ToPostCaptureLocationPointItem(CapturePhotoFile photo)
        {
            return new APP_PostCaptureItem
            {
                ID = photo.ID,
                Guid = photo.Guid,
                Type = photo.Type,
                CreationDate = photo.CreationDate.ToSimpleDateTime()
            };
        }

        /// <summary>
        /// Local photos are new (ID 0) and dated at import time, not from their metadata.
        /// </summary>
        internal static CapturePhotoFile ToCapturePhotoFile(PhotoFile photoFile)
        {
            // ImageURL points at the original full-size file, and ThumbnailURL at the separate
            // thumbnail file.
            return new CapturePhotoFile
            {
                ID = 0,
                Guid = photoFile.Guid,
                CreationDate = DateTime.UtcNow,
                Type = CaptureTypeEnum.Photo,
                ImageURL = photoFile.OriginalPath,
                ThumbnailURL = photoFile.ThumbnailPath
            };
        }

        /// <summary>
        /// Maps the two capture kinds one-to-one. Any other registration type throws, so callers
        /// may pass only Capture360 or CapturePhotoAlbum.
        /// </summary>
        public static CaptureTypeEnum ToCaptureType(this RegistrationType registrationType)
        {
            switch (registrationType)
            {
                case RegistrationType.Capture360:
                    return CaptureTypeEnum.Image360;
                case RegistrationType.CapturePhotoAlbum:
                    return CaptureTypeEnum.Photo;
                default:
                    throw new ArgumentOutOfRangeException(nameof(registrationType), registrationType, null);
            }
        }

        /// <summary>
        /// Inverse of ToCaptureType on RegistrationType. A round trip returns the original value
        /// for both supported kinds.
        /// </summary>
        public static RegistrationType ToRegistrationType(this CaptureTypeEnum captureType)
        {
            switch (captureType)
            {
                case CaptureTypeEnum.Image360:
                    return RegistrationType.Capture360;
                case CaptureTypeEnum.Photo:
                    return RegistrationType.CapturePhotoAlbum;
                default:
                    throw new ArgumentOutOfRangeException(nameof(captureType), captureType, null);
            }
        }

        /// <summary>
        /// Same pairing as ToRegistrationType, but into RegistrationMode. Unsupported capture types
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static RegistrationMode ToRegistrationMode(this CaptureTypeEnum captureType)
        {
            switch (captureType)
            {
                case CaptureTypeEnum.Image360:
                    return RegistrationMode.Capture360;
                case CaptureTypeEnum.Photo:
                    return RegistrationMode.CapturePhotoAlbum;
                default:
                    throw new ArgumentOutOfRangeException(nameof(captureType), captureType, null);
            }
        }

        /// <summary>
        /// Inverse of ToRegistrationMode. Unsupported modes throw rather than falling back to a
        /// default.
        /// </summary>
        public static CaptureTypeEnum ToCaptureType(this RegistrationMode registrationMode)
        {
            switch (registrationMode)
            {
                case RegistrationMode.Capture360:
                    return CaptureTypeEnum.Image360;
                case RegistrationMode.CapturePhotoAlbum:
                    return CaptureTypeEnum.Photo;
                default:
                    throw new ArgumentOutOfRangeException(nameof(registrationMode), registrationMode, null);
            }
        }

        /// <summary>
        /// item.Data must be a CapturePhotoFile. The as cast gives null for any other type, and the
        /// next line then throws NullReferenceException.
        /// </summary>
        public static GalleryItem ToGalleryItem(this ImageCollectionItem item)
        {
            var data = item.Data as CapturePhotoFile;

            // CreationDate is treated as UTC and shown in device local time.
            var subTitle = CalbedexUtil.FormatDate(data.CreationDate.ToLocalTime(), true);
            // ID 0 marks an item not yet uploaded, labelled "new".
            if (data.ID == 0)
            {
                subTitle = $"{subTitle} ({L.T("new")})";
            }

            return new GalleryItem(data.ImageURL, subTitle) {Data = data};
        }

        /// <summary>
        /// Unknown types return null instead of throwing, unlike the other type mappings here.
        /// </summary>
        public static string ToAnalyticLabel(this CaptureTypeEnum captureType)
        {
            switch (captureType)
            {
                case CaptureTypeEnum.Photo:
                    return "CapturePhotoAlbum";
                case CaptureTypeEnum.Image360:
                    return "CaptureImage360";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds the 360 photo to the queued capture for this callout if one exists, otherwise
        /// queues a new capture.
        /// </summary>
        public static void QuickAdd(CaptureDrawingCalloutItem calloutItem, string filePath, DateTime createdUTC)
        {
            // ID 0 and a fresh Guid mark the new 360 item as not uploaded. Its date comes from the
            // caller's UTC time, not from the file.
            var photo = new APP_PostCaptureItem
            {
                ID = 0,
                Guid = Guid.NewGuid().ToString(),
                Type = CaptureTypeEnum.Image360,
                CreationDate = createdUTC.ToSimpleDateTime()
            };
            // Pairs the post item with the local file path of its image.
            var actionPhoto = new ActionBinaryItem<APP_PostCaptureItem>(photo, filePath);

            APP_PostCaptureLocationPoint post;
            // A blank callout Guid skips the outbox lookup, so such a callout always gets a new
            // action.
            var existingCaptureAction = String.IsNullOrWhiteSpace(calloutItem.Guid)
                ? null
                : Outbox<CaptureAction>.Instance.GetAction(calloutItem.Guid);
            if (existingCaptureAction != null)
            {
                post = existingCaptureAction.Data;
                // The existing action is passed false and the new one true for the same flag of
                // AddPhotos.
                existingCaptureAction.AddPhotos(actionPhoto.Yield(), false);
            }
            else
            {
                // From keeps the callout's server ID while giving a new Guid, so the queued post
                // refers to the same server point.
                post = From(calloutItem.CompactItem);
                var action = new CaptureAction(UserData.ProjectID, post, CaptureTypeEnum.Image360);
                action.AddPhotos(actionPhoto.Yield(), true);
                Outbox<CaptureAction>.Instance.CommitAction(action);
            }

            // Removes the cached copy of a point that already has a server ID, as it is now
            // replaced by the queued one.
            DeleteOutdatedItem(post.ID);
        }

        /// <summary>
        /// Async void: the caller does not wait, and any exception from Delete is not seen by the
        /// caller.
        /// </summary>
        public static async void DeleteOutdatedItem(int id)
        {
            // An ID of 0 or below means the point exists only locally, so there is no cached
            // server copy to delete.
            if (id > 0)
            {
                await ProjectCache.Instance.GetCaptureLocationPointCache().Delete(id);
            }
        }

        /// <summary>
        /// Missing cache entries count as outdated here. Unlike DeleteOutdatedItem this is awaited,
        /// so errors from Delete reach the caller.
        /// </summary>
        public static async Task DeleteIfOutdated(int locationPointID)
        {
            var isOutdated = await IsOutdated(locationPointID, true);
            if (isOutdated)
            {
                await ProjectCache.Instance.GetCaptureLocationPointCache().Delete(locationPointID);
            }
        }

        /// <summary>
        /// Compares the modified stamps of the cached point and the capture list;
        /// nonExistingIsOutdated sets the result when entries are missing.
        /// </summary>
        public static async Task<bool> IsOutdated(int locationPointID, bool nonExistingIsOutdated = false)
        {
            // The location-point lookup is awaited while the capture list is read synchronously.
            // Either may be null when nothing is cached for the ID.
            var cachedModifiedLocationPoint = (await ProjectCache.Instance.GetCaptureLocationPointCache().GetCaptureLocationPoint(locationPointID))?.Modified;
            var cachedModifiedCaptureList = ProjectCache.Instance.GetCaptureListCache().Get(locationPointID)?.Modified;

            return RegistrationUtilities.IsOutdated(cachedModifiedLocationPoint, cachedModifiedCaptureList, nonExistingIsOutdated);
        }

        public static DateTime GetExifDateOrDefault(byte[] imageBytes)
        {
            // The metadata is read as key-value pairs from an in-memory stream over the given
            // bytes.
            var photoMetadata = DependencyServiceFactory.PhotoUtil.GetMetadata(new System.IO.MemoryStream(imageBytes));
            // Looks up the EXIF original capture time; a missing tag leaves the value null for the
            // conversion.
            var dateExif = photoMetadata.FirstOrDefault(x => x.Key == "DateTimeOriginal").Value;

            // The conversion turns the EXIF text into UTC, and it decides what a null or
            // unparsable value yields.
            return dateExif.ConvertExifDateTimeToDateTimeUTC();
        }

        public static APP_CaptureAccessLevelEnum GetAccessLevel(CaptureTypeEnum captureType)
        {
            // Read on each call from the cached project configuration, so a changed configuration
            // takes effect on the next call.
            var project = ProjectCache.Instance.ProjectConfiguration?.Project;
            switch (captureType)
            {
                case CaptureTypeEnum.Photo:
                    // No project configuration means no access.
                    return project?.CapturePhotoAlbumAccessLevel ?? APP_CaptureAccessLevelEnum.NoAccess;
                case CaptureTypeEnum.Image360:
                    return project?.Capture360AccessLevel ?? APP_CaptureAccessLevelEnum.NoAccess;
                default:
                    throw new ArgumentOutOfRangeException(nameof(captureType), captureType, null);
            }
        }
    }

    /// <summary>
    /// Shared photo record for remote server photos and for local or temporary files. ID 0 marks it
    /// as new, and the Guid identifies it across conversions.
    /// </summary>
    public class CapturePhotoFile
    {
        /// <summary>
        /// Every instance starts with its own Guid, so one is always present.
        /// </summary>
        private string _Guid = System.Guid.NewGuid().ToString();

        public int ID { get; set; }

        public CaptureTypeEnum Type { get; set; }

        public string ImageURL { get; set; }

        public string ThumbnailURL { get; set; }

        public DateTime CreationDate { get; set; }

        public string Guid
        {
            get => _Guid;
            set
            {
                // Blank values are ignored, keeping the existing Guid.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _Guid = value;
                }
            }
        }

        /// <summary>
        /// Images with a valid URL are remote; other values are local file paths.
        /// </summary>
        public bool IsRemoteFile => Common.Utilities.Utilities.IsValidUrl(ImageURL);

        /// <summary>
        /// Same ID 0 rule that the gallery subtitle uses for its "new" label.
        /// </summary>
        public bool IsNew => ID == 0;

        /// <summary>
        /// Photos built from queued post items use one temporary file as both image and thumbnail,
        /// so they always count as having a thumbnail.
        /// </summary>
        public bool HasThumbnail => !string.IsNullOrWhiteSpace(ThumbnailURL);
    }
}
