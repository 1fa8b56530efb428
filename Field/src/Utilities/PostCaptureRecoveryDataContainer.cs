/*
 * Carries a capture location point, its photo entries and the capture type as the data written to
 * the capture recovery file. The three-argument constructor fills it with trimmed copies, so the
 * saved XML holds only the copied fields and not the caller's objects.
 */
namespace Field.Utilities
{
    using System.Collections.Generic;
    using System.Linq;
    using Field.Service;

    public class CaptureRecoveryDataContainer
    {
        public CaptureTypeEnum CaptureType;

        public List<CapturePhotoFile> CapturePhotoFiles { get; set; }

        public APP_PostCaptureLocationPoint PostLocationPoint { get; set; }

        /// <summary>
        /// Leaves every member at its default, so CapturePhotoFiles and PostLocationPoint are null
        /// until they are set.
        /// </summary>
        public CaptureRecoveryDataContainer()
        {
        }

        public CaptureRecoveryDataContainer(APP_PostCaptureLocationPoint postLocationPoint, List<CapturePhotoFile> capturePhotoFiles, CaptureTypeEnum captureType)
        {
            CopyPostCaptureLocationPointWithoutItems(postLocationPoint);
            CopyCapturePhotoFilesWithoutData(capturePhotoFiles);
            CaptureType = captureType;
        }

        private void CopyPostCaptureLocationPointWithoutItems(APP_PostCaptureLocationPoint postLocationPoint)
        {
            // Only these five fields are copied; every other member keeps the value a new point
            // starts with.
            PostLocationPoint = new APP_PostCaptureLocationPoint
            {
                Guid = postLocationPoint.Guid,
                ID = postLocationPoint.ID,
                Location = postLocationPoint.Location,
                LocationChanged = postLocationPoint.LocationChanged,
                Name = postLocationPoint.Name
            };
        }

        private void CopyCapturePhotoFilesWithoutData(List<CapturePhotoFile> capturePhotoFiles)
        {
            // Copies six fields per photo into new objects; a null list throws inside the save
            // task, which then writes nothing.
            CapturePhotoFiles = capturePhotoFiles.Select(capturePhotoFile => new CapturePhotoFile
            {
                CreationDate = capturePhotoFile.CreationDate,
                Guid = capturePhotoFile.Guid,
                ID = capturePhotoFile.ID,
                ImageURL = capturePhotoFile.ImageURL,
                ThumbnailURL = capturePhotoFile.ThumbnailURL,
                Type = capturePhotoFile.Type
            }).ToList();
        }
    }
}
