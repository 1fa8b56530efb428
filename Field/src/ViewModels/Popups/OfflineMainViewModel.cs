/*
 * Backs the "Prepare for offline" popup and persists the chosen task folders, checklist folders,
 * buildings and 3D flag to ProjectCache.Instance.Settings as soon as each is assigned. Each setter
 * runs an Update method. The three list updates rebuild a display label and write the matching IDs
 * to settings, and every update saves settings and recomputes DownloadEnabled from what was just
 * saved. The constructor reverses that path: it reads the saved IDs and filters the cached folders
 * and buildings down to them. ClearCache resets the selection, wipes settings, project caches,
 * shared data and tile caches and the local tile folder, and then refreshes the caches.
 */
using Common.DependencyServices;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Common.Utilities.CalbedexUtil;
using Common.ViewModels;
using Common.BimEngine;

namespace Field.ViewModels.Popups
{
    class OfflineMainViewModel : ViewModelBase
    {
        private List<APP_TaskFolder> _TaskFolders = null;
        /// <summary>
        /// The setter raises no notification for TaskFolders itself; views see the change through
        /// TaskFoldersLabel, which UpdateTaskFolders sets.
        /// </summary>
        public List<APP_TaskFolder> TaskFolders
        {
            get { return _TaskFolders; }
            set
            {
                _TaskFolders = value;
                UpdateTaskFolders();
            }
        }

        private FormattedString _TaskFoldersLabel;
        public FormattedString TaskFoldersLabel
        {
            get { return _TaskFoldersLabel; }
            set
            {
                _TaskFoldersLabel = value;
                OnPropertyChanged(nameof(TaskFoldersLabel));
            }
        }

        private List<APP_ChecklistFolder> _ChecklistFolders = null;
        public List<APP_ChecklistFolder> ChecklistFolders
        {
            get { return _ChecklistFolders; }
            set
            {
                _ChecklistFolders = value;
                UpdateChecklistFolders();
            }
        }

        private FormattedString _ChecklistFoldersLabel;
        public FormattedString ChecklistFoldersLabel
        {
            get { return _ChecklistFoldersLabel; }
            set
            {
                _ChecklistFoldersLabel = value;
                OnPropertyChanged(nameof(ChecklistFoldersLabel));
            }
        }

        private List<BuildingData> _Buildings = null;
        public List<BuildingData> Buildings
        {
            get { return _Buildings; }
            set
            {
                _Buildings = value;
                UpdateBuildings();
            }
        }

        private FormattedString _BuildingsLabel;
        public FormattedString BuildingsLabel
        {
            get { return _BuildingsLabel; }
            set
            {
                _BuildingsLabel = value;
                OnPropertyChanged(nameof(BuildingsLabel));
            }
        }

        private bool _Offline3D = false;
        public bool Offline3D
        {
            get { return _Offline3D; }
            set
            {
                _Offline3D = value;
                UpdateOffline3D();
            }
        }

        private bool _DownloadEnabled = false;
        public bool DownloadEnabled
        {
            get { return _DownloadEnabled; }
            set { _DownloadEnabled = value; OnPropertyChanged(nameof(DownloadEnabled)); }
        }

        /// <summary>
        /// Shown only when the project's module list contains Field; a missing project or module
        /// list hides it.
        /// </summary>
        public bool ShowTasks
        {
            get 
            { 
                if (Project != null)
                {
                    return Project.Modules?.Contains(CalbedexFieldModuleEnum.Field) == true;
                }

                return false;
            }
        }

        public bool ShowChecklists
        {
            get { return Project?.FormsEnabled == true; }
        }

        /// <summary>
        /// Read from the cache on every access, so it follows whatever project configuration is
        /// loaded and is null when none is.
        /// </summary>
        private ProjectItem Project
        {
            get { return ProjectCache.Instance.ProjectConfiguration?.Project; }
        }

        public OfflineMainViewModel()
        {
            PageTitle = L.T("Prepare for offline");

            // Missing saved lists become empty, so the filters below select nothing.
            var savedChecklists = ProjectCache.Instance.Settings.OfflineChecklistTypes ?? new List<int>();
            var savedBuildings = ProjectCache.Instance.Settings.OfflineBuildings ?? new List<int>();
            // With no saved task folders the selection defaults to Inbox alone; saved values are
            // stored as ints and cast back to the enum.
            var savedTaskFolders = (ProjectCache.Instance.Settings.OfflineTaskFolders2?.Any() == true) ? ProjectCache.Instance.Settings.OfflineTaskFolders2.Select(f => (APP_TaskFolderTypeEnum)f) : new List<APP_TaskFolderTypeEnum> { APP_TaskFolderTypeEnum.Inbox };
            // Each assignment here goes through a setter that writes settings back. Because the
            // lists are filtered to items still in the cache, saved IDs with no cached match are
            // dropped: saved buildings [3, 7] with only 3 cached give Buildings [3], and
            // OfflineBuildings is rewritten to [3].
            this.Offline3D = ProjectCache.Instance.Settings.Offline3D;

            // Checklist folders without a type ID are compared as 0, matching the "?? 0" used when
            // the IDs are saved.
            this.ChecklistFolders = ProjectCache.Instance.ChecklistFolder.GetChecklistFolders()?.Where(c => savedChecklists.Contains(c.ChecklistTypeID ?? 0)).ToList();
            this.TaskFolders = ProjectCache.Instance.TaskFolder.Folders?.Where(c => savedTaskFolders.Contains(c.FolderType)).ToList();
            // A null building cache leaves Buildings null, which UpdateBuildings writes to
            // settings as null.
            this.Buildings = ProjectCache.Instance.Bim.Buildings?.Where(b => savedBuildings.Contains(b.Building.BaseID))?.ToList();
        }

        public void ClearCache()
        {
            // The property resets are queued to the main thread, so they may run after the
            // clearing below. Their setters save empty selections and Offline3D false to settings
            // either way.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.ChecklistFolders = new List<APP_ChecklistFolder>();
                this.TaskFolders = new List<APP_TaskFolder>();
                this.Buildings = new List<BuildingData>();
                this.Offline3D = false;
            });

            // Cleared and then saved, so the emptied settings persist and do not only live in
            // memory.
            ProjectCache.Instance.Settings.Clear();
            ProjectCache.Instance.Settings.Save();
            ProjectCache.Instance.ProjectConfiguration.Clear();
            ProjectCache.Instance.ClearDashboardCache();
            ProjectCache.Instance.GetTaskListCache().Clear();
            ProjectCache.Instance.GetTaskCache().Clear();
            ProjectCache.Instance.TaskConfiguration.Clear();
            ProjectCache.Instance.TaskFolder.Clear();
            ProjectCache.Instance.LatestTasks.Clear();
            ProjectCache.Instance.GetChecklistListCache().Clear();
            ProjectCache.Instance.GetChecklistCache().Clear();
            ProjectCache.Instance.ChecklistConfiguration.Clear();
            ProjectCache.Instance.ChecklistFolder.Clear();
            ProjectCache.Instance.GetControlPlanRegistrationListCache().Clear();
            ProjectCache.Instance.GetControlPlanRegistrationCache().Clear();
            ProjectCache.Instance.ControlPlanConfiguration.Clear();
            ProjectCache.Instance.GetCaptureListCache().Clear();
            ProjectCache.Instance.GetCaptureLocationPointCache().Clear();
            ProjectCache.Instance.Bim.Clear();
            ProjectCache.Instance.GetDrawingLinksCache(null).Clear();
            ProjectCache.Instance.Draft.Clear();
            ProjectCache.Instance.DraftList.Clear();
            ProjectCache.Instance.FileStoreFolder.Clear();
            ProjectCache.Instance.FileStorePublishedFolder.Clear();
            ProjectCache.Instance.FileStoreSharedFolder.Clear();
            ProjectCache.Instance.FileStoreDistributionLists.Clear();
            ProjectCache.Instance.FileStoreVersionSets.Clear();
            ProjectCache.Instance.GetFileStoreFileCache().Clear();

            // The tile cache instance is cast to DataCache to reach RemoveAll.
            Common.Caching.DataCache.Instance.RemoveAll();
            ((Common.Caching.DataCache)TileEngine.TileProvider.TileCache.Instance).RemoveAll();

            // The tile-folder delete and the Loader cache delete each swallow any exception, so
            // one failure does not stop the remaining steps or the cache refresh.
            try
            {
                DependencyServiceFactory.FileSystem.DeleteDirectory(DrawingUtilities.GetLocalTilePath(), true);
            }
            catch (Exception)
            { }

            try
            {
                Loader.DeleteAllCache();
            }
            catch (Exception)
            { }

            ProjectCache.Instance.UpdateCaches(false, true);
        }

        private void UpdateChecklistFolders()
        {
            // A checklist folder without a type ID is saved as 0.
            this.ChecklistFoldersLabel = this.ChecklistFolders.GetListLabel(v => v.Name).GetDefaultValueFormattedString();
            ProjectCache.Instance.Settings.OfflineChecklistTypes = this.ChecklistFolders?.Select(x => x.ChecklistTypeID ?? 0).ToList();
            ProjectCache.Instance.Settings.Save();

            this.UpdateDownloadEnabled();
        }

        private void UpdateTaskFolders()
        {
            // Task folders are saved as the int value of their FolderType, which the constructor
            // casts back.
            this.TaskFoldersLabel = this.TaskFolders.GetListLabel(v => v.Name, false).GetDefaultValueFormattedString();
            ProjectCache.Instance.Settings.OfflineTaskFolders2 = this.TaskFolders?.Select(x => (int)x.FolderType).ToList();
            ProjectCache.Instance.Settings.Save();

            this.UpdateDownloadEnabled();
        }

        private void UpdateBuildings()
        {
            this.BuildingsLabel = this.Buildings.GetListLabel(v => v.Building.Name, false).GetDefaultValueFormattedString();
            ProjectCache.Instance.Settings.OfflineBuildings = this.Buildings?.Select(x => x.Building.BaseID).ToList();
            ProjectCache.Instance.Settings.Save();

            this.UpdateDownloadEnabled();
        }

        private void UpdateOffline3D()
        {
            ProjectCache.Instance.Settings.Offline3D = this.Offline3D;
            ProjectCache.Instance.Settings.Save();

            this.UpdateDownloadEnabled();
        }

        /// <summary>
        /// Reads the saved settings rather than the properties. Any non-empty building,
        /// checklist-type or task-folder list enables download, while Offline3D alone does not.
        /// </summary>
        private void UpdateDownloadEnabled()
        {
            var s = ProjectCache.Instance.Settings;
            this.DownloadEnabled =
                (s.OfflineBuildings?.Any() == true) ||
                (s.OfflineChecklistTypes?.Any() == true) ||
                (s.OfflineTaskFolders2?.Any() == true);
        }

        /// <summary>
        /// Returns the selected folders whose type reports IsFatFolder for their task count; a null
        /// selection gives an empty list.
        /// </summary>
        public List<APP_TaskFolder> GetFatTaskFolders()
        {
            var folders = new List<APP_TaskFolder>();
            foreach (var folder in this.TaskFolders ?? new List<APP_TaskFolder>())
            {
                if (folder.FolderType.IsFatFolder(folder.Count))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }
    }
}
