/*
 * Wraps a checklist attachment in a DocumentFile and tags it with the template key and dynamic
 * instance it belongs to, which are the fields the attachment filters match on. One constructor
 * builds it from a server view item, one from a posted item, and one from an existing
 * DocumentFile. File-store attachments get a resolved URL and an overlay icon, are not editable,
 * and keep their upload ID in Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Extensions;
using Common.Models;
using Xamarin.Forms;
using Common.DependencyServices;
using Field.Service;

namespace Field.Utilities
{
    public class ChecklistPhoto
    {
        public string Key { get; set; }
        public string DynamicInstanceID { get; set; }
        public DocumentFile DocumentFile { get; set; }

        /// <summary>
        /// Value and PreviewValue pass through HTTPSify. The caption prefers the creation display
        /// date and falls back to the file name. The file is editable only when it is not in the
        /// file store and either belongs to no instance or AllowDynamicItemAttachments is set.
        /// </summary>
        public ChecklistPhoto(ViewChecklistItem item)
        {
            var isFileStoreFile = item.IsFileStoreFileChecklistAttachment();
            var value = Common.Utilities.Utilities.HTTPSify(item.Value);
            Key = item.Key;
            DynamicInstanceID = item.DynamicInstanceID;
            DocumentFile = new DocumentFile
            {
                Guid = item.Guid,
                OriginalPath = isFileStoreFile ? ModuleFileStore.Utilities.FileStoreUtilities.GetURL(value) : value,
                ThumbnailPath = Common.Utilities.Utilities.HTTPSify(item.PreviewValue),
                Caption = !string.IsNullOrWhiteSpace(item.CreationDisplayDate) ? item.CreationDisplayDate : item.FileName,
                IsDeletable = true,
                IsEditable = (string.IsNullOrWhiteSpace(item.DynamicInstanceID) || ChecklistUtilities.AllowDynamicItemAttachments) && !isFileStoreFile,
                OverlayImage = isFileStoreFile ? "FileStoreGray.png" : null,
                Data = item.FileUploadID,
            };
            // The creation date is stored as DateTimeOriginal metadata, formatted with the
            // invariant culture.
            if (item.CreationDate.HasValue)
            {
                DocumentFile.Metadata = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("DateTimeOriginal", item.CreationDate.Value.ToString(Common.Utilities.CalbedexUtil.CalbedexDateTimeFormat, CultureInfo.InvariantCulture))
                };
            }
        }

        /// <summary>
        /// Stripped from posted metadata keys, so "exif.Orientation" becomes "Orientation"; Replace
        /// removes every occurrence in the key, not just a leading one.
        /// </summary>
        public const string ExifKeyPrefix = "exif.";

        /// <summary>
        /// Three branches, checked in this order: new bytes that are not a deletion become a
        /// platform photo file; otherwise a file-store item is read from the store; otherwise the
        /// item is an existing remote file. An empty-byte deletion of a non-file-store item
        /// therefore falls into the last branch.
        /// </summary>
        public ChecklistPhoto(PostChecklistItem item)
        {
            DocumentFile docFile;
            var isFileStoreFile = item.IsFileStoreFileChecklistAttachment();

            if (item.Data != null && !item.IsDeletedChecklistAttachment()) // If this is a new attachment
            {
                docFile = DependencyService.Get<IPhotoUtil>().CreatePhotoFile(item.Data, Common.Utilities.FileType.None);
            }
            else if (isFileStoreFile) // If this should be read from the file store
            {
                docFile = new DocumentFile
                {
                    Data = item.FileUploadID,
                    OverlayImage = "FileStoreGray.png",
                    Caption = item.Filename,
                    OriginalPath = ModuleFileStore.Utilities.FileStoreUtilities.GetURL(item.Value)
                };

                // A file-store image uses its original URL as the thumbnail; other files get no
                // thumbnail.
                docFile.ThumbnailPath = docFile.IsImage ? docFile.OriginalPath : null;
            }
            else // If this is an existing attachment, either image or document
            {
                docFile = new DocumentFile
                {
                    OriginalPath = Common.Utilities.Utilities.HTTPSify(item.Value),
                    Caption = item.Filename
                };

                // The empty byte array is copied so that the DocumentFile still reads as deleted.
                if (item.IsDeletedChecklistAttachment())
                {
                    docFile.FileBytes = item.Data;
                }
            }

            docFile.Guid = item.Guid;
            docFile.IsDeletable = true;
            docFile.IsEditable = !isFileStoreFile;
            docFile.Metadata = item.Metadata?.Select(x => new KeyValuePair<string, string>(x.Key.Replace(ExifKeyPrefix, string.Empty), x.Value))
                                             .ToList() ?? new List<KeyValuePair<string, string>>();

            Key = item.Key;
            DynamicInstanceID = item.DynamicInstanceID;
            DocumentFile = docFile;
        }

        public ChecklistPhoto(DocumentFile item, string key, string dynamicInstanceID)
        {
            Key = key;
            DynamicInstanceID = dynamicInstanceID;
            DocumentFile = item;
        }
    }

    public class ChecklistHelpTextLink
    {
        public int FirstIndexInString { get; set; }
        public int LastIndexInString { get; set; }
        public string UrlLink { get; set; }
        public Uri Uri { get; set; }
    }
}
