/*
 * Keeps a crash-recovery copy of one control plan registration and its photos on disk. Save queues
 * a background task that, under a shared lock, clones the plan, optionally copies edited photo
 * files and writes the container as XML. Get reads that XML back, fills photo bytes from the
 * copied files and drops photos that have no file. Clear deletes the whole folder and raises a
 * generation counter that queued saves check, so a save requested before a clear writes nothing
 * after it.
 */
namespace Field.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Common;
    using Common.DependencyServices;
    using Common.Models;
    using Common.Utilities;
    using Calbedex.Shared.Xml;
    using Field.Service;
    using Path = System.IO.Path;
    using PhotoFile = Common.Models.PhotoFile;

    public static class ControlPlanDataRecovery
    {
        private static readonly IFileSystem FS = DependencyServiceFactory.FileSystem;
        /// <summary>
        /// Serializes background saves with Clear, so a delete can't run in the middle of a write.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Raised by Clear; a queued save started before a clear does not write anything.
        /// </summary>
        private static int clearGeneration;
        private static readonly string PostControlPlanFilename = "PostControlPlan.xml";
        private static readonly string DataRecoveryFolder = Path.Combine(FS.RootFolderPath, "ControlPlanRecovery");
        private static readonly string DataRecoveryPhotoFolder = Path.Combine(DataRecoveryFolder, "Photos");
        private static readonly string DataRecoveryFile = Path.Combine(DataRecoveryFolder, PostControlPlanFilename);

        /// <summary>
        /// True only when the folder and the XML file both exist; copied photos alone don't count
        /// as recoverable data.
        /// </summary>
        public static bool HasData => FS.DirectoryExists(DataRecoveryFolder) && FS.FileExists(DataRecoveryFile);

        public static void Save(APP_PostControlPlanRegistration sourceControlPlan, IEnumerable<DocumentFile> controlPlanPhotos, bool savePhotoData = false)
        {
            // A missing plan or one with ChecklistTypeID 0 is ignored, and any earlier recovery
            // data is left as it is.
            if (sourceControlPlan == null || sourceControlPlan.ChecklistTypeID == 0)
            {
                return;
            }

            // Read on the caller's thread before queuing; if Clear runs first, e.g. raising 3 to
            // 4, the task sees 3 != 4 and returns.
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

                    // Photos is replaced below, so the clone keeps the caller's registration
                    // object from being changed.
                    APP_PostControlPlanRegistration copiedControlPlan = sourceControlPlan.Clone();
                    List<DocumentFile> initialPhotos = controlPlanPhotos.ToList();
                    // Every photo, whatever its type, becomes a PostImage entry; Get later keeps
                    // only the entries whose copied file exists.
                    copiedControlPlan.Photos = initialPhotos.Select(x => x.ToPostImage(false)).ToList();
                    ControlPlanRecoveryDataContainer recoveryDataContainer = new ControlPlanRecoveryDataContainer
                    {
                        PostControlPlan = copiedControlPlan,
                        ExistingPhotos = initialPhotos.Where(photo => !(photo is PhotoFile)).ToList()
                    };

                    if (savePhotoData && initialPhotos.Any())
                    {
                        // Runs before the XML write; each copy failure is swallowed inside, so the
                        // XML is still written.
                        Save(initialPhotos);
                    }

                    string asd = new Serializer().Serialize(recoveryDataContainer).ToString();
                    FS.WriteAllText(DataRecoveryFile, asd);
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static ControlPlanRecoveryDataContainer Get()
        {
            string content = string.Empty;
            try
            {
                content = FS.ReadAllText(DataRecoveryFile);
                ControlPlanRecoveryDataContainer recoveryDataContainer = new Serializer().Deserialize<ControlPlanRecoveryDataContainer>(XElement.Parse(content));
                SetPhotoData(recoveryDataContainer.PostControlPlan.Photos);
                return recoveryDataContainer;
            }
            catch (Exception ex)
            {
                // Reports the raw text (empty if the read itself failed), then deletes the
                // recovery folder, after which HasData is false unless the delete failed.
                CalbedexUtil.ReportError(ex, content);
                Clear();
                return null;
            }
        }

        public static void Clear()
        {
            lock (Lock)
            {
                // Raised inside the lock before the delete, so any save queued earlier but not yet
                // started finds a changed generation and skips its write, even if the delete
                // fails.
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

        private static void Save(IEnumerable<DocumentFile> photos)
        {
            foreach (DocumentFile photo in photos)
            {
                try
                {
                    // Only PhotoFile entries are copied, from EditedImagePath; other entries are
                    // recovered through ExistingPhotos instead.
                    if (!(photo is PhotoFile photoFile))
                    {
                        continue;
                    }

                    // Named by the photo's Guid and overwritten if present; each photo has its own
                    // try, so one failed copy doesn't stop the rest.
                    string photoRecoveryPath = Path.Combine(DataRecoveryPhotoFolder, photo.Guid);
                    FS.CopyFile(photoFile.EditedImagePath, photoRecoveryPath, true);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void SetPhotoData(List<PostImage> photos)
        {
            List<PostImage> photosNotFound = new List<PostImage>();
            foreach (PostImage photo in photos)
            {
                string photoPath = Path.Combine(DataRecoveryPhotoFolder, photo.GetRecoveryDocumentFileGuid());
                if (FS.FileExists(photoPath))
                {
                    byte[] photoData = FS.ReadAllBytes(photoPath);
                    photo.Data = photoData;
                }
                else
                {
                    photosNotFound.Add(photo);
                }
            }

            // Removes by key rather than by reference, so every entry whose key matches a missing
            // one goes; e.g. after a save with savePhotoData false and no earlier copies, every
            // entry is dropped.
            photos.RemoveAll(x => photosNotFound.Any(y => y.GetRecoveryDocumentFileGuid() == x.GetRecoveryDocumentFileGuid()));
        }

        private static APP_PostControlPlanRegistration Clone(this APP_PostControlPlanRegistration original)
        {
            // Round-trips through the same XML serializer as the recovery file, so the clone holds
            // only what that serializer writes.
            string serialize = new Serializer().Serialize(original).ToString();
            return new Serializer().Deserialize<APP_PostControlPlanRegistration>(XElement.Parse(serialize));
        }
    }
}
