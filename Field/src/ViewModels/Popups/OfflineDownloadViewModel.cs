/*
 * Downloads everything a project needs for offline use, one step at a time, inside a progress
 * popup. Every completion handler calls DownloadNext, which walks a fixed sequence of steps from
 * the top. It starts the first step that is not finished and then returns, and the flags, counters
 * and work queues held in fields record how far the chain has come. Cache steps subscribe to their
 * cache's change and failure events and detach both on either outcome; a failure shows a message
 * and does not resume the chain. Tasks and checklists load in batches of five, drawings run up to
 * twenty in parallel, and 3D models load one building at a time. UpdateProgress turns the same
 * fields into a weighted progress value that never decreases, and CheckComplete shows the final
 * failure summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BIMProxy;
using Common;
using Common.BimEngine;
using Common.Caching;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Calbedex.Shared.Util;
using Xamarin.Forms;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;

namespace Field.ViewModels.Popups
{
    class OfflineDownloadViewModel : ActivityPopupViewModelBase
    {
        /// <summary>
        /// One HTTP client shared by every drawing download that DownloadDrawings passes to
        /// OfflineUtilities.DownloadDrawing, including downloads running in parallel.
        /// </summary>
        SimpleHttpClient client = new SimpleHttpClient();

		/// <summary>
		/// First step of the chain. DownloadNext calls it on every pass, and once projectDownloaded
		/// is set it returns at once, so the later steps can proceed without touching the project
		/// configuration again.
		/// </summary>
		private void DownloadProject()
		{
            if (!IsBusy)
                return;

            if (projectDownloaded)
                return;

			HeaderLabel = L.T("Downloading project");

			ProjectCache.Instance.ProjectConfiguration.Update(loadFromCache: true, force: false, triggerUpdate: false);
            ProjectCache.Instance.ProjectConfiguration.CacheChanged += ProjectConfigurationChanged;
			ProjectCache.Instance.ProjectConfiguration.StatusChanged += ProjectConfigurationStatusChanged;
		}

		/// <summary>
		/// The first cache change counts as success. Both handlers are detached so that later
		/// changes to the same cache do not re-enter the chain, and then the chain resumes.
		/// </summary>
		private void ProjectConfigurationChanged(object sender, object e)
		{
			projectDownloaded = true;

			ProjectCache.Instance.ProjectConfiguration.CacheChanged -= ProjectConfigurationChanged;
			ProjectCache.Instance.ProjectConfiguration.StatusChanged -= ProjectConfigurationStatusChanged;

			DownloadNext();
		}

		/// <summary>
		/// Acts only on failure. It shows a message and detaches both handlers but never calls
		/// DownloadNext, so projectDownloaded stays false and the chain stops at this step. The
		/// same pattern is repeated by every configuration and folder step below.
		/// </summary>
		private void ProjectConfigurationStatusChanged(object sender, bool failed)
		{
			if (failed)
			{
				ShowErrorMessage(L.T("Could not download project."));

				ProjectCache.Instance.ProjectConfiguration.CacheChanged -= ProjectConfigurationChanged;
				ProjectCache.Instance.ProjectConfiguration.StatusChanged -= ProjectConfigurationStatusChanged;
			}
		}

        /// <summary>
        /// Unlike the project step, the handlers are attached before Update is called. Otherwise it
        /// follows the same guard, subscribe and wait pattern.
        /// </summary>
        private void DownloadTaskFolders()
        {
            if (!IsBusy)
                return;

            if (taskFoldersDownloaded)
                return;

            HeaderLabel = L.T("Downloading task folders");

            ProjectCache.Instance.TaskFolder.CacheChanged += TaskFolderChanged;
            ProjectCache.Instance.TaskFolder.StatusChanged += TaskFolderStatusChanged;
            ProjectCache.Instance.TaskFolder.Update(loadFromCache: true, force: false, triggerUpdate: false);
        }

        private void TaskFolderChanged(object sender, object e)
        {
            taskFoldersDownloaded = true;

            ProjectCache.Instance.TaskFolder.CacheChanged -= TaskFolderChanged;
            ProjectCache.Instance.TaskFolder.StatusChanged -= TaskFolderStatusChanged;

            // A null or empty OfflineTaskFolders2 gives false. In that case tasks becomes an empty
            // list and taskListsDownloaded is set here. DownloadTaskLists then returns at once,
            // DownloadTasks finds nothing, and tasksTotal stays 0, so the `tasksDownloaded <
            // tasksTotal` test lets the chain move on. When folders are selected, tasks stays null
            // until TaskListCache_CacheChanged fills it.
            var hasOfflineTaskFolder = ProjectCache.Instance.Settings.OfflineTaskFolders2?.Any() ?? false;
            tasks = hasOfflineTaskFolder ? null : new List<int>();

            if (!hasOfflineTaskFolder)
                taskListsDownloaded = true;

            DownloadNext();
        }

        private void TaskFolderStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                ShowErrorMessage(L.T("Could not download task folders."));

                ProjectCache.Instance.TaskFolder.CacheChanged -= TaskFolderChanged;
                ProjectCache.Instance.TaskFolder.StatusChanged -= TaskFolderStatusChanged;
            }
        }

        private void DownloadTaskConfiguration()
        {
            if (!IsBusy)
                return;

            if (taskConfigurationDownloaded)
                return;

            HeaderLabel = L.T("Downloading task configuration");

            ProjectCache.Instance.TaskConfiguration.Update(loadFromCache: true, force: false, triggerUpdate: false);
            ProjectCache.Instance.TaskConfiguration.CacheChanged += TaskConfigurationChanged;
            ProjectCache.Instance.TaskConfiguration.StatusChanged += TaskConfigurationStatusChanged;
        }

        private void TaskConfigurationChanged(object sender, object e)
        {
            taskConfigurationDownloaded = true;

            ProjectCache.Instance.TaskConfiguration.CacheChanged -= TaskConfigurationChanged;
            ProjectCache.Instance.TaskConfiguration.StatusChanged -= TaskConfigurationStatusChanged;

            DownloadNext();
        }

        private void TaskConfigurationStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                ShowErrorMessage(L.T("Could not download task configuration."));

                ProjectCache.Instance.TaskConfiguration.CacheChanged -= TaskConfigurationChanged;
                ProjectCache.Instance.TaskConfiguration.StatusChanged -= TaskConfigurationStatusChanged;
            }
        }

        private void DownloadChecklistFolders()
        {
            if (!IsBusy)
                return;

            if (checklistFoldersDownloaded)
                return;

            HeaderLabel = L.T("Downloading checklist folders");
            // Clears the task counter text left over from the task step.
            Label = null;

            ProjectCache.Instance.ChecklistFolder.CacheChanged += ChecklistFolderChanged;
            ProjectCache.Instance.ChecklistFolder.StatusChanged += ChecklistFolderStatusChanged;
            ProjectCache.Instance.ChecklistFolder.Update(loadFromCache: true, force: false, triggerUpdate: false);
        }

        private void ChecklistFolderChanged(object sender, object e)
        {
            checklistFoldersDownloaded = true;

            ProjectCache.Instance.ChecklistFolder.CacheChanged -= ChecklistFolderChanged;
            ProjectCache.Instance.ChecklistFolder.StatusChanged -= ChecklistFolderStatusChanged;

            // Only folders whose checklist type is listed in OfflineChecklistTypes are queued; a
            // folder without a type ID is tested as 0. A null setting gives an empty queue, so
            // checklistListsTotal is 0 and the checklist list step passes immediately.
            if (ProjectCache.Instance.Settings.OfflineChecklistTypes != null)
            {
                checklistFolders = new Queue<APP_ChecklistFolder>(
                    ProjectCache.Instance.ChecklistFolder.GetChecklistFolders()
                               .Where(x => ProjectCache.Instance.Settings.OfflineChecklistTypes.Contains(x.ChecklistTypeID.GetValueOrDefault()))
                );
            }
            else
            {
                checklistFolders = new Queue<APP_ChecklistFolder>();
            }

            // Target count for the checklist list step. DownloadNext compares
            // checklistListsDownloaded against it, and each ChecklistListCache_CacheChanged adds
            // one.
            checklistListsTotal = checklistFolders.Count;

            DownloadNext();
        }

        private void ChecklistFolderStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                ShowErrorMessage(L.T("Could not download checklist folders."));

                ProjectCache.Instance.ChecklistFolder.CacheChanged -= ChecklistFolderChanged;
                ProjectCache.Instance.ChecklistFolder.StatusChanged -= ChecklistFolderStatusChanged;
            }
        }

        private void DownloadChecklistConfiguration()
        {
            if (!IsBusy)
                return;

            if (checklistConfigurationDownloaded)
                return;

            HeaderLabel = L.T("Downloading checklist configuration");

            ProjectCache.Instance.ChecklistConfiguration.Update(loadFromCache: true, force: false, triggerUpdate: false);
            ProjectCache.Instance.ChecklistConfiguration.CacheChanged += ChecklistConfigurationChanged;
            ProjectCache.Instance.ChecklistConfiguration.StatusChanged += ChecklistConfigurationStatusChanged;
        }

        private void ChecklistConfigurationChanged(object sender, object e)
        {
            checklistConfigurationDownloaded = true;

            ProjectCache.Instance.ChecklistConfiguration.CacheChanged -= ChecklistConfigurationChanged;
            ProjectCache.Instance.ChecklistConfiguration.StatusChanged -= ChecklistConfigurationStatusChanged;

            DownloadNext();
        }

        private void ChecklistConfigurationStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                ShowErrorMessage(L.T("Could not download checklist configuration."));

                ProjectCache.Instance.ChecklistConfiguration.CacheChanged -= ChecklistConfigurationChanged;
                ProjectCache.Instance.ChecklistConfiguration.StatusChanged -= ChecklistConfigurationStatusChanged;
            }
        }

        private void DownloadControlPlanConfiguration()
        {
            if (!IsBusy)
                return;

            if (controlPlanConfigurationDownloaded)
                return;

            HeaderLabel = L.T("Downloading control plan configuration");

            ProjectCache.Instance.ControlPlanConfiguration.Update(loadFromCache: true, force: false, triggerUpdate: false);
            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged += ControlPlanConfigurationChanged;
            ProjectCache.Instance.ControlPlanConfiguration.StatusChanged += ControlPlanConfigurationStatusChanged;
        }

        private void ControlPlanConfigurationChanged(object sender, object e)
        {
            controlPlanConfigurationDownloaded = true;

            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged -= ControlPlanConfigurationChanged;
            ProjectCache.Instance.ControlPlanConfiguration.StatusChanged -= ControlPlanConfigurationStatusChanged;

            DownloadNext();
        }

        private void ControlPlanConfigurationStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                ShowErrorMessage(L.T("Could not download control plan configuration."));

                ProjectCache.Instance.ControlPlanConfiguration.CacheChanged -= ControlPlanConfigurationChanged;
                ProjectCache.Instance.ControlPlanConfiguration.StatusChanged -= ControlPlanConfigurationStatusChanged;
            }
        }

        /// <summary>
        /// Starts every dashboard card cache at once and changes no header text. The step finishes
        /// only when the handlers below find that no card is still updating.
        /// </summary>
        private void DownloadDashboard()
        {
            if (!IsBusy)
                return;

            if (dashboardDownloaded)
                return;

            DashboardCaches = ProjectCache.Instance.GetDashboardCaches();
            DashboardCaches.ForEach(dashboardCardCache =>
            {
                dashboardCardCache.Update(loadFromCache: true, force: false, triggerUpdate: false);
                dashboardCardCache.StatusChanged += DashboardCardCacheOnStatusChanged;
                dashboardCardCache.CacheChanged += DashboardCardCacheOnCacheChanged;
            });
        }

        /// <summary>
        /// Each card detaches only its own handlers. Example: with three cards, the first two
        /// events see the third still Updating and return. The third event finds none updating,
        /// sets dashboardDownloaded and resumes the chain.
        /// </summary>
        private void DashboardCardCacheOnCacheChanged(object sender, EventArgs e)
        {
            var cache = sender as AsyncProgramCacheBase;
            if (cache != null)
            {
                cache.CacheChanged -= DashboardCardCacheOnCacheChanged;
                cache.StatusChanged -= DashboardCardCacheOnStatusChanged;
            }

            if (IsDashboardDownloading())
                return;

            dashboardDownloaded = true;
            DownloadNext();
        }

        /// <summary>
        /// Unlike the other steps, a failed card does not stop the chain and shows no message. It
        /// is treated like a finished card, so the dashboard step can still complete.
        /// </summary>
        private void DashboardCardCacheOnStatusChanged(object sender, bool failed)
        {
            if (failed)
            {
                var cache = sender as AsyncProgramCacheBase;
                if (cache != null)
                {
                    cache.CacheChanged -= DashboardCardCacheOnCacheChanged;
                    cache.StatusChanged -= DashboardCardCacheOnStatusChanged;
                }

                if (IsDashboardDownloading())
                    return;

                dashboardDownloaded = true;
                DownloadNext();
            }
        }

        /// <summary>
        /// True while any card cache in DashboardCaches reports Updating.
        /// </summary>
        private bool IsDashboardDownloading()
        {
            return DashboardCaches.Any(cache => cache.Updating);
        }

        /// <summary>
        /// Handles one checklist folder per call. Each completed list cache calls DownloadNext,
        /// which returns here to dequeue the next folder until checklistListsDownloaded reaches the
        /// total. The template's description files, plus the PDF template when the type uses one,
        /// are fetched through DataCache first. A fetch error shows a message and stops the chain,
        /// while success updates that type's checklist list cache.
        /// </summary>
        private void DownloadChecklistLists()
		{
			if (!IsBusy || checklistFolders.Count == 0) 
                return;

			var folder = checklistFolders.Dequeue();

			HeaderLabel = L.T("Downloading checklists");

			var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(folder.ChecklistTypeID.Value);
			var files = template.GetItemsRecursively()
								.SelectMany(x => x.DescriptionFiles)
								.Select(x => x.GetFileUrl()).ToList();
			if (template != null && template.IsChecklistPDFType())
				files.Add(template.ChecklistPdfTemplateUrl);
			
			DataCache.Instance.GetOrDownload(files, 
            (error) => ShowErrorMessage(L.T("Could not download checklists.")),
            (_) =>
            {
                var cache = ProjectCache.Instance.GetChecklistListCache(folder.ChecklistTypeID.Value);
                cache.CacheChanged += ChecklistListCache_CacheChanged;
                cache.Failed += ChecklistListCache_Failed;
                cache.Update();
            });
		}

		/// <summary>
		/// Counts one finished folder. For types selected for offline use, the IDs of outdated or
		/// incomplete checklists are gathered on a background thread and appended to checklists,
		/// and the chain resumes on the main thread. Because DownloadChecklists only runs after
		/// every folder is done, the list only grows here. checklistsTotal becomes the running sum,
		/// for example 7 from one folder and then 10 after another adds 3.
		/// </summary>
		private void ChecklistListCache_CacheChanged(object sender, object e)
		{
			var cache = sender as ChecklistListCache;
            checklistListsDownloaded++;
			cache.CacheChanged -= ChecklistListCache_CacheChanged;
			cache.Failed -= ChecklistListCache_Failed;

            var hasOfflineChecklistTypes = (ProjectCache.Instance.Settings.OfflineChecklistTypes ?? new List<int>()).Contains(cache.TypeID.GetValueOrDefault());        
            if (hasOfflineChecklistTypes)
            {
                checklists = checklists ?? new List<int>();  
                Task.Run(() =>
                {
                    checklists.AddRange(cache.Checklists.GetOutdatedOrIncomplete());
                    checklistsTotal = checklists.Count;  
                    Device.BeginInvokeOnMainThread(DownloadNext);
                });
            }
            else
            {
                DownloadNext();    
            }
		}

        /// <summary>
        /// A failed list cache shows a message and detaches its handlers without resuming, so the
        /// chain stops at the checklist list step.
        /// </summary>
        private void ChecklistListCache_Failed(object sender, EventArgs e)
		{
			ShowErrorMessage(L.T("Could not download checklists."));

			(sender as ChecklistListCache).CacheChanged -= ChecklistListCache_CacheChanged;
			(sender as ChecklistListCache).Failed -= ChecklistListCache_Failed;
		}

		/// <summary>
		/// Takes the first five IDs and keeps the rest in checklists. It loads that batch, then
		/// downloads the photos found in the loaded checklists, and any outcome ends in
		/// ContinueChecklistDownload. The label shows 1 before any batch is done. Example: with 12
		/// checklists it reads 1, 5 and then 10 of 12.
		/// </summary>
		private void DownloadChecklists()
		{
            if (!IsBusy || checklists == null || checklists.Count == 0)
                return;

			HeaderLabel = L.T("Downloading checklists");
			Label = string.Format(L.T("Downloading checklist {0} of {1}"), checklistsDownloaded == 0 ? 1 : checklistsDownloaded, checklistsTotal);

			var batch = checklists.Take(5).ToList();
			checklists = checklists.Skip(5).ToList();

            ProjectCache.Instance.GetChecklistCache().LoadChecklists(batch,
				(list) => OfflineUtilities.DownloadPhotos(OfflineUtilities.GetPhotos(list), ContinueChecklistDownload, OnChecklistPhotoDownloadError),
				OnChecklistDownloadError);
		}

        /// <summary>
        /// Adds the full batch size even when the last batch is smaller. Example: 12 checklists end
        /// with a counter of 15, which the `&lt;` test in DownloadNext treats as complete.
        /// </summary>
        void ContinueChecklistDownload()
        {
            checklistsDownloaded += 5;
            DownloadNext();
        }

		/// <summary>
		/// A failed load counts the whole batch of five as failed but still continues the chain.
		/// The failure count only feeds the summary in CheckComplete.
		/// </summary>
		private void OnChecklistDownloadError(Exception e, XElement xml)
		{
			checklistsFailed += 5;
            ContinueChecklistDownload();
		}

		private void OnChecklistPhotoDownloadError(Exception e)
		{
			checklistsFailed += 5;
            ContinueChecklistDownload();
		}

		/// <summary>
		/// Reached only when TaskFolderChanged found at least one offline task folder, because
		/// otherwise taskListsDownloaded is already true. It gathers the filters of every selected
		/// folder into one list and uses a single task list cache for all of them.
		/// </summary>
		private void DownloadTaskLists()
		{
            if (!IsBusy || taskListsDownloaded)
                return;

            HeaderLabel = L.T("Downloading tasks");
            Label = null;

            var filters = (from f in ProjectCache.Instance.Settings.OfflineTaskFolders2
							   let filterKinds = ProjectCache.Instance.TaskFolder.GetTaskFolder((APP_TaskFolderTypeEnum)f).Filters
							   from filterKind in filterKinds
							   select filterKind).ToList();
			var cache = ProjectCache.Instance.GetTaskListCache(filters);
			cache.CacheChanged += TaskListCache_CacheChanged;
            cache.Failed += TaskListCache_Failed;
			cache.Update();
		}

        /// <summary>
        /// A failure stops the chain at the task list step, as with the checklist list cache.
        /// </summary>
        private void TaskListCache_Failed(object sender, EventArgs e)
        {
            ShowErrorMessage(L.T("Could not download tasks."));

            (sender as TaskListCache).CacheChanged -= TaskListCache_CacheChanged;
            (sender as TaskListCache).Failed -= TaskListCache_Failed;
        }

        /// <summary>
        /// Marks the list step done, then keeps only tasks whose Folder is one of the selected
        /// filters. On a background thread, tasks is replaced by the IDs of the outdated or
        /// incomplete ones and tasksTotal is set, and the chain then resumes on the main thread.
        /// </summary>
        private void TaskListCache_CacheChanged(object sender, object e)
		{
			var cache = sender as TaskListCache;
			cache.CacheChanged -= TaskListCache_CacheChanged;
			cache.Failed -= TaskListCache_Failed;

			taskListsDownloaded = true;

			// Falls back to an empty sequence so that SelectMany and Contains still work when the
			// setting is null.
			var selectedFolders = ProjectCache.Instance.Settings.OfflineTaskFolders2?.Select(t => (APP_TaskFolderTypeEnum)t) ?? new List<APP_TaskFolderTypeEnum>();
			var selectedFilters = selectedFolders.SelectMany(f => ProjectCache.Instance.TaskFolder.GetTaskFolder(f).Filters);

            tasks = tasks ?? new List<int>();
			var filteredTasks = cache.Tasks.Where(x => selectedFilters.Contains(x.Folder)).ToList();

            HeaderLabel = L.T("Downloading tasks");
            Task.Run(() =>
            {
                tasks = OfflineUtilities.GetOutdatedOrIncomplete(filteredTasks);
                tasksTotal = tasks.Count;
                Device.BeginInvokeOnMainThread(DownloadNext);
            });
		}

		/// <summary>
		/// Same batching scheme as DownloadChecklists: five IDs per call, with the remainder kept
		/// in tasks. Photos are taken from the first item of each loaded result tuple, and every
		/// outcome ends in ContinueTaskDownload.
		/// </summary>
		private void DownloadTasks()
		{
            if (!IsBusy || tasks == null || tasks.Count == 0)
                return;

			HeaderLabel = L.T("Downloading tasks");
			Label = string.Format(L.T("Downloading task {0} of {1}"), tasksDownloaded == 0 ? 1 : tasksDownloaded, tasksTotal);

			var batch = tasks.Take(5).ToList();
			tasks = tasks.Skip(5).ToList();

            ProjectCache.Instance.GetTaskCache().LoadReports(batch,
				(list) => OfflineUtilities.DownloadPhotos(list.Select(r => r.Item1).ToList(), ContinueTaskDownload, OnTaskPhotoDownloadError),
                OnTaskDownloadError, true);
		}

        /// <summary>
        /// Adds a full batch of five, so the counter can pass tasksTotal on the last batch;
        /// DownloadNext treats that as finished.
        /// </summary>
        void ContinueTaskDownload()
        {
            tasksDownloaded += 5;
            DownloadNext();
        }

		/// <summary>
		/// Counts the batch as five failures and continues the chain instead of stopping it.
		/// </summary>
		private void OnTaskDownloadError(Exception e, XElement xml)
		{
			tasksFailed += 5;
            ContinueTaskDownload();
		}

		private void OnTaskPhotoDownloadError(Exception e)
		{
			tasksFailed += 5;
            ContinueTaskDownload();
		}

		/// <summary>
		/// Requests building data for the buildings in the OfflineBuildings setting. The step then
		/// waits for the Bim cache's change or failure event.
		/// </summary>
		private void DownloadBim()
		{
            if (!IsBusy || bimDownloaded)
                return;

            HeaderLabel = L.T("Downloading building info");
			Label = null;

			ProjectCache.Instance.Bim.GetBimData(ProjectCache.Instance.Settings.OfflineBuildings);
			ProjectCache.Instance.Bim.CacheChanged += BimChanged;
			ProjectCache.Instance.Bim.Failed += BimFailed;
		}

		/// <summary>
		/// Creates fresh queues and fills them before resuming the chain. As a result,
		/// DownloadDrawings and Download3D, which run only after bimDownloaded is set, always find
		/// the queues non-null.
		/// </summary>
		private void BimChanged(object sender, object e)
		{
			bimDownloaded = true;

			ProjectCache.Instance.Bim.CacheChanged -= BimChanged;
			ProjectCache.Instance.Bim.Failed -= BimFailed;

			drawings = new Queue<BimDrawing>();
			offlineBuildings = new Queue<ViewBuilding>();

			SetDrawingsToDownload();

			DownloadNext();
		}

		private void BimFailed(object sender, EventArgs e)
		{
			ShowErrorMessage(L.T("Could not download building info."));

			ProjectCache.Instance.Bim.CacheChanged -= BimChanged;
			ProjectCache.Instance.Bim.Failed -= BimFailed;
		}

		/// <summary>
		/// Compares each drawing's local copy against the offline selection. A missing drawing of a
		/// selected building is queued, and a local drawing of a building that is not selected has
		/// its directory deleted recursively. The other two combinations are left alone. A building
		/// is queued for 3D only when Offline3D is on, the building is selected and it has 3D
		/// content.
		/// </summary>
		private void SetDrawingsToDownload()
		{
			var buildings = ProjectCache.Instance.Settings.OfflineBuildings ?? new List<int>();

			foreach (var data in ProjectCache.Instance.Bim.Buildings)
			{
				var building = data.Building;
				var offlineBuilding = buildings.Contains(building.BaseID);

				foreach (var drawing in data.GetBimDrawings())
				{
					var local = DrawingUtilities.LocalDrawingExists(drawing);

					if (!local && offlineBuilding)
					{
						drawings.Enqueue(drawing);
					}
					else if (local && !offlineBuilding)
					{
                        var mapPath = DrawingUtilities.GetLocalDrawingPath(drawing);
						DependencyServiceFactory.FileSystem.DeleteDirectory(mapPath, true);
					}
				}

				if (ProjectCache.Instance.Settings.Offline3D && offlineBuilding && building.Contains3D)
				{
					offlineBuildings.Enqueue(building);
					offlineBuildingsTotal = offlineBuildings.Count;
				}
			}

			drawingsTotal = drawings.Count;
		}

		/// <summary>
		/// Keeps up to parallelDownloadMaxLimit drawings in flight. Every callback, whether success
		/// or failure, frees a slot and calls DownloadNext, which comes back here and tops the pool
		/// up again. The queue and the counters are read and changed only under lock(this), which
		/// both this loop and the callbacks take.
		/// </summary>
		private void DownloadDrawings()
		{
			if (!IsBusy || drawings == null || drawings.Count == 0) 
                return;

			HeaderLabel = L.T("Downloading drawings");
            UpdateDrawingDownloadProgress();

            var canProceed = (Func<bool>)(() =>
            {
                lock (this)
                {
                    return drawings.Any() && drawingsCurrentlyDownloading < parallelDownloadMaxLimit;
                }
            });

            while (canProceed())
            {
                BimDrawing drawingToDownload = null;
                lock (this)
                {
                    // The queue is checked again under the lock because canProceed released the
                    // lock before this point.
                    drawingToDownload = drawings.Any() ? drawings.Dequeue() : null;
                    if (drawingToDownload != null)
                        drawingsCurrentlyDownloading++; 
                }
                if (drawingToDownload is null)
                    return;

                OfflineUtilities.DownloadDrawing(client, drawingToDownload,
                                                 () =>
                                                 {
                                                     lock (this)
                                                     {
                                                         drawingsDownloaded++;
                                                         drawingsCurrentlyDownloading--;
                                                         UpdateDrawingDownloadProgress();
                                                     }

                                                     DownloadNext();
                                                 }, (ex) =>
                                                 {
                                                     lock (this)
                                                     {
                                                         // A failed drawing still increments
                                                         // drawingsDownloaded so the counter can reach
                                                         // drawingsTotal and the chain can move on.
                                                         // drawingsFailed records it separately for the
                                                         // summary.
                                                         drawingsDownloaded++;
                                                         drawingsFailed++;
                                                         drawingsCurrentlyDownloading--;
                                                         UpdateDrawingDownloadProgress();
                                                     }

                                                     DownloadNext(); 
                                                 });
            }
		}
        /// <summary>
        /// Updates the label and progress on the main thread and skips the update once the popup is
        /// no longer busy. Example label: "Drawing 3 of 40", with "(retrying)" added when
        /// retryCount is above 0.
        /// </summary>
        void UpdateDrawingDownloadProgress()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!IsBusy)
                    return;

                Label = string.Format(L.T("Drawing {0} of {1}"), drawingsDownloaded == 0 ? 1 : drawingsDownloaded, drawingsTotal);
                if (retryCount > 0)
                    Label += " (" + L.T("retrying") + ")";

                UpdateProgress();
            });
        }

		/// <summary>
		/// Downloads one building's 3D model per call. currentBuilding is kept so that WillCancel
		/// can abort it. Progress reports rewrite the label with the done and total MB. Success
		/// counts the building and resumes the chain on the main thread, while an error shows a
		/// message and does not resume.
		/// </summary>
		private void Download3D()
		{
			if (!IsBusy || offlineBuildings.Count < 1) 
                return;

			var building = offlineBuildings.Dequeue();
            currentBuilding = building;

			HeaderLabel = L.T("Downloading 3D models");
			Label = building.Name;
			
			Progress<Loader.BimDownloadProgress> progress = new Progress<Loader.BimDownloadProgress>((report) =>
			{
				Label = building.Name + " ∙ " + string.Format(L.T("{0} of {1}") + " MB", report.Done3D, report.Total3D);
			});

			Loader.Download(WS.Bim, ProjectCache.Instance.Bim.Site.ID, building.BaseID, false, true, () =>
			{
				offlineBuildingsDownloaded++;
				Device.BeginInvokeOnMainThread(DownloadNext);
			}, (e) =>
			{
				ShowErrorMessage(e);
			}, progress, cacheEnabled: WS.BimSlowCall);
		}

        /// <summary>
        /// Aborts the 3D download for currentBuilding. That field holds the last building
        /// Download3D started and is not reset in this class.
        /// </summary>
        protected override void WillCancel()
        {
            if (currentBuilding != null)
            {
                Loader.RequestAbort(currentBuilding.BaseID);
            }
        }

        /// <summary>
        /// False when the project is null, so such projects run the full chain including the
        /// dashboard, task and checklist steps.
        /// </summary>
        bool IsFreeBimProject => ProjectCache.Instance.ProjectConfiguration.Project?.HasModuleFreeBim == true;

		const int Concurrency = 5;

        /// <summary>
        /// Maximum number of drawings DownloadDrawings keeps downloading at the same time.
        /// </summary>
        const int parallelDownloadMaxLimit = 20;

        /// <summary>
        /// Highest progress value reported so far. UpdateProgress never lowers it.
        /// </summary>
        double progress = 0;

        /// <summary>
        /// Step flags. Each one is set only by its step's success handler, and DownloadNext tests
        /// them in order to find the first unfinished step.
        /// </summary>
        bool projectDownloaded = false;
		bool dashboardDownloaded = false;
        bool taskConfigurationDownloaded = false;
        bool checklistConfigurationDownloaded = false;
        bool controlPlanConfigurationDownloaded = false;
        bool taskFoldersDownloaded = false;
        bool checklistFoldersDownloaded = false;
        bool bimDownloaded = false;

        /// <summary>
        /// Paired downloaded and total counters that DownloadNext compares with `&lt;`. A step
        /// whose total is 0 is passed over.
        /// </summary>
        bool taskListsDownloaded = false;
		int tasksDownloaded = 0;
		int tasksTotal = 0;
		int checklistListsDownloaded = 0;
		int checklistListsTotal = 0;
		int checklistsDownloaded = 0;
		int checklistsTotal = 0;
        int drawingsDownloaded = 0;
		int drawingsTotal = 0;
		int offlineBuildingsDownloaded = 0;
		int offlineBuildingsTotal = 0;
		int checklistsFailed = 0;
		int tasksFailed = 0;
		int drawingsFailed = 0;
        /// <summary>
        /// Number of drawings in flight, changed only under lock(this).
        /// </summary>
        int drawingsCurrentlyDownloading = 0;

        ViewBuilding currentBuilding = null;
        /// <summary>
        /// Work queues. Each stays null until its producing step completes, and GetListProgress
        /// counts a null list as zero progress.
        /// </summary>
        Queue<APP_ChecklistFolder> checklistFolders;
        List<int> tasks;
        List<int> checklists;
        Queue<BimDrawing> drawings;
		Queue<ViewBuilding> offlineBuildings;
        int retryCount = 0;
        List<AsyncProgramCacheBase> DashboardCaches;

        /// <summary>
        /// Marks the popup busy and shows the progress display before the chain begins, since every
        /// step returns early when IsBusy is false.
        /// </summary>
        public override void Start()
        {
            IsBusy = true;
            ShowProgress = true;

            DownloadNext();
        }

        public override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Re-walks the whole sequence on every call. Finished steps return through their guards,
        /// and the first unfinished step is started before the method returns. Example: once the
        /// project and dashboard are done, a call goes on to start the control plan configuration.
        /// Without an internet connection it returns without starting any step.
        /// </summary>
        private void DownloadNext()
        {
            UpdateProgress();   

            if (!IsBusy)
                return;

			if (!HasInternetConnection())
				return;

			DownloadProject();
			if (!projectDownloaded)
				return;

            // Free-BIM projects skip from the project step directly to building info, drawings and
            // 3D.
            if (!IsFreeBimProject)
            {
                DownloadDashboard();
                if (!dashboardDownloaded)
                    return;

                DownloadControlPlanConfiguration();
                if (!controlPlanConfigurationDownloaded)
                    return;

                DownloadTaskConfiguration();
                if (!taskConfigurationDownloaded)
                    return;

                DownloadTaskFolders();
                if (!taskFoldersDownloaded)
                    return;

                DownloadTaskLists();
                if (!taskListsDownloaded)
                    return;

                DownloadTasks();
                if (tasksDownloaded < tasksTotal)
                    return;

                DownloadChecklistFolders();
                if (!checklistFoldersDownloaded)
                    return;

                DownloadChecklistConfiguration();
                if (!checklistConfigurationDownloaded)
                    return;

                DownloadChecklistLists();
                if (checklistListsDownloaded < checklistListsTotal)
                    return;

                DownloadChecklists();
                if (checklistsDownloaded < checklistsTotal)
                    return;
            }

			DownloadBim();
            if (!bimDownloaded)
                return;

			// Called on every pass while drawings are in flight, which lets DownloadDrawings
			// refill the free slots.
			DownloadDrawings();
			if (drawingsDownloaded < drawingsTotal)
				return;

			Download3D();
			if (offlineBuildingsDownloaded < offlineBuildingsTotal)
				return;

			CheckComplete();
        }

        /// <summary>
        /// Runs once all counters have reached their totals. On the main thread it ends the busy
        /// state and shows the header and label built from the failure counts, with zeros for the
        /// two categories this class does not track. It then replaces the cancel button with an OK
        /// button.
        /// </summary>
        void CheckComplete()
		{
			if (!IsBusy)
				return;

			Device.BeginInvokeOnMainThread(() =>
			{
                IsBusy = false;
                ShowProgress = false;

                var m = OfflineUtilities.GetErrorMessage(tasksFailed, checklistsFailed, 0, 0, drawingsFailed);
                (HeaderLabel, Label) = m;
                ShowButton = true;
                ShowCancelButton = false;
                ButtonLabel = L.T("OK");
			});
		}
        /// <summary>
        /// Weights: project 0.05, each folder list 0.025, building info 0.1, and checklists, tasks,
        /// 3D and drawings 0.2 each, summing to 1.0. The dashboard and configuration steps carry no
        /// weight. Example: project, both folders and building info done, with tasks at 10 of 20,
        /// gives 0.05 + 0.05 + 0.1 + 0.1 = 0.3.
        /// </summary>
        private void UpdateProgress()
        {
            var projectPart = projectDownloaded ? 1 : 0;
            var taskFoldersPart = taskFoldersDownloaded ? 1 : 0;
            var checklistFoldersPart = checklistFoldersDownloaded ? 1 : 0;
            var buildingPart = bimDownloaded ? 1 : 0;
			var checklistPart = GetListProgress(checklists, checklistsDownloaded, checklistsTotal);
			var taskPart = GetListProgress(tasks, tasksDownloaded, tasksTotal);
            var offlineBuildingPart = GetListProgress(offlineBuildings, offlineBuildingsDownloaded, offlineBuildingsTotal);
            var drawingPart = drawingsTotal == 0 ? 0 : ((double)drawingsDownloaded / drawingsTotal);

			double newProgress = (0.05 * projectPart) +
			                     (0.025 * taskFoldersPart) +
			                     (0.025 * checklistFoldersPart) +
			                     (0.1 * buildingPart) +
			                     (0.2 * checklistPart) +
			                     (0.2 * taskPart) +
			                     (0.2 * offlineBuildingPart) +
			                     (0.2 * drawingPart);
            if (double.IsNaN(newProgress))
                newProgress = 0;

            // Keeps the bar from moving backwards, for example when the tasks list is still null
            // and its part drops back to 0.
            progress = Math.Max(newProgress, progress);
			SetProgress(progress);
		}

		/// <summary>
		/// A null list means the step has not produced its work yet and gives 0. A total of 0 means
		/// there is nothing to do and gives 1. Otherwise the result is the ratio, for example 10 of
		/// 40 gives 0.25.
		/// </summary>
		private double GetListProgress<T>(IEnumerable<T> list, int downloaded, int total)
		{
			if (list == null)
				return 0;
			
			return (total == 0) ? 1 : (double)downloaded / total;
		}
    }
}
