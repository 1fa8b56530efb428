/*
 * Turns a safety observation into a prepared safety issue. Start runs GetOrDownloadSafetyIssue
 * synchronously: it builds a new task from the first safety issue template, gets the observation's
 * report from the cache or downloads it, makes sure the report's photos are in the data cache,
 * reads a safety category from the report properties and maps report attachments to document
 * files. The results are stored by SetResult and read by callers through GetResult. Every early
 * exit goes through HasFailed, which shows an error and returns false, and asynchronous cache
 * calls are waited on through Result.
 */
namespace Field.ViewModels.Popups
{
    using Common.Caching;
    using Common.Controls;
    using Common.DependencyServices;
    using Common.Models;
    using Common.Utilities;
    using Common.ViewModels;
    using Common.Views.Popups;

    using Field.Caching;
    using Field.Models;
    using Field.Service;
    using Field.Utilities;

    using Xamarin.Forms;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #region Class SafetyIssueFromObservationViewModel
    /// <summary>
    /// The safety issue from observation view model
    /// </summary>
    public class SafetyIssueFromObservationViewModel : ActivityPopupViewModelBase
    {
        #region Properties
        /// <summary>
        /// The safety observation item
        /// </summary>
        private TaskCompactItem SafetyObservation;

        /// <summary>
        /// The cache
        /// </summary>
        private TaskCache Cache;

        /// <summary>
        /// The safety issue
        /// </summary>
        private PostTask SafetyIssue;

        /// <summary>
        /// The location
        /// </summary>
        private BimSelection Location;

        /// <summary>
        /// The safety category id
        /// </summary>
        private int? SafetyCategoryID;

        /// <summary>
        /// The file attachments
        /// </summary>
        private IEnumerable<DocumentFile> Attachments;
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new <see cref="SafetyIssueFromObservationViewModel"/>
        /// </summary>
        /// <param name="cache">The cache</param>
        /// <param name="observationItem">The observation item</param>
        public SafetyIssueFromObservationViewModel(TaskCache cache, TaskCompactItem observationItem)
        {
            this.SafetyObservation = observationItem;
            this.Cache = cache;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Start getting or downloading the selected safety issue
        /// </summary>
        public override void Start()
        {
            // Start getting or downloading the safety issue
            this.IsBusy = true;
            this.ShowProgress = true;
            this.HeaderLabel = L.T("Creating safety issue");

            try
            {
                // SetResult returns true only when a safety issue is set, and each early exit
                // returns false from HasFailed, so the succeeded event is dispatched only after a
                // complete conversion.
                if (this.GetOrDownloadSafetyIssue())
                {
                    this.DispatchSucceededEvent();
                }
            }
            catch (Exception exception)
            {
                // Exceptions from any step, including those surfacing from blocking on Result, end
                // in the generic retry message and are reported.
                this.HasFailed();
                exception.ReportError();
            }
        }

        /// <summary>
        /// Get the result
        /// </summary>
        /// <returns>The result</returns>
        public (PostTask, BimSelection, int?, IEnumerable<DocumentFile>) GetResult()
        {
            // Holds default values until a successful Start. Attachments is a deferred LINQ query,
            // so new DocumentFile objects and data cache reads are produced each time the caller
            // enumerates it.
            return (this.SafetyIssue, this.Location, this.SafetyCategoryID, this.Attachments);
        }

        /// <summary>
        /// Set the result
        /// </summary>
        /// <param name="safetyIssue">The safety issue</param>
        /// <param name="location">The location</param>
        /// <param name="safetyCategoryID">The safety category ID</param>
        /// <param name="attachments">The attachments</param>
        /// <returns>True, if a safety issue value is set</returns>
        private bool SetResult(PostTask safetyIssue, BimSelection location, int? safetyCategoryID, IEnumerable<DocumentFile> attachments)
        {
            this.SafetyIssue = safetyIssue;
            this.Location = location;
            this.SafetyCategoryID = safetyCategoryID;
            this.Attachments = attachments;
            return safetyIssue != null;
        }

        /// <summary>
        /// Get or download the safety issue
        /// </summary>
        /// <returns>True, if success</returns>
        private bool GetOrDownloadSafetyIssue()
        {
            // Configure the safety issue
            PostTask safetyIssue = TaskUtilities.CreateTask();
            // Stays null unless the observation's category property holds exactly one recognised
            // option.
            int? safetyCategoryID = null;
            APP_TaskTemplate safetyIssueTemplate = ProjectCache.Instance.TaskConfiguration.GetTemplates().FirstOrDefault(x => x.IsSafetyIssue);
            // With no template marked as a safety issue, TypeID stays 0 and the check below stops
            // the conversion.
            safetyIssue.TypeID = safetyIssueTemplate?.TypeID ?? 0;
            // Links the new issue to the observation and flags associated observations for
            // archiving.
            safetyIssue.LinkToTaskID = this.SafetyObservation.TaskID;
            safetyIssue.Action = TaskActionEnum.CreateSafetyIssueFromObservation;
            safetyIssue.ArchiveAssociatedObservations = true;

            if (safetyIssue.TypeID == 0)
            {
                return this.HasFailed(L.T("Unable to convert observation"),
                                      L.T("The project does not contain a valid safety issue template"));
            }

            // Get report
            this.SetProgress(L.T("Getting report"), 0.2);
            // The cache may hold the report, the post task, both or neither; the checklist task
            // element is not used.
            var (report, postTask, sendChecklistTask) = this.Cache.GetReport(this.SafetyObservation.TaskID);

            // Offline with either piece missing there is no way to complete the data, so the
            // message names both connecting and downloading for offline use.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable() && (report == null || postTask == null))
            {
                return this.HasFailed(L.T("Unable to convert observation"),
                                      L.T("Please make sure that you are connected to the internet or have downloaded the task for offline usage."));
            }

            // Online, a missing report or post task is loaded through LoadReportAsync, blocking on
            // Result; a still-missing piece after loading fails with the generic message.
            if (report == null || postTask == null)
            {
                try
                {
                    (report, postTask, _) = this.Cache.LoadReportAsync(this.SafetyObservation.TaskID, true).Result;
                    if (report == null || postTask == null)
                    {
                        return this.HasFailed();
                    }
                }
                catch (Exception exception)
                {
                    exception.ReportError();
                    return this.HasFailed();
                }
            }

            // Deferred: report entries are only walked when the attachments are enumerated.
            var allReportEntryAttachments = report.Entries.SelectMany(reportEntry => reportEntry.Attachments);

            // Check if observation can be downloaded
            // Get observation photos
            List<string> safetyPhotoUrls = OfflineUtilities.GetSafetyObservationToIssuePhotos(report);

            // Location
            BimSelection location = BimSelection.From(this.SafetyObservation.Location.ToPostLocation());
            // Only a drawing location that has no stored 3D screenshot needs the image fetched.
            bool getCubePhoto = location != null && location.LocationType == LocationType.Drawing && location.CubeViewScreenshotBytes == null;

            // Whenever the report references any photos, a connection is required here, even if
            // those photos are already cached.
            if (safetyPhotoUrls.Any())
            {
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    return this.HasFailed(L.T("Unable to convert observation"),
                                          L.T("Please make sure that you are connected to the internet or have downloaded the task for offline usage."));
                }

                // One result without bytes fails the whole conversion; for example three URLs with
                // one failed download stop it.
                if (DataCache.Instance.GetOrDownload(safetyPhotoUrls).Result.Exists(result => result.GetBytes() == null))
                {
                    return this.HasFailed();
                }
            }

            // Location image 3D
            if (getCubePhoto)
            {
                // Read from the data cache only, with no download, so the screenshot may stay
                // null.
                location.CubeViewScreenshotBytes = DataCache.Instance.Get(report.LocationImage3D());
            }

            // Safety category, classification of risk
            this.SetProgress(L.T("Loading observation info"), 0.7);
            // The category definition is looked up through the observation's own template, not the
            // safety issue template.
            if (postTask.Properties.Any())
            {
                APP_TaskTemplate template = ProjectCache.Instance.TaskConfiguration.GetTemplate(this.SafetyObservation.TypeID);
                if (template == null)
                {
                    return this.HasFailed();
                }

                var safetyCategoryViewPropertyDefinition = ProjectCache.Instance.TaskConfiguration.GetPropertyDefinitions(template.TypeID)
                                                                        .FirstOrDefault(p => p.ValueType == PropertyTypeEnum.SafetyCategory);

                if (safetyCategoryViewPropertyDefinition != null)
                {
                    var categoryIds = safetyCategoryViewPropertyDefinition.EnumListItemsSafety.Select(safetyItem => safetyItem.Key).ToList();
                    PropertyValue matchingCategory = postTask.Properties.FirstOrDefault(p => p.MasterID.Equals(safetyCategoryViewPropertyDefinition.MasterID));
                    // A category is accepted only when exactly one option is selected, it equals
                    // one of the definition's keys and it parses as an integer; a single selection
                    // of "12" that matches a key gives 12, while two selections or a non-numeric
                    // value leave it null.
                    if (matchingCategory?.ListSelectionValues.Count == 1
                        && categoryIds.Exists(cid => cid.Equals(matchingCategory.ListSelectionValues.First()))
                        && int.TryParse(matchingCategory.ListSelectionValues.First(), out int categoryID))
                    {
                        safetyCategoryID = categoryID;
                    }
                }
            }

            // Add data to the safety issue
            safetyIssue.Description = report.Entries.FirstOrDefault()?.Lines.FirstOrDefault(line => line.IsDescription)?.Value;

            // Set title
            safetyIssue.Title = report.Title;

            // Attachments
            var attachments = allReportEntryAttachments.Select((APP_TaskReportEntryAttachment attachment) =>
            {
                // Attachments with a FileUploadID are kept as references with an overlay and
                // cannot be edited; the rest carry their bytes from the data cache and, for PNG or
                // JPEG, a DateTimeOriginal entry built from the creation date.
                return new DocumentFile
                {
                    Caption = attachment.Caption,
                    Data = attachment.FileUploadID,
                    IsDeletable = true,
                    IsEditable = !attachment.FileUploadID.HasValue,
                    OriginalPath = attachment.RemoteFileUrl,
                    ThumbnailPath = attachment.ThumbnailUrl,
                    OverlayImage = attachment.FileUploadID.HasValue ? "FileStoreGray.png" : null,
                    FileBytes = !attachment.FileUploadID.HasValue ? DataCache.Instance.Get(attachment.RemoteFileUrl) : null,
                    Metadata = this.IsImage(attachment.RemoteFileUrl) && !attachment.FileUploadID.HasValue ? new KeyValuePair<string, string>("DateTimeOriginal", attachment.CreationDate?.ToCalbedexDateTimeString()).LYield()
                                                                                                           : null
                };
            });

            // Done
            return this.SetResult(safetyIssue, location, safetyCategoryID, attachments);
        }

        /// <summary>
        /// Determines whether a url is an image
        /// </summary>
        /// <param name="url">the url</param>
        /// <returns>True, if the url is a file of image type</returns>
        private bool IsImage(string url)
        {
            // The type is decided from the url alone; only PNG and JPEG count as images.
            FileType type = FileUtilities.GetFileType(url);
            if (type == FileType.PNG || type == FileType.JPEG)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handle failed
        /// </summary>
        /// <param name="errorTitle">The error title</param>
        /// <param name="errorMessage">The error message</param>
        /// <returns>False</returns>
        private bool HasFailed(string errorTitle = null, string errorMessage = null)
        {
            // Calls without texts, used for unexpected failures, show the generic retry error;
            // otherwise the given title and message are shown. Returning false lets callers write
            // return this.HasFailed(...).
            if (errorTitle == null && errorMessage == null)
            {
                this.ShowErrorMessage(L.T("Please try again"), L.T("An error occurred"), null, true);
            }
            else
            {
                this.ShowErrorMessage(errorMessage, errorTitle, null, false);
            }

            return false;
        }

        /// <summary>
        /// Set progress
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="percentage">Percentage</param>
        private void SetProgress(string message, double percentage)
        {
            // Updates the label before passing the fraction, such as 0.2 or 0.7, to the base
            // progress setter.
            this.Label = message;
            this.SetProgress(percentage);
        }
        #endregion
    }
    #endregion
}
