/*
 * Keeps a crash-recovery copy of an unsaved task, checklist, control plan or capture on disk, and
 * offers it back the next time the app checks. TaskDataRecovery and ChecklistDataRecovery each
 * write XML and copied photo files under their own folder from a background task. A per-class lock
 * and a clear counter serialise that work, so a save queued before a Clear writes nothing.
 * DataRecovery.CheckRecoveryData asks each store's HasData in turn, reads the first store that has
 * data, and shows an alert on the main thread. The answer either opens the matching compose page
 * filled with the recovered data or deletes the stored data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Calbedex.Shared.Xml;
using Field.Models;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.Utilities
{
    /// <summary>
    /// Holds no state of its own: it reads from the four recovery stores, asks the user, and then
    /// either pushes a compose page or clears the store, logging an analytics event in both cases.
    /// </summary>
    public static class DataRecovery
    {
        /// <summary>
        /// Check task, checklist, control plan and capture data in that order. Only one should be recoverable. 
        /// </summary>
        public static async Task CheckRecoveryData()
        {
            // The whole check runs on the thread pool, so file reads and deserialisation stay off
            // the UI thread; only the alerts and page pushes are marshalled to the main thread.
            // Because the branches are chained with else-if, one call handles at most one store,
            // even when several have data.
            await Task.Run(async () =>
            {
                if (TaskDataRecovery.HasData)
                {
                    var data = TaskDataRecovery.Get();
                    // A null from Get means the stored file could not be read or parsed; Get has
                    // already reported the error and cleared the store, so no alert is shown.
                    if (data == null) return;
                    // The background flow waits here until one of the two alert buttons is
                    // pressed; true means the user chose Recover.
                    if (await MainThread.InvokeOnMainThreadAsync(async () => await RecoveryDisplayAlert(L.T("Do you want to recover your task?"), L.T("You have an unsaved task from the last time you used the app. Data will be lost if you do not recover it."))))
                    {
                        await RecoverTask(data);
                    }
                    else
                    {
                        DeleteDataTask();
                    }
                }
                else if (ChecklistDataRecovery.HasData)
                {
                    var data = ChecklistDataRecovery.Get();
                    if (data == null) return;
                    if (await MainThread.InvokeOnMainThreadAsync(async () => await RecoveryDisplayAlert(L.T("Do you want to recover your checklist?"), L.T("You have an unsaved checklist from the last time you used the app. Data will be lost if you do not recover it."))))
                    {
                        await RecoverChecklist(data);
                    }
                    else
                    {
                        DeleteDataChecklist();
                    }
                }
                else if (ControlPlanDataRecovery.HasData)
                {
                    var data = ControlPlanDataRecovery.Get();
                    if (data == null) return;
                    if (await MainThread.InvokeOnMainThreadAsync(async () => await RecoveryDisplayAlert(L.T("Do you want to recover your registration?"), L.T("You have an unsaved registration from the last time you used the app. Data will be lost if you do not recover it."))))
                    {
                        await RecoverControlPlan(data);
                    }
                    else
                    {
                        DeleteDataControlPlan();
                    }
                }
                else if (CaptureDataRecovery.HasData)
                {
                    var captureContainer = CaptureDataRecovery.Get();

                    // As in the other branches, a null container means Get failed and already
                    // cleared the capture data.
                    if (captureContainer == null) return;
                    var captureType = captureContainer.CaptureType;

                    var alertString = "";
                    var detailString = "";
                    if (captureType == CaptureTypeEnum.Photo)
                    {
                        alertString = L.T("Do you want to recover your photo album?");
                        detailString = L.T("You have an unsaved photo album from the last time you used the app. Data will be lost if you do not recover it.");
                    }
                    else if (captureType == CaptureTypeEnum.Image360)
                    {
                        alertString = L.T("Do you want to recover your 360 photo?");
                        detailString = L.T("You have an unsaved 360 photo from the last time you used the app. Data will be lost if you do not recover it.");
                    }


                    // The capture type read from the container picks the wording here and is
                    // passed on to the recover and delete paths below.
                    if (await MainThread.InvokeOnMainThreadAsync(async () => await RecoveryDisplayAlert(alertString, detailString)))
                    {
                        await RecoverCapture(captureContainer, captureType);
                    }
                    else
                    {
                        DeleteDataCapture(captureType);
                    }
                }
            });
        }

        /// <summary>
        /// Turns the callback-based alert into an awaitable bool. Both buttons complete the same
        /// TaskCompletionSource, Delete data with false and Recover with true, and the method
        /// returns once either button is pressed. TrySetResult keeps a second callback from
        /// throwing if the task is already complete.
        /// </summary>
        private static async Task<bool> RecoveryDisplayAlert(string title, string message)
        {
            var dataRecoveryAlertTCS = new TaskCompletionSource<bool>();
            DependencyServiceFactory.AppUtils.DisplayAlert(title, message, new AlertButton[]
                {
                    new AlertButton(L.T("Delete data"), AlertButton.Type.Destructive, () =>
                    {
                        dataRecoveryAlertTCS.TrySetResult(false);
                    }),

                    new AlertButton(L.T("Recover"), AlertButton.Type.Default, () =>
                    {
                        dataRecoveryAlertTCS.TrySetResult(true);
                    })
                });

            return await dataRecoveryAlertTCS.Task;
        }

        /// <summary>
        /// Each delete helper logs which kind of data was dropped and then calls the store's Clear,
        /// which also makes any save still queued for that store write nothing.
        /// </summary>
        private static void DeleteDataTask()
        {
            Analytics.TrackEvent("Recovery", "Delete recovery data", "Task");
            TaskDataRecovery.Clear();
        }

        private static void DeleteDataChecklist()
        {
            Analytics.TrackEvent("Recovery", "Delete recovery data", "Checklist");
            ChecklistDataRecovery.Clear();
        }

        private static void DeleteDataControlPlan()
        {
            Analytics.TrackEvent("Recovery", "Delete recovery data", "ControlPlan");
            ControlPlanDataRecovery.Clear();
        }

        /// <summary>
        /// The analytics label depends on the capture type, but CaptureDataRecovery.Clear takes no
        /// type, so the whole capture store is cleared.
        /// </summary>
        private static void DeleteDataCapture(CaptureTypeEnum captureType)
        {
            Analytics.TrackEvent("Recovery", "Delete recovery data", captureType.ToAnalyticLabel());
            CaptureDataRecovery.Clear();
        }

        private static async Task RecoverTask(TaskDataRecovery.TaskRecoveryDataContainer taskDataContainer)
        {
            Analytics.TrackEvent("Recovery", "Recover data", "Task");

            // The current page is looked up on the background thread and then used on the main
            // thread to push the recovered page modally.
            var currentPage = CalbedexUtil.GetCurrentPage();

            var task = taskDataContainer.Task;
            BimSelection selection = null;
            // Only the first of the task's locations becomes the selection; with null or no
            // locations the page gets a null selection.
            if (task.Locations?.Any() == true)
            {
                selection = BimSelection.From(task.Locations.FirstOrDefault());
            }

            // GetDocumentFiles reads saved photo bytes from disk here, still on the background
            // thread, before the page is built on the main thread.
            var photoFiles = new ObservableCollection<DocumentFile>(taskDataContainer.GetDocumentFiles());
            await MainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    var composeTaskPage =
                        new ComposeTaskPage(task, selection, false, null, true, photoFiles);
                    // The recovered page gets SetIsChanged before it is pushed, as in the control
                    // plan and capture paths.
                    composeTaskPage.SetIsChanged();
                    await currentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(composeTaskPage));
                });
        }

        /// <summary>
        /// The checklist arrives from ChecklistDataRecovery.Get with photo bytes already restored
        /// and with items whose photo file is missing already removed.
        /// </summary>
        private static async Task RecoverChecklist(PostChecklist checklist)
        {
            Analytics.TrackEvent("Recovery", "Recover data", "Checklist");

            var currentPage = CalbedexUtil.GetCurrentPage();
            BimSelection selection = null;
            if (checklist.Location != null)
            {
                selection = BimSelection.From(checklist.Location);
            }

            await MainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    var composeChecklistPage =
                        new ComposeChecklistPage(checklist, default(int?), selection);
                    await currentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(composeChecklistPage));
                });
        }
        
        /// <summary>
        /// Public, unlike the task and checklist variants; the container is handed whole to the
        /// registration page.
        /// </summary>
        public static async Task RecoverControlPlan(
            ControlPlanRecoveryDataContainer controlPlanContainer)
        {
            Analytics.TrackEvent("Recovery", "Recover data", "ControlPlan");

            var currentPage = CalbedexUtil.GetCurrentPage();
            await MainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    var composeControlPlanRegistrationPage =
                        new ComposeControlPlanRegistrationPage(controlPlanContainer);
                    composeControlPlanRegistrationPage.SetIsChanged();
                    await currentPage.Navigation.PushModalAsyncFixed(
                        new ExtendedNavigationPage(
                            composeControlPlanRegistrationPage));
                });
        }

        /// <summary>
        /// Splits the container into its location point and photo files and opens the capture
        /// gallery with the capture type chosen by the caller.
        /// </summary>
        public static async Task RecoverCapture(CaptureRecoveryDataContainer captureRecoveryDataContainer, CaptureTypeEnum captureType)
        {
            Analytics.TrackEvent("Recovery", "Recover data", captureType.ToAnalyticLabel());

            var currentPage = CalbedexUtil.GetCurrentPage();
            var capture = captureRecoveryDataContainer.PostLocationPoint;
            var capturePhotoFiles = captureRecoveryDataContainer.CapturePhotoFiles;

            await MainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    var captureGalleryPage =
                        new CaptureGalleryPage(capture, captureType, capturePhotoFiles);
                    captureGalleryPage.SetIsChanged();
                    await currentPage.Navigation.PushModalAsyncFixed(
                        new ExtendedNavigationPage(
                            captureGalleryPage));
                });
        }
    }

    /// <summary>
    /// Stores one task at a time under RootFolderPath/TaskRecovery: PostTask.xml holds the
    /// serialized container, and the Photos subfolder holds copies of unsynced photos named by
    /// their Guid. Each save overwrites the previous file.
    /// </summary>
    public static class TaskDataRecovery
    {
        private static readonly IFileSystem FS = DependencyServiceFactory.FileSystem;
        /// <summary>
        /// Serialises background saves and Clear within this class, so a write and a folder delete
        /// never interleave.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Raised by Clear; a queued save started before a clear does not write anything.
        /// </summary>
        private static int clearGeneration;
        private static readonly string PostTaskFileName = "PostTask.xml";

        private static readonly string DataRecoveryFolder = Path.Combine(FS.RootFolderPath, "TaskRecovery");
        private static readonly string DataRecoveryPhotoFolder = Path.Combine(DataRecoveryFolder, "Photos");
        private static readonly string DataRecoveryFile = Path.Combine(DataRecoveryFolder, PostTaskFileName);

        /// <summary>
        /// The XML file is what marks data as recoverable; a folder holding only photos does not
        /// count.
        /// </summary>
        public static bool HasData => FS.DirectoryExists(DataRecoveryFolder) &&
                                      FS.FileExists(DataRecoveryFile);

        // ReSharper disable once MethodHasAsyncOverload
        public static void Save(PostTask sourcePostTask, IEnumerable<DocumentFile> photos, bool savePhotoData = false)
        {
            // A null task or one with TypeID 0 is not saved, and any earlier recovery file stays
            // as it was.
            if (sourcePostTask == null || sourcePostTask.TypeID == 0)
            {
                return;
            }
            // The counter is read on the calling thread. For example, if a save reads 3 and a
            // Clear runs before the queued work, the counter becomes 4, so the work sees 3 != 4
            // and returns without writing.
            int saveGeneration = clearGeneration;
            // Runs in the background and returns at once; exceptions reach
            // CalbedexUtil.ReportError through the continuation and never reach the caller.
            Task.Run(
                () =>
                {
                    lock (Lock)
                    {
                        if (saveGeneration != clearGeneration)
                        {
                            return;
                        }

                        // Both folders are created on every save if they are missing, since Clear
                        // deletes the whole tree.
                        if (!FS.DirectoryExists(DataRecoveryFolder))
                        {
                            FS.CreateDirectory(DataRecoveryFolder);
                        }

                        if (!FS.DirectoryExists(DataRecoveryPhotoFolder))
                        {
                            FS.CreateDirectory(DataRecoveryPhotoFolder);
                        }

                        // The copy made by the serializer round trip lets Photos be set to null
                        // below without touching the caller's task.
                        var postTask = sourcePostTask.Clone();
                        // Photo files are actually uploaded in the Task
                        postTask.Photos = null;

                        // The photos sequence is enumerated here, inside the background work, not
                        // when Save was called.
                        var photoList = photos.ToList();

                        var recoveryData = new TaskRecoveryDataContainer(postTask, photoList);

                        var xml = new Serializer().Serialize(recoveryData).ToString();
                        // Photo bytes are copied only when asked for and when the list is
                        // non-empty. Without a copy, GetDocumentFiles still restores photos that
                        // have an upload id, but drops the others.
                        if (savePhotoData && photoList.Any())
                        {
                            Save(photoList);
                        }

                        // The XML is written after any photo copies, so on a first save HasData,
                        // which checks for this file, turns true only once the copies are in
                        // place.
                        FS.WriteAllText(DataRecoveryFile, xml);
                    }
                }).ContinueWith(
                CalbedexUtil.ReportError,
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Any exception, such as a missing file or malformed XML, is reported along with the text
        /// read so far, which is still empty if the read itself failed. The store is then cleared
        /// and null is returned.
        /// </summary>
        public static TaskRecoveryDataContainer Get()
        {
            var xmlRead = "";
            try
            {
                xmlRead = FS.ReadAllText(DataRecoveryFile);
                return new Serializer().Deserialize<TaskRecoveryDataContainer>(XElement.Parse(xmlRead));

            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, xmlRead);
                Clear();
                return null;
            }
        }

        public static void Clear()
        {
            lock (Lock)
            {
                // The counter is raised before the delete and stays raised even if the delete
                // fails, whose error is swallowed.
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
                    // Ignored
                }
            }
        }

        /// <summary>
        /// Save the data so we can recover if you crash.
        /// </summary>
        /// <param name="photos"></param>
        private static void Save(IEnumerable<DocumentFile> photos)
        {
            foreach (var photo in photos)
            {
                var documentFile = photo;

                // Unsynced photo
                // If it is synced it is already in the API
                if (!(documentFile.Data is int))
                {
                    var filePath = Path.Combine(DataRecoveryPhotoFolder, documentFile.Guid);
                    
                    if (documentFile is PhotoFile photoFile)
                    {
                        FS.CopyFile(photoFile.EditedImagePath, filePath, true);                        
                    }
                }
            }
        }

        /// <summary>
        /// Deep-copies the task by writing it to XML and reading it back, so the copy holds only
        /// what Serializer writes out.
        /// </summary>
        private static PostTask Clone(this PostTask postTask)
        {
            var xml = new Serializer().Serialize(postTask).ToString();
            return new Serializer().Deserialize<PostTask>(XElement.Parse(xml));
        }

        /// <summary>
        /// The serialized shape of a task recovery: the task itself plus one TaskAttachment per
        /// photo. The parameterless constructor is the one the serializer uses.
        /// </summary>
        public class TaskRecoveryDataContainer
        {
            public List<TaskAttachment> TaskAttachmentPhotos { get; set; }
            public PostTask Task { get; set; }

            public TaskRecoveryDataContainer()
            {
                // Empty for Xml Serialization
            }

            public TaskRecoveryDataContainer(PostTask task, List<DocumentFile> photos)
            {
                Task = task;
                TaskAttachmentPhotos = photos.Select(TaskAttachment.From).ToList();
            }

            /// <summary>
            /// Rebuilds the photo list for the compose page. An attachment whose copied file exists
            /// becomes a new PhotoFile from those bytes, keeping its Metadata and Guid. Otherwise,
            /// one with an upload id keeps its DocumentFile with OriginalPath passed through
            /// FileStoreUtilities.GetURL. Any other attachment is dropped.
            /// </summary>
            public List<DocumentFile> GetDocumentFiles()
            {
                var docs = TaskAttachmentPhotos.Select(TaskAttachment.ToDocumentFile).ToList();
                var files = new List<DocumentFile>();
                foreach (var documentFile in docs)
                {
                    var filePath = Path.Combine(DataRecoveryPhotoFolder, documentFile.Guid);
                    // The local copy is checked first, so it wins even when the attachment also
                    // has an upload id.
                    if (FS.FileExists(filePath))
                    {                       
                        var bytes = FS.ReadAllBytes(filePath);
                        var photoFile = DependencyServiceFactory.PhotoUtil.CreatePhotoFile(bytes);
                        photoFile.Metadata = documentFile.Metadata;
                        photoFile.Guid = documentFile.Guid;
                        files.Add(photoFile);

                    }
                    else if (documentFile.Data is int)
                    {
                        documentFile.OriginalPath = FileStoreUtilities.GetURL(documentFile.OriginalPath);
                        files.Add(documentFile);
                    }
                }

                return files;
            }

            public class TaskAttachment
            {
                public string Guid { get; set; }
                public string OriginalPath { get; set; }
                public string ThumbnailPath { get; set; }
                public string Caption { get; set; }

                public PostTaskPhoto PostPhoto;

                public TaskAttachment()
                {
                    // Empty for Xml Serialization
                }

                /// <summary>
                /// OriginalPath goes through DataCache.Instance.RemoveAuthFromUrl before it is
                /// stored, while ThumbnailPath is kept as given.
                /// </summary>
                public static TaskAttachment From(DocumentFile p)
                {
                    return new TaskAttachment
                    {
                        Guid = p.Guid,
                        Caption = p.Caption,
                        OriginalPath = DataCache.Instance.RemoveAuthFromUrl(p.OriginalPath),
                        ThumbnailPath = p.ThumbnailPath,
                        PostPhoto = p.ToPostPhoto()
                    };
                }

                /// <summary>
                /// Synced means the PostPhoto has an upload id. For example, UploadID 42 gives Data
                /// as a boxed int 42, not editable, with the gray overlay. UploadID null gives Data
                /// null, which then fails the is int checks, is editable and has no overlay. Every
                /// result is deletable, and null metadata stays null.
                /// </summary>
                public static DocumentFile ToDocumentFile(TaskAttachment p)
                {
                    var isSynched = p.PostPhoto.UploadID.HasValue;

                    return new DocumentFile()
                    {
                        Caption = p.Caption,
                        Data = p.PostPhoto.UploadID,
                        Guid = p.Guid,
                        IsDeletable = true,
                        IsEditable = !isSynched,
                        Metadata = p.PostPhoto.Metadata?.Select(e => new KeyValuePair<string, string>(e.Key, e.Value)).ToList(),
                        OriginalPath = p.OriginalPath,
                        ThumbnailPath = p.ThumbnailPath,
                        OverlayImage = isSynched ? "FileStoreGray.png" : null
                    };
                }
            }
        }
    }

    /// <summary>
    /// Same layout as the task store, under RootFolderPath/ChecklistRecovery with
    /// PostChecklist.xml. Here the PostChecklist itself is serialized, and photo items are matched
    /// to copied files by Guid.
    /// </summary>
    public static class ChecklistDataRecovery
    {
        private static readonly IFileSystem FS = DependencyServiceFactory.FileSystem;
        private static readonly object Lock = new object();
        /// <summary>
        /// Raised by Clear; a queued save started before a clear does not write anything.
        /// </summary>
        private static int clearGeneration;
        private static readonly string PostChecklistFileName = "PostChecklist.xml";

        private static readonly string DataRecoveryFolder = Path.Combine(FS.RootFolderPath,
            "ChecklistRecovery");

        private static readonly string DataRecoveryPhotoFolder =
            Path.Combine(DataRecoveryFolder, "Photos");

        private static readonly string DataRecoveryFile =
            Path.Combine(DataRecoveryFolder, PostChecklistFileName);

        public static bool HasData => FS.DirectoryExists(DataRecoveryFolder) && FS.FileExists(DataRecoveryFile);

        // ReSharper disable once MethodHasAsyncOverloadWithCancellation
        public static void Save(PostChecklist sourceChecklist, IEnumerable<ChecklistPhoto> checklistPhotos, bool savePhotoData = false)
        {
            // A null checklist or one with TemplateID 0 is not saved.
            if (sourceChecklist == null || sourceChecklist.TemplateID == 0)
            {
                return;
            }

            // The photo list is materialised on the calling thread before the work is queued; null
            // leaves the checklist items untouched.
            var photos = checklistPhotos?.ToList();

            int saveGeneration = clearGeneration;
            Task.Run(
                () =>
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

                        // Works on a serializer copy so the item changes below do not alter the
                        // caller's checklist.
                        var checklist = sourceChecklist.Clone();

                        if (photos != null)
                        {
                            // Remove byte[] from the PostChecklistItem
                            var newPhotoItems = photos.Select(ChecklistUtilities.ToPostWithoutData).ToList();
                            newPhotoItems.ForEach(np => np.Value = DataCache.Instance.RemoveAuthFromUrl(np.Value));
                            // For example, items [A, B] where B has Guid g1 and a photo also has
                            // g1: B is removed and the photo's item is appended, giving [A,
                            // g1-item], so photo items end up after the others.
                            var removeGuids = photos.Select(x => x.DocumentFile.Guid);
                            checklist.Items.RemoveAll(x => removeGuids.Contains(x.Guid));
                            checklist.Items.AddRange(newPhotoItems);
                        }

                        var xml = new Serializer().Serialize(checklist).ToString();
                        // Photo files are copied only when asked for; the XML is written last, as
                        // in the task store.
                        if (savePhotoData && photos != null)
                        {
                            Save(photos);
                        }

                        FS.WriteAllText(DataRecoveryFile, xml);
                    }
                }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Get the saved recovery data
        /// </summary>
        /// <returns>The Data or null if not found</returns>
        public static PostChecklist Get()
        {
            var xmlRead = "";
            try
            {
                xmlRead = FS.ReadAllText(DataRecoveryFile);
                var checklist = new Serializer().Deserialize<PostChecklist>(XElement.Parse(xmlRead));
                // Photo bytes are restored before returning, and items whose copy is missing are
                // removed from the list.
                SetPhotoData(checklist.Items);

                return checklist;
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, xmlRead);
                Clear();
                return null;
            }
        }

        /// <summary>
        /// Delete the recovery file.
        /// </summary>
        public static void Clear()
        {
            lock (Lock)
            {
                // Raising the counter under the lock drops any save queued earlier; delete errors
                // are swallowed.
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
                    // Ignored
                }
            }
        }

        /// <summary>
        /// Save the data so we can recover if you crash.
        /// </summary>
        /// <param name="photos"></param>
        private static void Save(IEnumerable<ChecklistPhoto> photos)
        {
            // Each photo has its own try so that one failed copy skips only that photo; photos
            // that are not PhotoFile instances have no edited image path and are skipped.
            foreach (var photo in photos)
            {
                try
                {
                    var photoFile = photo.DocumentFile as PhotoFile;
                    if (photoFile == null) continue;
                    var pathItem1 = Path.Combine(DataRecoveryPhotoFolder, photo.DocumentFile.Guid);
                    FS.CopyFile(photoFile.EditedImagePath, pathItem1, true);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Restore the photodata correct if the data is there. 
        /// </summary>
        /// <param name="items"></param>
        private static void SetPhotoData(List<PostChecklistItem> items)
        {
            // Only attachment items whose Value is a local path need bytes from the recovery
            // folder; other items are left as they were.
            var photos = items.Where(
                x => x.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment &&
                     x.Value.IsLocalPath());

            LoadPhotos(items, photos);
        }


        private static void LoadPhotos(List<PostChecklistItem> items,
            IEnumerable<PostChecklistItem> photos)
        {
            // Missing items are collected and removed after the loop, because photos lazily
            // filters items, and changing the list during the foreach would throw.
            var photosNotFound = new List<PostChecklistItem>();
            foreach (var photo in photos)
            {
                var filePath = Path.Combine(DataRecoveryPhotoFolder, photo.Guid);
                if (FS.FileExists(filePath))
                {
                    var bytes = FS.ReadAllBytes(filePath);
                    photo.Data = bytes;
                }
                else
                {
                    photosNotFound.Add(photo);
                }
            }

            // Remove photos not loaded propperly
            items.RemoveAll(x => photosNotFound.Any(y => y.Guid == x.Guid));
        }

        /// <summary>
        /// Deep-copies the checklist through a serializer round trip; the copy holds only what
        /// Serializer writes out.
        /// </summary>
        private static PostChecklist Clone(this PostChecklist original)
        {
            var xml = new Serializer().Serialize(original).ToString();
            return new Serializer().Deserialize<PostChecklist>(XElement.Parse(xml));
        }
    }
}
