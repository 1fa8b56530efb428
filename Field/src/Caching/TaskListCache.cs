using Common.Caching;
using Common.Caching.Synchronization;
using Common.Utilities;
using Field.Services;
using static Field.Services.WS;
using System.Collections.Generic;
using System.Linq;
using Field.Service;
using Field.Utilities;
using Field.Caching.Synchronization;
using System;

namespace Field.Caching
{
	/// <summary>
    /// Holds data for the task list along with status colors update.
    /// </summary>
    internal class TaskListCache : ProgramCacheBase
	{
        #region TaskItemEntry

        /// <summary>
        /// Holds data for the task items.
        /// </summary>
        private class TaskItemEntry : CacheEntry<TaskCompactItem>
        {
            /// <summary>
            /// Stored as an int so the folder kind can be queried in SQLite; GetEntries casts it
            /// back to FolderFilterKindEnum.
            /// </summary>
            public int Folder { get; set; }
            public int TaskID { get; set; }
            public TaskItemEntry()
            {
            }

            public TaskItemEntry(TaskCompactItem item)
            {
                // Folder and TaskID are copied out of Data so deletes and lookups can filter on
                // columns instead of the serialized item.
                Folder = (int)item.Folder;
                TaskID = item.TaskID;
                Data = item;
            }
        }
        #endregion

        #region CustomTaskFilterTaskList

        /// <summary>
        /// Only task IDs are stored per filter; the task data itself lives in TaskItemEntry rows
        /// shared with folder lists.
        /// </summary>
        private class CustomTaskFilterTaskList
        {
            /// <summary>
            /// List of task IDs.
            /// </summary>
            public List<int> TaskIDs { get; set; }

            /// <summary>
            /// Default constructor.
            /// </summary>
            public CustomTaskFilterTaskList()
            {
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="taskIDs">List of task IDs.</param>
            public CustomTaskFilterTaskList(List<int> taskIDs)
            {
                TaskIDs = taskIDs;
            }
        }
        #endregion

        #region CustomTaskFilterEntry

        private class CustomTaskFilterEntry : CacheEntry<CustomTaskFilterTaskList>
        {
            /// <summary>
            /// ID of custom task filter.
            /// </summary>
            public int ViewID { get; set; }

            public CustomTaskFilterEntry()
            {
            }

            public CustomTaskFilterEntry(List<TaskCompactItem> tasks, int viewID)
            {
                // A null task list is saved as an empty ID list, so a filter that returned nothing
                // still has an entry and loads as empty.
                var taskIds = tasks?.Select(t => t.TaskID).ToList() ?? new List<int>();
                ViewID = viewID;
                Data = new CustomTaskFilterTaskList(taskIds);
            }
        }
        #endregion

        /// <summary>
        /// List of applicable task folder filters.
        /// </summary>
        public List<FolderFilterKindEnum> Filters
        {
            // A copy is returned so callers cannot change the filter list without going through
            // the setter.
            get => _Filters?.ToList();
            set
            {
                // Setting filters drops the loaded tasks and resets the base state, so the next
                // load fetches for the new filters; null becomes an empty list.
                _Filters = value?.ToList() ?? new List<FolderFilterKindEnum>();
                Tasks = null;
                base.Reset();
            }
        }

        /// <summary>
        /// ID of the task list filter to load data for, if not from TaskFolder.
        /// </summary>
        public int? ViewID { get; set; }

        /// <summary>
        /// Filters for the task folders
        /// </summary>
        private List<FolderFilterKindEnum> _Filters = new List<FolderFilterKindEnum>();

        /// <summary>
        /// Sets the filters from a task folder.
        /// </summary>
        public APP_TaskFolder Folder
        {
            set
            {
                // A null folder or folder without filters leaves the cache with no filters, which
                // makes LoadRemoteData return an empty list.
                Filters = value?.Filters?.ToList();
            }
        }

        /// <summary>
        /// The list of tasks.
        /// </summary>
        public List<TaskCompactItem> Tasks
        {
            get
            {
                // Locking only guards swapping the list reference; callers still enumerate and
                // modify the returned list without the lock.
                lock (taskLock)
                {
                    return _Tasks;
                }
            }
            private set
            {
                lock (taskLock)
                {
                    _Tasks = value;
                }
            }
        }
        private List<TaskCompactItem> _Tasks;

        /// <summary>
        /// Object used to lock access to _Tasks during updates
        /// </summary>
        private object taskLock = new object();

        /// <summary>
        /// Determines what the tasks are loaded by.
        /// if Folder, loads by the task folder filters
        /// if CustomTaskFilter, loads by custom filter ID
        /// if Room, loads by room name
        /// if Zone, loads by zone name
        /// if Element3D, loads by 3D element ID
        /// </summary>
        public TaskListCacheMode CacheMode;

        /// <summary>
        /// Name of the room used to filter selected tasks.
        /// </summary>
        public string RoomName;

        /// <summary>
        /// Name of the zone used to filter selected tasks.
        /// </summary>
        public string ZoneName;

        /// <summary>
        /// Unique ID for 3D element to filter tasks by.
        /// </summary>
        public string ElementUniqueID;

        /// <summary>
        /// BaseBuildingID needed to fetch tasks for 3D element.
        /// </summary>
        public int BaseBuildingID;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">The database connection.</param>
        /// <param name="filters">Filters for what tasks to get.</param>
        public TaskListCache(ExtendedSQLiteConnection database, List<FolderFilterKindEnum> filters)
            : this(database)
        {
            // CacheMode must be set before Filters so the mode matches when the setter resets the
            // cache.
            CacheMode = TaskListCacheMode.Folder;
            Filters = filters;
        }

        public TaskListCache(ExtendedSQLiteConnection database, int viewID)
            : this(database)
        {
            CacheMode = TaskListCacheMode.CustomTaskFilter;
            ViewID = viewID;
        }

        /// <summary>
        /// Mode-specific constructors and factories chain here so both tables exist in every mode.
        /// </summary>
        public TaskListCache(ExtendedSQLiteConnection database)
            : base(database)
        {
            CreateTableLocked<TaskItemEntry>();
            CreateTableLocked<CustomTaskFilterEntry>();
        }

        public static TaskListCache CreateForRoom(ExtendedSQLiteConnection database, int baseBuildingID, string roomName)
        {
            return new TaskListCache(database)
            {
                CacheMode = TaskListCacheMode.Room,
                BaseBuildingID = baseBuildingID,
                RoomName = roomName
            };
        }

        public static TaskListCache CreateForZone(ExtendedSQLiteConnection database, string zoneName)
        {
            return new TaskListCache(database)
            {
                CacheMode = TaskListCacheMode.Zone,
                ZoneName = zoneName
            };
        }

        public static TaskListCache CreateForElement3D(ExtendedSQLiteConnection database, int baseBuildingID, string elementUniqueID)
        {
            return new TaskListCache(database)
            {
                CacheMode = TaskListCacheMode.Element3D,
                BaseBuildingID = baseBuildingID,
                ElementUniqueID = elementUniqueID
            };
        }

        /// <summary>
        /// Updates status colors to show actions that are pending upload.
        /// </summary>
        public void UpdateStatusColors()
        {
            // Nothing to colour when no tasks are loaded, which also avoids querying the outboxes.
            if (Tasks?.Any() != true)
            {
                return;
            }
            var taskIds = Outbox<TaskAction>.Instance.GetAllActionIDs();
            var checklistManager = Outbox<ChecklistAction>.Instance;
            // Hold-point checklist actions are matched by checklist ID, not task ID, so they are
            // checked against ManagedChecklistID below.
            var holdPointsIds = checklistManager.GetActions(x => x.IsHoldPointsChecklist).Select(x => x.ObjectID).ToList();
            if (!taskIds.Any() && !holdPointsIds.Any())
            {
                return;
            }
            foreach (var task in Tasks)
            {
                // Check if the pending action is for this task, either manual or for the managed checklist
                if (taskIds.Contains(task.TaskID) ||
                    (task.IsManagedHoldPointsChecklist &&  holdPointsIds.Contains(task.ManagedChecklistID.Value)))
                {
                    // Only sets the unsent colour; a task whose action has been sent keeps this
                    // colour until the list is reloaded from server or cache.
                    task.StatusColor = FieldUtilities.UnsentColor;
                }
            }
        }

        /// <summary>
        /// Loads all the required remote data.
        /// </summary>
        protected override void LoadRemoteData()
        {
            // With no criteria in any mode the server is not called and an empty list is reported
            // as the result.
            if (!Filters.Any() && ViewID == null && RoomName == null
                && ZoneName == null && ElementUniqueID == null)
            {
                FinishedLoadingRemoteData(new List<TaskCompactItem>());
                return;
            }
            switch (CacheMode)
            {
                case TaskListCacheMode.Folder:
                    {
                        WS.FieldSlowCall.BeginGetTaskCompactItems4(Filters, LoadRemoteFailed,
                            r => FinishedLoadingRemoteData(r.Value));
                    }
                    break;
                case TaskListCacheMode.CustomTaskFilter:
                    {
                        WS.FieldSlowCall.BeginGetTaskCompactItemsByViewID(ViewID.Value, LoadRemoteFailed,
                            r => FinishedLoadingRemoteData(r.Value));
                    }
                    break;
                case TaskListCacheMode.Room:
                    {
                        WS.FieldSlowCall.BeginGetTaskItemsForRoom(RoomName, BaseBuildingID, LoadRemoteFailed,
                            r => FinishedLoadingRemoteData(r.Value));
                    }
                    break;
                case TaskListCacheMode.Zone:
                    {
                        WS.FieldSlowCall.BeginGetTaskItemsForZone(ZoneName, LoadRemoteFailed,
                            r => FinishedLoadingRemoteData(r.Value));
                    }
                    break;
                case TaskListCacheMode.Element3D:
                    {
                        WS.FieldSlowCall.BeginGetTaskItemsForBuildingElement(ElementUniqueID, BaseBuildingID, LoadRemoteFailed,
                            r => FinishedLoadingRemoteData(r.Value));
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves this cache to the database.
        /// </summary>
        protected override void SaveToCache()
        {
            Database.Execute(db =>
            {
                // Delete entries by IDs that we are inserting here to avoid memory issues
                var allIds = Tasks.Select(t => t.TaskID).ToList<int>();
                // IDs are deleted in batches of 50 to keep each SQL IN clause small; 120 tasks
                // gives three deletes of 50, 50 and 20.
                allIds.BatchForEach(50, ids =>
                {
                    db.Table<TaskItemEntry>().Delete(entry => ids.Contains(entry.TaskID));
                });
                var entriesToInsert = Tasks.Select(x => new TaskItemEntry(x)).ToList();
                // Rows are replaced per task rather than clearing the table, so tasks cached for
                // other folders or filters remain.
                db.InsertAll(entriesToInsert, true);
                if (CacheMode == TaskListCacheMode.CustomTaskFilter)
                {
                    // We cache custom task task filter data so that we can do updates and include
                    // any task that are no longer in the filter
                    if (ViewID != null)
                    {
                        // Cleanup old entry for this filter if any
                        db.Table<CustomTaskFilterEntry>().Delete(entry => entry.ViewID == ViewID.Value);
                        // Insert new data
                        db.Insert(new CustomTaskFilterEntry(Tasks, ViewID.Value));
                    }
                }
            });
        }

        /// <summary>
        /// Loads from the database cache.
        /// </summary>
        /// <returns>True if any data was found.</returns>
        protected override bool LoadFromCache()
        {
            var entries = GetEntries();
            if (entries != null)
            {
                // Only Folder and CustomTaskFilter modes read from the cache; other modes get an
                // empty list and so always depend on the server.
                Tasks = entries.Select(x => x.Data).ToList();
                UpdateStatusColors();
                return Tasks?.Any() == true;
            }
            return false;
        }

        /// <summary>
        /// Gets a single item from the cache.
        /// </summary>
        /// <param name="taskID">ID of the task to get.</param>
        /// <returns>The task, null if not found.</returns>
        public TaskCompactItem GetItem(int taskID)
        {
            return Database.Execute(db =>
            {
                var entry = db.Table<TaskItemEntry>().FirstOrDefault(x => x.TaskID == taskID);
                return entry?.Data;
            });
        }


        /// <summary>
        /// Gets all the cache entries that match the appropriate criteria.
        /// </summary>
        /// <returns>The entry list.</returns>
        private List<TaskItemEntry> GetEntries()
        {
            List<TaskItemEntry> output;
            switch (CacheMode)
            {
                case TaskListCacheMode.Folder:
                    output = Database.Execute(db =>
                    {
                        var showAll = Filters.Contains(FolderFilterKindEnum.All);
                        // The All filter returns every cached task regardless of which folder it
                        // was stored under.
                        return db.Table<TaskItemEntry>().Where(x => showAll || Filters.Contains((FolderFilterKindEnum)x.Folder)).ToList();
                    });
                    break;
                case TaskListCacheMode.CustomTaskFilter:
                    output = Database.Execute(db =>
                    {
                        if (ViewID != null)
                        {
                            var filterData = db.Table<CustomTaskFilterEntry>().FirstOrDefault(x => x.ViewID == ViewID.Value);
                            if (filterData != null)
                            {
                                var taskIDs = filterData.Data.TaskIDs;
                                // Tasks updated elsewhere still appear here as long as their ID
                                // was in this filter's last saved list.
                                return db.Table<TaskItemEntry>().Where(entry => taskIDs.Contains(entry.TaskID)).ToList();
                            }
                        }
                        return new List<TaskItemEntry>();
                    });
                    break;
                default:
                    output = new List<TaskItemEntry>();
                    break;
            }
            return output;
        }

        /// <summary>
        /// Deletes all entries from a folder.
        /// </summary>
        /// <param name="folder">The folder to delete.</param>
        private void DeleteFolder(FolderFilterKindEnum folder)
        {
            Database.Execute(
                db =>
                {
                    db.Table<TaskItemEntry>().Delete(x => x.Folder == (int)folder);
                }
            );
        }

        /// <summary>
        /// Updates a single item and saves the updates to cache.
        /// </summary>
        /// <param name="item">Item to update in cache.</param>
        public void UpdateItem(TaskCompactItem item)
        {
            Database.Execute(db =>
            {
                // Update in Cache
                db.Table<TaskItemEntry>().Delete(x => x.TaskID == item.TaskID);
                // Deleted then inserted so a task that moved folder gets its Folder column
                // updated.
                db.Insert(new TaskItemEntry(item));
                // Update in memory list
                var index = Tasks?.FindIndex(t => t.TaskID == item.TaskID);
                // A null index, when no tasks are loaded, and -1, when the task is absent, both
                // fail this test, so only the cache row changes.
                if (index >= 0)
                {
                    Tasks[index.Value] = item;
                }
            });
            // Raised outside the database call so listeners see the saved row.
            DrawingUtilities.SetTasksChanged();
        }

        /// <summary>
        /// Resets the cache.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Tasks = null;
            Filters = null;
            // Names become empty rather than null, so LoadRemoteData's null checks no longer treat
            // them as absent.
            RoomName = string.Empty;
            ZoneName = string.Empty;
            ElementUniqueID = string.Empty;
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public override void Clear()
        {
            Database.Execute(db =>
            {
                // Both tables are emptied in separate calls; a failure in the second leaves task
                // rows removed but filter lists kept.
                db.Table<TaskItemEntry>().Delete(x => true);
            });
            Database.Execute(db =>
            {
                db.Table<CustomTaskFilterEntry>().Delete(x => true);
            });
            Reset();
        }

        /// <summary>
        /// Finish the loading process after data returned from remote call.
        /// </summary>
        private void FinishedLoadingRemoteData(List<TaskCompactItem> tasks)
        {
            // Tasks must be set before status colours are applied, and colouring must finish
            // before FinishedUpdating reports completion.
            Tasks = tasks;
            DrawingUtilities.SetTasksChanged();
            UpdateStatusColors();
            FinishedUpdating(true);
        }
    }
}
