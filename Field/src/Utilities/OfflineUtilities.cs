/*
 * Prepares data for offline use in several ways. It downloads drawings and unzips them into their
 * local folders. It collects photo URLs from task reports, checklists and control plan
 * registrations that DataCache does not hold yet, and hands them to DataCache for download. It
 * also finds tasks and drafts whose cached copies are outdated. The callback and async drawing
 * downloads follow the same steps: write the zip to a temp file in the cache folder, extract each
 * entry whose path stays inside the drawing folder, fetch grid lines and snapping, and delete the
 * temp file whether or not these steps succeed. GetErrorMessage turns the failure counts of a
 * preparation run into the title and text of the closing message.
 */
using Common.Caching;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common.DependencyServices;
using Field.Service;
using System.Collections.Generic;
using Common.Utilities;
using Calbedex.Shared.Util;
using System.IO.Compression;
using System.IO;
using Field.Views;
using Field.Models;
using Xamarin.Forms;
using Field.Caching;
using Field.ModuleFileStore.Utilities;

namespace Field.Utilities
{
    class OfflineUtilities
    {
        /// <summary>
        /// Callback variant of DownloadDrawingAsync. It downloads the zipped drawing, unpacks it
        /// into the local drawing folder and then fetches grid lines and snapping. done runs only
        /// when all of this succeeds. An exception thrown while unpacking is passed to error, as
        /// are failures the client reports.
        /// </summary>
        public static void DownloadDrawing(SimpleHttpClient client, BimDrawing drawing, Action done, Action<Exception> error)
        {
            // The success lambda and the failure lambda both report through the caller's
            // callbacks, and done can only be reached from the success lambda.
            client.DownloadStreamAsync(
                Common.Utilities.Utilities.HTTPSify(drawing.Geometry.CachePath + ".zip"),
                stream =>
                {
                    var fileSystem = DependencyServiceFactory.FileSystem;


                    string localDrawingPath = DrawingUtilities.GetLocalDrawingPath(drawing);
                    string tempPath = fileSystem.CacheFolderPath + "/" + drawing.PrefixedID + "_temp.zip";

                    try
                    {
                        // Removes a leftover temp file from an earlier run before writing; any
                        // exception from the delete is ignored.
                        fileSystem.DeleteFile(tempPath);
                    } catch (Exception) { }

                    try { 
                        // ZipArchive reads the central directory at the end of an archive, so the
                        // download is first saved to a file it can seek in.
                        fileSystem.WriteStream(tempPath, stream);

                        using (var inputStream = DependencyServiceFactory.FileSystem.OpenStreamRead(tempPath))
                        {
                            // With leaveOpen false, disposing the archive also closes inputStream.
                            using (var za = new ZipArchive(inputStream, ZipArchiveMode.Read, false))
                            {
                                foreach (ZipArchiveEntry entry in za.Entries)
                                {
                                    using (Stream entryStream = entry.Open())
                                    {
                                        // Leading backslashes are stripped before the separators
                                        // are converted, so the relative path never starts with
                                        // '/', which Path.Combine would treat as rooted and use in
                                        // place of localDrawingPath.
                                        var relativePath = entry.FullName.TrimStart('\\').Replace('\\', '/');
                                        var writePath = Path.Combine(localDrawingPath, relativePath);
                                        // An entry that resolves outside localDrawingPath is
                                        // skipped, and the rest of the drawing is still extracted.
                                        if (!IsInsideFolder(localDrawingPath, writePath)) continue;
                                        var containingDir = Path.GetDirectoryName(writePath);
                                        fileSystem.CreateDirectory(containingDir);
                                        fileSystem.WriteStream(writePath, entryStream);
                                    }
                                }
                            }
                        }

                        // RunSync blocks the download callback until grid lines and snapping have
                        // been fetched, so done fires only after both. An exception from either
                        // one is caught below and passed to error.
                        AsyncUtilities.RunSync(LocationUtilities.GetOrDownloadGridLinesAsync(drawing));
                        AsyncUtilities.RunSync(LocationUtilities.GetOrDownloadSnappingAsync(drawing));
                    }
                    catch (Exception ex)
                    {
                        // The return skips done. The finally block still runs first and deletes
                        // the temp file.
                        error?.Invoke(ex);
                        return;
                    }
                    finally
                    {
                        try
                        {
                            fileSystem.DeleteFile(tempPath);
                        }
                        catch (Exception) { }
                    }

                    done?.Invoke();
                }, 
                ex =>
                {
                    error?.Invoke(ex);
                },
                5
            );
        }

        /// <summary>
        /// Unlike DownloadDrawing, this method catches nothing: an exception reaches the caller
        /// only after the finally block has removed the temp file. A new HttpClient is created when
        /// none is passed.
        /// </summary>
        public static async Task DownloadDrawingAsync(BimDrawing drawing, HttpClient client = null)
        {
            client = client ?? new HttpClient();
            var drawingUrl = Common.Utilities.Utilities.HTTPSify(drawing.Geometry.CachePath + ".zip");
            // The response stream stays open until extraction and the grid line and snapping
            // downloads have finished.
            using (var stream = await client.GetStreamAsync(drawingUrl))
            {
                var fileSystem = DependencyServiceFactory.FileSystem;

                string localDrawingPath = DrawingUtilities.GetLocalDrawingPath(drawing);
                string tempDrawingPath = fileSystem.CacheFolderPath + "/" + drawing.PrefixedID + "temp.zip";

                try
                {
                    fileSystem.DeleteFile(tempDrawingPath);
                }
                catch (Exception)
                {
                }

                try
                {
                    fileSystem.WriteStream(tempDrawingPath, stream);

                    using (var inputStream = DependencyServiceFactory.FileSystem.OpenStreamRead(tempDrawingPath))
                    {
                        using (var za = new ZipArchive(inputStream, ZipArchiveMode.Read, false))
                        {
                            foreach (ZipArchiveEntry entry in za.Entries)
                            {
                                using (Stream entryStream = entry.Open())
                                {
                                    var relativePath = entry.FullName.TrimStart('\\').Replace('\\', '/');
                                    var writePath = Path.Combine(localDrawingPath, relativePath);
                                    if (!IsInsideFolder(localDrawingPath, writePath)) continue;
                                    var containingDir = Path.GetDirectoryName(writePath);
                                    fileSystem.CreateDirectory(containingDir);
                                    fileSystem.WriteStream(writePath, entryStream);
                                }
                            }
                        }
                    }

                    // Grid lines and snapping are awaited in turn, so snapping is only fetched
                    // after the grid lines succeed.
                    await LocationUtilities.GetOrDownloadGridLinesAsync(drawing);
                    await LocationUtilities.GetOrDownloadSnappingAsync(drawing);
                }
                finally
                {
                    try
                    {
                        fileSystem.DeleteFile(tempDrawingPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Compares absolute paths. With a base of /data/d1, the entry ../x resolves to /data/x,
        /// which does not start with /data/d1/, so it counts as outside the folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base becomes "." and resolves to the current directory, because
            // Path.GetFullPath throws on an empty string.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps sibling folders out. Without it, /data/d10/a would
            // match the prefix /data/d1.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // The ordinal comparison is case-sensitive, so a path that differs from the base only
            // in letter case counts as outside.
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        public static List<int> GetOutdatedOrIncomplete(IEnumerable<TaskCompactItem> tasks)
        {
            // Keeps the IDs of tasks that the project's task cache reports as outdated or
            // incomplete for their latest revision. A null sequence yields an empty list.
            return tasks?.Where(t => ProjectCache.Instance.GetTaskCache().IsOutdatedOrIncomplete(t.TaskID, t.LatestRevisionID)).Select(t => t.TaskID).ToList() ?? new List<int>();
        }

        public static List<int> GetOutdated(IEnumerable<APP_Draft> drafts)
        {
            // A draft is included when DeleteDraftIfOutdated returns true for its ID. A null
            // sequence yields an empty list.
            return drafts?.Where(d => IsDraftOutdated(d.DraftID)).Select(c => c.DraftID).ToList() ?? new List<int>();
        }

        private static bool IsDraftOutdated(int draftID)
        {
            // RunSync blocks the calling thread for each draft in turn, because the LINQ filter
            // needs a plain bool.
            return AsyncUtilities.RunSync(ProjectCache.Instance.DraftList.DeleteDraftIfOutdated(draftID));
        }

        public static void AddPhoto(IEnumerable<string> urls, List<string> photos)
        {
            // Each URL goes through the single-URL overload, which does all the filtering.
            Common.Utilities.Utilities.ForEach(urls, url => AddPhoto(url, photos));
        }

        public static void AddPhoto(string url, List<string> photos)
        {
            if (photos == null) photos = new List<string>();
            // Null and empty URLs are dropped before HTTPSify is applied.
            if (string.IsNullOrEmpty(url)) return;

            url = Common.Utilities.Utilities.HTTPSify(url);
            // The cache check uses the HTTPS form, and URLs that DataCache already holds are left
            // out, so the list holds only what still has to be downloaded.
            if (DataCache.Instance.Contains(url)) return;
            photos.Add(url);
        }

        public static List<string> GetPhotos (IEnumerable<APP_TaskReport> reports)
        {
            // A null sequence of reports yields an empty list instead of throwing.
            return reports?.SelectMany(GetPhotos).ToList() ?? new List<string>();
        }

        public static List<string> GetPhotos(APP_TaskReport report)
        {
            var ret = new List<string>();

            AddPhoto(report.LocationImage2DNear(), ret);
            AddPhoto(report.LocationImage2DFar(), ret);
            AddPhoto(report.LocationImage3D(), ret);

            foreach (var entry in report.Entries)
            {
                // Attachments with a FileUploadID get their address from FileStoreUtilities.GetURL
                // applied to RemoteFileUrl. All other attachments use RemoteFileUrl directly. The
                // thumbnail URLs are added on the next line.
                AddPhoto(entry.Attachments?.Select(x => x.FileUploadID.HasValue ? FileStoreUtilities.GetURL(x.RemoteFileUrl) : x.RemoteFileUrl), ret);
                AddPhoto(entry.Attachments?.Select(x => x.ThumbnailUrl), ret);
            }

            // Removes whatever is still null, empty or whitespace-only after AddPhoto has run.
            ret.RemoveAll(string.IsNullOrWhiteSpace);
            return ret;
        }

        /// <summary>
        /// Narrower than GetPhotos for a report: it uses only the 3D location image and the
        /// attachments without a FileUploadID, so file store uploads are left out.
        /// </summary>
        public static List<string> GetSafetyObservationToIssuePhotos(APP_TaskReport report)
        {
            var ret = new List<string>();

            AddPhoto(report.LocationImage3D(), ret);

            foreach (var entry in report.Entries)
            {
                var attachments = entry.Attachments?.Where(x => !x.FileUploadID.HasValue)?.ToList();
                AddPhoto(attachments?.Select(x => x.RemoteFileUrl), ret);
                AddPhoto(attachments?.Select(x => x.ThumbnailUrl), ret);
            }

            ret.RemoveAll(string.IsNullOrWhiteSpace);
            return ret;
        }

        public static List<string> GetPhotos(List<Service.ViewChecklist> checklists)
        {
            return checklists?.SelectMany(GetPhotos).ToList() ?? new List<string>();
        }

        public static List<string> GetPhotos(Service.ViewChecklist checklist)
        {
            var ret = new List<string>();
            // A null checklist yields an empty list.
            if (checklist == null) return ret;

            // Value items with DataType 3 add both Value and PreviewValue, items with DataType 4
            // add only Value, and all other types add nothing.
            AddPhoto(checklist.ValueItems.Where(x => x.DataType == 3).Select(x => x.Value), ret);
            AddPhoto(checklist.ValueItems.Where(x => x.DataType == 3).Select(x => x.PreviewValue), ret);
            AddPhoto(checklist.ValueItems.Where(x => x.DataType == 4).Select(x => x.Value), ret);

            ret.RemoveAll(string.IsNullOrWhiteSpace);
            return ret;
        }
        

        internal static List<string> GetPhotos(List<APP_ControlPlanRegistration> registrations)
        {
            return registrations?.SelectMany(GetPhotos).ToList() ?? new List<string>();
        }

        public static List<string> GetPhotos(APP_ControlPlanRegistration registration)
        {
            var ret = new List<string>();
            if (registration == null) return ret;

            // Adds the full URL and the thumbnail of each photo. Unlike the other single-item
            // overloads, no whitespace filtering follows.
            AddPhoto(registration.Photos.Select(x => x.Url), ret);
            AddPhoto(registration.Photos.Select(x => x.Thumbnail), ret);

            return ret;
        }

        public static void DownloadPhotos(APP_TaskReport report, Action success, Action<Exception> error)
        {
            DownloadPhotos(GetPhotos(report), success, error);
        }

        public static void DownloadPhotos(List<APP_TaskReport> reports, Action success, Action<Exception> error)
        {
            DownloadPhotos(reports.SelectMany(GetPhotos).ToList(), success, error);
        }
        
        public static void DownloadPhotos(List<string> photos, Action success, Action<Exception> error)
        {
            // With nothing to fetch, success runs at once and DataCache is not called.
            if (photos == null || photos.Count == 0)
            {
                success?.Invoke();
            }
            else
            {
                DataCache.Instance.DownloadAndAdd(photos, e =>
                    {
                        error?.Invoke(e);
                    },
                    u => 
                    {
                        success?.Invoke();
                    }
                );
            }
        }

        public static Task DownloadPhotosAsync(List<string> photos)
        {
            // Unlike DownloadPhotos, this has no shortcut for a null or empty list and passes it
            // straight to DataCache.
            return DataCache.Instance.DownloadAndAddAsync(photos);
        }

        public static (string title, string message) GetErrorMessage(int tasksFailed, int checklistsFailed, int controlPlanRegistrationsFailed, int draftsFailed, int drawingsFailed) 
        {
            // The message only lists counts above zero. When every count is zero or less, the
            // "Done" pair is returned instead.
            if (tasksFailed > 0 || checklistsFailed > 0 || controlPlanRegistrationsFailed > 0 || drawingsFailed > 0 || draftsFailed > 0)
            {
                string message = L.T("Preparing for offline is complete, but there were some problems:") + "\n";
                // Lines are added in the order tasks, checklists, registrations, drafts, drawings,
                // which differs from the parameter order. With tasksFailed 2 and drawingsFailed 1,
                // the text has the header, a blank line, the task line, the drawing line, another
                // blank line and the retry hint.
                if (tasksFailed > 0) message += "\n" + Language.TranslateNumber(tasksFailed, "1 task could not be downloaded.", "{0} tasks could not be downloaded.");
                if (checklistsFailed > 0) message += "\n" + Language.TranslateNumber(checklistsFailed, "1 checklist could not be downloaded.", "{0} checklists could not be downloaded.");
                if (controlPlanRegistrationsFailed > 0) message += "\n" + Language.TranslateNumber(controlPlanRegistrationsFailed, "1 registration could not be downloaded.", "{0} registrations could not be downloaded.");
                if (draftsFailed > 0) message += "\n" + Language.TranslateNumber(draftsFailed, "1 draft could not be downloaded.", "{0} drafts could not be downloaded.");
                if (drawingsFailed > 0) message += "\n" + Language.TranslateNumber(drawingsFailed, "1 drawing could not be downloaded.", "{0} drawings could not be downloaded.");
                message += "\n\n" + L.T("Try again to download the missing data.");
                return (L.T("Error"), message);
            }
            else
            {
                return (L.T("Done"), L.T("You can now use the app offline."));
            }
        }
    }
}
