/*
 * Downloads the selected drawing, tasks, checklists, control plan registrations and drafts for
 * offline use, and shows the progress in the activity popup. The list setters store the selection
 * and a first total, and Start runs DownloadNext, which awaits each category in a fixed order and
 * then calls SetComplete. Each category method first replaces its total with the count of IDs that
 * still need downloading, then works through those IDs in sub-lists and adds to shared downloaded
 * and failed counters. UpdateProgress turns these counters into a fraction that never goes down.
 * Each step checks IsBusy first, so once IsBusy is false the remaining categories are skipped.
 */
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Models;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Field.ViewModels.Popups
{
    /// <summary>
    /// Refreshes the outdated tasks and drawing
    /// </summary>
    public class DrawingOfflineDownloadViewModel : ActivityPopupViewModelBase
    {
        /// <summary>
        /// Passed to BatchForEachAsync for every category, and also caps the extra weight the
        /// pending drawing adds in UpdateProgress.
        /// </summary>
        private const int Concurrency = 5;

        #region Properties
        /// <summary>
        /// Highest fraction shown so far. UpdateProgress never lets the bar move below it, even
        /// when a total is recalculated.
        /// </summary>
        double progress;

        List<TaskCompactItem> tasks;
        /// <summary>
        /// Counters for tasks. Downloaded includes failed items, because every processed sub-list
        /// is added in a finally block.
        /// </summary>
        int tasksDownloaded, tasksTotal, tasksFailed;
        public List<TaskCompactItem> Tasks
        {
            set
            {
                tasks = value;
                // A first estimate only. DownloadTasks overwrites it with the number of outdated
                // or incomplete task IDs.
                tasksTotal = tasks?.Count ?? 0;
            }
        }
        List<ChecklistCompactItem> checklists;
        int checklistsDownloaded, checklistsTotal, checklistsFailed;
        public List<ChecklistCompactItem> Checklists
        {
            set
            {
                // Exclude checklists with status "Planned", because there is no data on the server
                checklists = value?.Where(c => c.Status != ChecklistStatusEnum.Planned).ToList();
                // Counted after the Planned filter, so the Start check and the first progress
                // value already leave those checklists out.
                checklistsTotal = checklists?.Count ?? 0;
            }
        }
        List<ChecklistCompactItem> controlPlanRegistrations;
        int controlPlanRegistrationsDownloaded, controlPlanRegistrationsTotal, controlPlanRegistrationsFailed;
        public List<ChecklistCompactItem> ControlPlanRegistrations
        {
            set
            {
                // Exclude CPs with status "Planned", because there is no data on the server
                controlPlanRegistrations = value?.Where(c => c.Status != ChecklistStatusEnum.Planned).ToList();
                controlPlanRegistrationsTotal = controlPlanRegistrations?.Count ?? 0;
            }
        }

        List<APP_Draft> drafts;
        int draftsDownloaded, draftsTotal, draftsFailed;
        public List<APP_Draft> Drafts
        {
            set
            {
                // Drafts have their own counters, but UpdateProgress does not use them, so drafts
                // never move the progress bar.
                drafts = value;
                draftsTotal = drafts?.Count ?? 0;
            }
        }

        BimDrawing drawing;
        /// <summary>
        /// Set both when no download is needed and after a successful one. It stays false after a
        /// failure, so the drawing keeps its weight in the progress total.
        /// </summary>
        bool drawingDownloaded;
        public BimDrawing Drawing { set { drawing = value; } }
        #endregion

        #region Public Methods
        public override void Start()
        {
            // An empty selection shows an error and never sets IsBusy, so DownloadNext does not
            // run.
            if (drawing == null && tasksTotal == 0 && checklistsTotal == 0 && controlPlanRegistrationsTotal == 0 && draftsTotal == 0)
            {
                ShowErrorMessage(L.T("No registrations selected"));
            }
            else
            {
                ButtonLabel = L.T("Cancel");
                HeaderLabel = L.T("Downloading");
                IsBusy = true;
                ShowProgress = true;
                DownloadNext();
            }
        }

        /// <summary>
        /// The categories run one after another, each awaited in turn. Only the items inside a
        /// category are batched. SetComplete is not reached without an internet connection, and in
        /// that case only the initial progress is set.
        /// </summary>
        private async void DownloadNext()
        {
            UpdateProgress();
            if (IsBusy && HasInternetConnection())
            {
                await DownloadDrawing();
                await DownloadTasks();
                await DownloadChecklists();
                await DownloadControlPlanRegistrations();
                await DownloadDrafts();
                SetComplete();
            }
        }

        /// <summary>
        /// Updates progress bar
        /// </summary>
        private void UpdateProgress()
        {
            // Drafts are not included. Example: 20 tasks and 10 checklists with a drawing still
            // pending give 30 + min(5, 3 + 1) = 34, so 17 items done shows 0.5.
            var allTotal = tasksTotal + checklistsTotal + controlPlanRegistrationsTotal;
            var alldownloaded = tasksDownloaded + checklistsDownloaded + controlPlanRegistrationsDownloaded;

            if (drawing != null && !drawingDownloaded)
                allTotal += Math.Min(Concurrency, (int)(allTotal * 0.1) + 1); // max 5


            var progress = (allTotal == 0) ? 0 : (double)alldownloaded / allTotal;
            if (double.IsNaN(progress))
                progress = 0;
            // Each category recalculates its total at the start, so the raw fraction can drop.
            // Math.Max keeps the bar from moving backwards.
            this.progress = Math.Max(progress, this.progress);
            SetProgress(this.progress);
        }
        #endregion

        #region Helpers
        private async Task DownloadDrawing()
        {
            if (!IsBusy)
                return;

            // A missing drawing, or one already stored locally, counts as done without a network
            // call.
            if (drawing == null || DrawingUtilities.LocalDrawingExists(drawing))
            {
                drawingDownloaded = true;
                return;
            }

            try
            {
                // The download runs on a thread-pool task with null as its second argument. Any
                // exception ends up in the catch below.
                await Task.Run(async () => await OfflineUtilities.DownloadDrawingAsync(drawing, null));
                drawingDownloaded = true;
            }
            catch (Exception ex)
            {
                // The error is marked as fatal. Later steps still check IsBusy, so whether they
                // run depends on how ShowErrorMessage changes it.
                lock (this)
                    ShowErrorMessage(L.T("Could not download drawing."), exception: ex, fatal: true);
            }

            UpdateProgress();
        }

        private async Task DownloadTasks()
        {
            if (!IsBusy)
                return;

            HeaderLabel = L.T("Downloading tasks");

            List<int> taskIDs = new List<int>();
            await Task.Run(() =>
            {
                // The total becomes the number of IDs that really need downloading, which may be
                // fewer than the tasks that were passed in.
                taskIDs = OfflineUtilities.GetOutdatedOrIncomplete(tasks).ToList();
                tasksTotal = taskIDs.Count;
            });

            if (tasksTotal == 0)
                return;

            // Sub-lists of IDs are handed to the lambda. The IsBusy callback is passed along so
            // the loop can see a cancel.
            await CalbedexUtil.BatchForEachAsync(taskIDs, Concurrency, () => IsBusy, async subList =>
            {
                // Shows 1 before the first sub-list finishes. After that it shows the number
                // processed so far, for example "5 of 12" after the first batch of five.
                Label = string.Format(L.T("Downloading task {0} of {1}"),
                                tasksDownloaded == 0 ? 1 : tasksDownloaded, tasksTotal);

                try
                {
                    // Loads the reports for the whole sub-list, then collects their photo IDs and
                    // downloads those photos.
                    var reportData = await ProjectCache.Instance.GetTaskCache().LoadReportsAsync(subList, true);
                    var reports = reportData?.Select(r => r.Item1);
                    var photoIds = OfflineUtilities.GetPhotos(reports);
                    bool failed = false;
                    try
                    {
                        await OfflineUtilities.DownloadPhotosAsync(photoIds);
                    }
                    catch (Exception)
                    {
                        failed = true;
                        // If the photo download fails, each task in the sub-list is deleted from
                        // the task cache. This keeps reports without their photos out of the
                        // cache.
                        subList.ForEach(id =>
                        {
                            ProjectCache.Instance.GetTaskCache().Delete(id);
                        });
                    }
                    finally
                    {
                        if (failed)
                            tasksFailed += subList.Count;
                    }
                }
                catch (Exception)
                {
                    // A failure while loading the reports counts the whole sub-list as failed but
                    // leaves the cache as it is.
                    tasksFailed += subList.Count;
                }
                finally
                {
                    // Runs whether the sub-list succeeded or failed, so this counter measures
                    // processed IDs and drives the progress bar.
                    tasksDownloaded += subList.Count;
                    UpdateProgress();
                }
            });
        }

        private async Task DownloadChecklists()
        {
            if (!IsBusy)
                return;

            HeaderLabel = L.T("Downloading checklists");

            List<int> checklistIDs = new List<int>();
            await Task.Run(() =>
            {
                checklistIDs = ChecklistUtilities.GetOutdatedOrIncomplete(checklists);
                checklistsTotal = checklistIDs.Count;
            });

            // Runs before the early return, so templates and help documents are fetched even when
            // no checklist is outdated, provided at least one checklist is selected.
            await DownloadPDFChecklistTemplatesAndHelpDocuments();
            if (checklistsTotal == 0)
                return;

            await CalbedexUtil.BatchForEachAsync(checklistIDs, Concurrency, () => IsBusy, async subList =>
            {
                // Same numbering as for tasks: 1 until the first sub-list finishes, then the
                // number processed.
                Label = string.Format(
                    L.T("Downloading checklist {0} of {1}"),
                    checklistsDownloaded == 0 ? 1 : checklistsDownloaded,
                    checklistsTotal);

                try
                {
                    var checklistsData = await ProjectCache.Instance.GetChecklistCache().LoadChecklistsAsync(subList);
                    var photoIds = OfflineUtilities.GetPhotos(checklistsData);
                    bool failed = false;
                    try
                    {
                        await OfflineUtilities.DownloadPhotosAsync(photoIds);
                    }
                    catch (Exception)
                    {
                        failed = true;
                        subList.ForEach(id =>
                        {
                            // Same rollback as for tasks: a photo failure removes every checklist
                            // in the sub-list from the checklist cache.
                            ProjectCache.Instance.GetChecklistCache().Delete(id);
                        });
                    }
                    finally
                    {
                        if (failed)
                            checklistsFailed += subList.Count;
                    }
                }
                catch (Exception)
                {
                    checklistsFailed += subList.Count;
                }
                finally
                {
                    checklistsDownloaded += subList.Count;
                    UpdateProgress();
                }
            });
        }

        /// <summary>
        /// Fetches the PDF template files and help documents for every checklist type in the
        /// selection. Any failure is counted against checklists.
        /// </summary>
        private async Task DownloadPDFChecklistTemplatesAndHelpDocuments()
        {
            //Templates and helpDocuments
            if (checklists?.Any() != true)
                return;

            await Task.Run(async () =>
            {
                //Templates
                var templates = checklists.Select(c => c.TypeID).Distinct().ToList()
                                            .Select(id => ProjectCache.Instance.ChecklistConfiguration.GetTemplate(id))
                                            .ToList();
                // Only templates of the PDF type give a URL. Duplicate URLs are removed.
                var urlstoDownloadTemplates = templates.Where(t => t.IsChecklistPDFType())
                                            .ToList()
                                            .Select(t => t.ChecklistPdfTemplateUrl)
                                            .Distinct()
                                            .ToList();
                //HelpDocuments
                var helpDocumentUrls = templates.SelectMany(t => t.GetItemsRecursively())
                                                .SelectMany(item => item.DescriptionFiles)
                                                .Select(f => f.GetFileUrl())
                                                .Distinct()
                                                .ToList();

                //Download all urls combined
                var urlsToDownload = urlstoDownloadTemplates.Concat(helpDocumentUrls).ToList();
                try
                {
                    if (urlsToDownload.Any())
                        await DataCache.Instance.GetOrDownload(urlsToDownload);
                }
                catch (Exception)
                {
                    // Used in downloads list
                    checklistsFailed += urlsToDownload.Count;
                }
            });
        }

        private async Task DownloadControlPlanRegistrations()
        {
            if (!IsBusy)
                return;

            HeaderLabel = L.T("Downloading registrations");

            List<int> reflectedChecklistIDs = new List<int>();
            await Task.Run(() =>
            {
                // Uses GetOutdated rather than GetOutdatedOrIncomplete as for tasks and
                // checklists. The total is the count of outdated registrations.
                reflectedChecklistIDs = ControlPlanUtilities.GetOutdated(controlPlanRegistrations);
                controlPlanRegistrationsTotal = reflectedChecklistIDs.Count;
            });

            if (controlPlanRegistrationsTotal == 0)
                return;

            await CalbedexUtil.BatchForEachAsync(reflectedChecklistIDs, Concurrency, () => IsBusy, async subList =>
            {
                Label = string.Format(
                    L.T("Downloading registration {0} of {1}"),
                    controlPlanRegistrationsDownloaded == 0 ? 1 : controlPlanRegistrationsDownloaded,
                    controlPlanRegistrationsTotal);

                try
                {
                    // Same load, photo download and cache rollback pattern as for tasks, using the
                    // control plan registration cache.
                    var reflectedChecklistData = await ProjectCache.Instance.GetControlPlanRegistrationCache().LoadAsync(subList);
                    var photoIds = OfflineUtilities.GetPhotos(reflectedChecklistData);
                    bool failed = false;
                    try
                    {
                        await OfflineUtilities.DownloadPhotosAsync(photoIds);
                    }
                    catch (Exception)
                    {
                        failed = true;
                        subList.ForEach(id =>
                        {
                            ProjectCache.Instance.GetControlPlanRegistrationCache().Delete(id);
                        });
                    }
                    finally
                    {
                        if (failed)
                            controlPlanRegistrationsFailed += subList.Count;
                    }
                }
                catch (Exception)
                {
                    controlPlanRegistrationsFailed += subList.Count;
                }
                finally
                {
                    controlPlanRegistrationsDownloaded += subList.Count;
                    UpdateProgress();
                }
            });
        }

        private async Task DownloadDrafts()
        {
            if (!IsBusy)
                return;

            HeaderLabel = L.T("Downloading drafts");

            List<int> draftIDs = new List<int>();
            await Task.Run(() =>
            {
                draftIDs = OfflineUtilities.GetOutdated(drafts);
                draftsTotal = draftIDs.Count;
            });

            if (draftsTotal == 0)
                return;

            // The draft cache is read once and shared by every sub-list.
            DraftCache draftCache = ProjectCache.Instance.Draft;

            await CalbedexUtil.BatchForEachAsync(draftIDs, Concurrency, () => IsBusy, async subList =>
            {
                Label = string.Format(
                                L.T("Downloading drafts {0} of {1}"),
                                draftsDownloaded == 0 ? 1 : draftsDownloaded,
                                draftsTotal);

                try
                {
                    var draftsData = await draftCache.LoadDraftsDataAsync(subList);
                    // Drafts without file store data give no URLs. Every file of the others gives
                    // two URLs, through GetFileUrls.
                    var urlsToDownload = draftsData.Where(d => d.FileStoreFileData != null)
                                                   .SelectMany(GetFileUrls)
                                                   .ToList();

                    if (urlsToDownload.Any())
                        await DataCache.Instance.GetOrDownload(urlsToDownload);
                }
                catch (Exception)
                {
                    // Skip, used in downloads list
                    draftsFailed += subList.Count;
                    // Any failure, whether in loading or in downloading files, removes the whole
                    // sub-list from the draft cache. The deletion is awaited before the finally
                    // block counts the sub-list.
                    await draftCache.Delete(subList);
                }
                finally
                {
                    draftsDownloaded += subList.Count;
                    UpdateProgress();
                }
            });
        }

        /// <summary>
        /// Searches for all file/image urls by inspecting the "FileStoreFileData" of a given Draft
        /// </summary>
        private List<string> GetFileUrls(APP_DraftData draftData)
        {
            // Each file entry gives its converted download URL and its thumbnail URL. Duplicates
            // are not removed here.
            var result = draftData.FileStoreFileData.SelectMany(f => new List<string>
            {
                FileStoreUtilities.GetURL(f.DownloadURL2),
                f.ThumbnailURL
            }).ToList();

            return result;
        }

        /// <summary>
        /// Replaces the progress view with the result. Any failure counts chosen by GetErrorMessage
        /// appear in the header and label.
        /// </summary>
        private void SetComplete()
        {
            //just to be sure
            if (!IsBusy)
                return;

            // Clearing IsBusy also means a second call would return at the guard above.
            IsBusy = false;
            ShowProgress = false;

            // The four failure counters go in, in category order, with 0 as the last argument.
            // Item1 becomes the header and Item2 the label.
            var message = OfflineUtilities.GetErrorMessage(tasksFailed, checklistsFailed, controlPlanRegistrationsFailed, draftsFailed, 0);

            HeaderLabel = message.Item1;
            Label = message.Item2;
            ShowButton = true;
            ShowCancelButton = false;
            ButtonLabel = L.T("OK");
        }
        #endregion
    }
}
