/*
 * Keeps a crash-recovery copy of one capture location point and its photos under a CaptureRecovery
 * folder. Save queues a locked background task that writes a trimmed container as XML and then, if
 * asked, copies local photo files named by Guid. Get reads the XML back and repoints recovered
 * photos at temporary files built from the copies. Clear deletes the folder and raises a
 * generation counter that queued saves check before writing, and Get calls Clear when reading
 * fails.
 */
namespace Field.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Common;
    using Common.DependencyServices;
    using Common.Models;
    using Common.Utilities;
    using Calbedex.Shared.Xml;
    using Field.Service;
    using Path = System.IO.Path;

    public static class CaptureDataRecovery
    {
        private static readonly IFileSystem FS = DependencyServiceFactory.FileSystem;
        private static readonly object Lock = new object();
        /// <summary>
        /// Raised by Clear; a queued save started before a clear does not write anything.
        /// </summary>
        private static int clearGeneration;
        private static readonly string PostCaptureFileName = "PostCapture.xml";
        private static readonly string DataRecoveryFolder = Path.Combine(FS.RootFolderPath, "CaptureRecovery");
        private static readonly string DataRecoveryPhotoFolder = Path.Combine(DataRecoveryFolder, "Photos");
        private static readonly string DataRecoveryFile = Path.Combine(DataRecoveryFolder, PostCaptureFileName);

        public static bool HasData => FS.DirectoryExists(DataRecoveryFolder) && FS.FileExists(DataRecoveryFile);

        public static void Save(APP_PostCaptureLocationPoint postLocationPoint, List<CapturePhotoFile> photos, bool savePhotos, CaptureTypeEnum captureType)
        {
            // Only a null point is skipped; every other point is written, whatever its capture
            // type.
            if (postLocationPoint == null)
            {
                return;
            }

            // Captured before queuing; a Clear that gets the lock before the task makes the two
            // values differ, and the task returns without writing.
            int saveGeneration = clearGeneration;
            Task.Run(() =>
            {
                lock (Lock)
                {
                    if (saveGeneration != clearGeneration)
                    {
                        return;
                    }

                    if (!FS.DirectoryExists(DataRecoveryFolder))
                    {
                        FS.CreateDirectory(DataRecoveryFolder);
                    }

                    if (!FS.DirectoryExists(DataRecoveryPhotoFolder))
                    {
                        FS.CreateDirectory(DataRecoveryPhotoFolder);
                    }

                    // The container copies the selected fields when the task runs, not when Save
                    // is called, so it reflects the point and list as they are at that time.
                    CaptureRecoveryDataContainer recoveryDataContainer = new CaptureRecoveryDataContainer(postLocationPoint, photos, captureType);
                    string serializedCapture = new Serializer().Serialize(recoveryDataContainer).ToString();
                    // The XML is written before the photo copies, so a copy failure leaves the XML
                    // in place with no file for that photo.
                    FS.WriteAllText(DataRecoveryFile, serializedCapture);

                    if (savePhotos)
                    {
                        Save(photos);
                    }
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static CaptureRecoveryDataContainer Get()
        {
            string content = string.Empty;
            try
            {
                content = FS.ReadAllText(DataRecoveryFile);
                CaptureRecoveryDataContainer recoveryDataContainer = new Serializer().Deserialize<CaptureRecoveryDataContainer>(XElement.Parse(content));
                SetPhotoData(recoveryDataContainer);
                return recoveryDataContainer;
            }
            catch (Exception ex)
            {
                // Reports the raw text (empty if the read failed) and deletes the recovery folder
                // before returning null.
                CalbedexUtil.ReportError(ex, content);
                Clear();
                return null;
            }
        }

        public static void Clear()
        {
            lock (Lock)
            {
                // Raised first, so a save queued before this call skips its write even if the
                // delete below fails and is swallowed.
                clearGeneration++;
                try
                { 
                    if (FS.DirectoryExists(DataRecoveryFolder))
                    {
                        FS.DeleteDirectory(DataRecoveryFolder, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static void SetPhotoData(CaptureRecoveryDataContainer captureRecoveryDataContainer)
        {
            List<CapturePhotoFile> capturePhotoFiles = new List<CapturePhotoFile>();
            foreach (CapturePhotoFile existingPhoto in captureRecoveryDataContainer.CapturePhotoFiles)
            {
                string photoPath = Path.Combine(DataRecoveryPhotoFolder, existingPhoto.Guid);
                if (FS.FileExists(photoPath))
                {
                    // Both URLs point at the temporary file built from the copy, not at the copy
                    // itself.
                    string jpgRecoveryPhotoPath = Photo360.CreateTemporary360PhotoFile(photoPath);
                    existingPhoto.ImageURL = jpgRecoveryPhotoPath;
                    existingPhoto.ThumbnailURL = jpgRecoveryPhotoPath;
                    capturePhotoFiles.Add(existingPhoto);
                }
                else if (!existingPhoto.IsNew)
                {
                    capturePhotoFiles.Add(existingPhoto);
                }
            }

            captureRecoveryDataContainer.CapturePhotoFiles = capturePhotoFiles;
        }

        private static void Save(IEnumerable<CapturePhotoFile> photos)
        {
            foreach (CapturePhotoFile photo in photos)
            {
                if (photo.IsRemoteFile)
                {
                    continue;
                }

                string photoRecoveryPath = Path.Combine(DataRecoveryPhotoFolder, photo.Guid);
                // Copies from ImageURL to Photos/<Guid>, overwriting; with no catch, one failure
                // ends the loop and faults the task, which is passed to ReportError, and earlier
                // copies stay on disk.
                FS.CopyFile(photo.ImageURL, photoRecoveryPath, true);
            }
        }
    }
}
