/*
 * Queues one captured location point and its photos for upload. The constructor copies the post
 * item's IDs, the project and the location onto the action. AddPhotos stores each photo next to
 * its serialized post object, in a subfolder of a per-action outbox folder. Process picks one of
 * two commit paths. If Data.Items already holds items, their in-memory ImageBytes are uploaded.
 * Otherwise the items are rebuilt from that folder by GetPhotos, uploaded from their files, and
 * the folder is deleted once the capture is committed. Both paths upload attachments before
 * sending the capture, and report the outcome through the succeeded or failed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Common.Caching.Synchronization;
using Common.Utilities;
using Calbedex.Shared.Xml;
using Field.Models;
using Field.Service;
using Field.Services;
using SQLite;

using File = System.IO.File;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace Field.Caching.Synchronization
{
    public class CaptureAction : FieldSyncAction<APP_PostCaptureLocationPoint>
    {
        // Serializable properties

        public CaptureTypeEnum CaptureType { get; set; }

        // Constructors

        public CaptureAction()
        {
        }

        public CaptureAction(int projectID, APP_PostCaptureLocationPoint postItem, CaptureTypeEnum captureType)
        {
            // Parameters

            Data = postItem;

            ObjectID = postItem.ID;
            ObjectGuid = postItem.Guid;
            ProjectID = projectID;

            //

            CaptureType = captureType;

            // Location

            SetLocation(postItem.Location);
        }

        /// <summary>
        /// Falls back to the first item's type only when CaptureType is Unknown; First() throws if
        /// Items has no elements.
        /// </summary>
        [Ignore]
        public CaptureTypeEnum Type => CaptureType == CaptureTypeEnum.Unknown ? Data.Items.First().Type : CaptureType;
        /// <summary>
        /// A null Items makes the null-conditional result null, which is not equal to true, so the
        /// property is false.
        /// </summary>
        [Ignore]
        public bool IsLegacyAction => Data.Items?.Any() == true;

        // Process

        public override async void Process()
        {
            // Process is async void, so callers cannot await it; the dispatched events are the
            // only way the outcome leaves this method, and any exception from either commit path
            // becomes a failed event.
            try
            {
                if (IsLegacyAction)
                {
                    await Commit_OLD();
                }
                else
                {
                    await Commit();
                }
                DispatchProcessSucceededEvent();
            }
            catch (Exception e)
            {
                DispatchProcessFailedEvent(e);
            }
        }

        private async Task Commit()
        {
            var service = WS.GetFieldService(Auth, ProjectID, timeout: 1800);

            // Each key is a freshly deserialized post object, so the dictionary maps each item
            // back to its photo file on disk; with no Binaries folder the result is empty and
            // nothing is uploaded.
            var itemsDict = GetPhotos<APP_PostCaptureItem>().ToDictionary(x => x.PostObject, y => y.LocalFilePath);
            // Replaces whatever items Data held with the ones read from disk, so the committed
            // capture carries exactly the stored photos.
            Data.Items = itemsDict.Keys.ToList();

            // Commit attachments

            var success = await TryCommitAttachments(service, Data.Items,

                getData: item => File.ReadAllBytes(itemsDict[item]),
                getExtensionWithoutDot: item => "jpg",
                onAttachmentCommitted: (item, binaryStoreGuid) =>
                {
                    item.BinaryStoreGuid = binaryStoreGuid;
                    item.ImageBytes = null;
                }
            );

            // Uploads can fail after some attachments already succeeded, so only items still
            // lacking a BinaryStoreGuid get their bytes read again and sent inline.
            if (!success)
            {
                // Send image data inline for items that were not uploaded

                Data.Items.Where(x => string.IsNullOrWhiteSpace(x.BinaryStoreGuid)).ForEach(x => x.ImageBytes = File.ReadAllBytes(itemsDict[x]));
            }

            await service.CommitCaptureLocationPointAsync(Data);

            // Runs only after the commit call returns; if it throws, the exception skips this line
            // and the photo files stay on disk.
            DeleteActionFolder();
        }

        private async Task Commit_OLD()
        {
            // The upload result is not checked here, because the commit callback only runs after a
            // successful upload; items whose upload failed keep their ImageBytes when the capture
            // is sent.
            var service = WS.GetFieldService(Auth, ProjectID, timeout: 1800);

            // Commit attachments

            await TryCommitAttachments(service, Data.Items,

                getData: item => item.ImageBytes,
                getExtensionWithoutDot: item => "jpg",
                onAttachmentCommitted: (item, binaryStoreGuid) =>
                {
                    item.BinaryStoreGuid = binaryStoreGuid;
                    item.ImageBytes = null;
                }
            );

            // Commit capture

            await service.CommitCaptureLocationPointAsync(Data);
        }

        // File handling

        const string POST_DATA_NAME = "postdata.xml";
        /// <summary>
        /// Matched without extension because AddPhotos keeps the source file's extension on the
        /// copied photo.
        /// </summary>
        const string POST_FILE_NAME_WITHOUT_EXTENSION = "postfile";

        public void DeleteActionFolder()
        {
            if (Directory.Exists(ActionFolderPath))
            {
                Directory.Delete(ActionFolderPath, recursive: true);
            }
        }

        /// <summary>
        /// Lazy iterator yielding one item per subfolder, in the layout AddPhotos writes:
        /// postdata.xml plus a postfile.* image; img is null when no such image exists. Nothing is
        /// read until the sequence is enumerated.
        /// </summary>
        public IEnumerable<ActionBinaryItem<T>> GetPhotos<T>() where T : new()
        {
            var folder = ActionBinaryFolderPath;

            if (!Directory.Exists(folder))
            {
                yield break;
            }

            var subFolders = Directory.GetDirectories(folder);

            foreach (var subFolder in subFolders)
            {
                var files = Directory.GetFiles(subFolder);
                var postFile = files.FirstOrDefault(x => Path.GetFileName(x) == POST_DATA_NAME);
                var img = files.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == POST_FILE_NAME_WITHOUT_EXTENSION);

                var postData = new Serializer().Deserialize<T>(XElement.Load(postFile));

                yield return new ActionBinaryItem<T>(postData, img);
            }
        }

        /// <summary>
        /// A null or empty input returns before the folder is touched, so existing photos survive
        /// even with clearFolder true; with clearFolder false, new photos are added beside the old
        /// ones.
        /// </summary>
        public void AddPhotos<T>(IEnumerable<ActionBinaryItem<T>> binaries, bool clearFolder = true) where T : new()
        {
            if (binaries == null || !binaries.Any())
            {
                return;
            }

            // Get folder path and create it

            var folder = ActionBinaryFolderPath;
            if (Directory.Exists(folder) && clearFolder)
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);

            // Save files

            foreach (var binary in binaries)
            {
                var postString = new Serializer().Serialize(binary.PostObject).ToString();

                var source = binary.LocalFilePath;

                // A new guid per photo keeps subfolder names from colliding, even when several
                // photos share a source file name.
                var mainFolder = Path.Combine(folder, Guid.NewGuid().ToString());
                var postData = Path.Combine(mainFolder, POST_DATA_NAME);
                var entityFile = Path.Combine(mainFolder, POST_FILE_NAME_WITHOUT_EXTENSION + Path.GetExtension(source));

                Directory.CreateDirectory(mainFolder);
                File.WriteAllText(postData, postString);
                // File.Copy throws if the source is missing; photos copied earlier in the loop
                // stay on disk.
                File.Copy(source, entityFile);
            }
        }

        /// <summary>
        /// The folder is keyed by ObjectGuid, so every action for the same object shares one
        /// folder.
        /// </summary>
        public string ActionFolderPath => Path.Combine(OutboxExtensions.OutboxBinaryFolderPath, ObjectGuid);
        public string ActionBinaryFolderPath => Path.Combine(ActionFolderPath, "Binaries");
    }

    /// <summary>
    /// Pairs a post object with the path of its photo file, both when photos are written and when
    /// they are read back.
    /// </summary>
    public class ActionBinaryItem<T> where T : new()
    {
        public T PostObject { get; set; }
        public string LocalFilePath { get; set; }

        public ActionBinaryItem(T postObject, string localFilePath)
        {
            PostObject = postObject;
            LocalFilePath = localFilePath;
        }
    }
}
