/*
 * Owns one SQLite database per endpoint, user and project, and builds every project-level cache on
 * that shared connection. A single static instance is replaced through SetProject, which disposes
 * the previous connection before constructing the next. The constructor points the web service at
 * the project, creates the long-lived caches and loads project settings. UpdateCaches then
 * restores those caches from local storage when offline, or updates them from the service when
 * online before firing the task and checklist outboxes. The getter methods create new short-lived
 * caches on the same connection for individual tasks, checklists, lists, drawings, captures,
 * dashboard cards and file store items.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common.Caching;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;

using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.Models;
using Field.Services;
using Field.Service;
using System.Collections.Concurrent;

using Xamarin.Forms;

namespace Field.Caching
{
	class ProjectCache : CacheBase
	{
		#region Fields, Properties, Contructor

		/// <summary>
		/// These seven caches are created once per project in the constructor and are the ones
		/// UpdateCaches refreshes.
		/// </summary>
		public ChecklistFolderCache ChecklistFolder;
		public TaskFolderCache TaskFolder;
		public ProjectConfigurationCache ProjectConfiguration;
		public TaskConfigurationCache TaskConfiguration;
		public ChecklistConfigurationCache ChecklistConfiguration;
		public ControlPlanConfigurationCache ControlPlanConfiguration;
		public BimCache Bim;

		/// <summary>
		/// LatestTasks is built from a file path in the persistent cache folder instead of the
		/// shared connection.
		/// </summary>
		public LatestTasksCache LatestTasks;
		public DraftListCache DraftList;
		public DraftCache Draft;

		/// <summary>
		/// Three instances of one folder cache class, one per file store folder type;
		/// GetFileStoreFolderCache chooses among them.
		/// </summary>
		public Field.ModuleFileStore.Caching.FolderCache FileStoreFolder;
		public Field.ModuleFileStore.Caching.FolderCache FileStorePublishedFolder;
		public Field.ModuleFileStore.Caching.FolderCache FileStoreSharedFolder;
		public Field.ModuleFileStore.Caching.DistributionListCache FileStoreDistributionLists;
		public Field.ModuleFileStore.Caching.VersionSetCache FileStoreVersionSets;

		public Field.Models.ProjectSettings Settings;

		string Email { get; }
		public int ProjectID { get; }
		string EndPoint { get; }

		// Getters
		public static ProjectCache Instance { get; private set; }

		ProjectCache(string email, int projectID, int siteRightsID, string endPoint, string serviceBaseUrl)
		{
			Email = email;
			ProjectID = projectID;
			EndPoint = endPoint;

			// For example, endpoint "X", email "User1" and project 7 give "x_user1_7_Project".
			var filename = Sanitize(EndPoint, Email) + "_" + ProjectID.ToString() + "_Project";
			var cachePath = System.IO.Path.Combine(DependencyServiceFactory.FileSystem.PersistentCacheFolderPath, filename);

			// The connection is opened under this name, and cachePath combines the same name with
			// the persistent cache folder for LatestTasks.
			database = DependencyService.Get<ISQLite>().GetConnection(filename);

			// Sets the service's project, site rights and base URL before any cache is built.
			Services.WS.SetProject(projectID, siteRightsID, serviceBaseUrl);

			ChecklistFolder = new ChecklistFolderCache(database);
			TaskFolder = new TaskFolderCache(database);
			ProjectConfiguration = new ProjectConfigurationCache(projectID, database);
			TaskConfiguration = new TaskConfigurationCache(projectID, database);
			ChecklistConfiguration = new ChecklistConfigurationCache(projectID, database);
			ControlPlanConfiguration = new ControlPlanConfigurationCache(projectID, database);
			Bim = new BimCache(database);
			LatestTasks = new LatestTasksCache(cachePath);
			DraftList = new DraftListCache(database);
			Draft = new DraftCache(database);
			FileStoreFolder = new Field.ModuleFileStore.Caching.FolderCache(database, APP_FileStoreFolderTypeEnum.Files);
			FileStorePublishedFolder = new Field.ModuleFileStore.Caching.FolderCache(database, APP_FileStoreFolderTypeEnum.PublishedFiles);
			FileStoreSharedFolder = new Field.ModuleFileStore.Caching.FolderCache(database, APP_FileStoreFolderTypeEnum.SharedFiles);
			FileStoreDistributionLists = new Field.ModuleFileStore.Caching.DistributionListCache(database);
			FileStoreVersionSets = new Field.ModuleFileStore.Caching.VersionSetCache(database);
			Settings = new ProjectSettings(projectID);

			Settings.Load();
		}
		#endregion

		#region Public Functions
		public void UpdateCaches(bool loadFromCache, bool updateAllData)
		{
			// Offline: when loadFromCache is set, the seven caches are restored from local storage
			// with Poke(false, false); remote updates and the outboxes are skipped.
			if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				if (loadFromCache)
				{
					ProjectConfiguration.Poke(false, false);
					TaskConfiguration.Poke(false, false);
					ChecklistConfiguration.Poke(false, false);
					ControlPlanConfiguration.Poke(false, false);
					TaskFolder.Poke(false, false);
					ChecklistFolder.Poke(false, false);
					Bim.Poke(false, false);
				}

				return;
			}

			// Online: each cache is updated when updateAllData is set or when it has never been
			// updated, meaning LastUpdated has no value. For example, with updateAllData false,
			// only caches without a LastUpdated are fetched.
			if (updateAllData || !ProjectConfiguration.LastUpdated.HasValue)
				ProjectConfiguration.Update(loadFromCache, true, true);

			if (updateAllData || !TaskConfiguration.LastUpdated.HasValue)
				TaskConfiguration.Update(loadFromCache, true, true);

			if (updateAllData || !ChecklistConfiguration.LastUpdated.HasValue)
				ChecklistConfiguration.Update(loadFromCache, true, true);

			if (updateAllData || !ControlPlanConfiguration.LastUpdated.HasValue)
				ControlPlanConfiguration.Update(loadFromCache, true, true);

			if (updateAllData || !TaskFolder.LastUpdated.HasValue)
				TaskFolder.Update(loadFromCache, true, true);

			if (updateAllData || !ChecklistFolder.LastUpdated.HasValue)
				ChecklistFolder.Update(loadFromCache, true, true);

			if (updateAllData || !Bim.LastUpdated.HasValue)
				Bim.Update(loadFromCache, true);
			
			// The outboxes fire only when online, after the cache updates have been started, and
			// receive updateAllData unchanged.
			Common.Caching.Synchronization.Outbox<Caching.Synchronization.TaskAction>.Instance.Fire(updateAllData);
			Common.Caching.Synchronization.Outbox<Caching.Synchronization.ChecklistAction>.Instance.Fire(updateAllData);
		}
		#endregion

		#region Getters
		/// <summary>
		/// Each getter returns a new cache object on the shared connection, so separate calls share
		/// state only through the database; a null ID becomes 0.
		/// </summary>
		public TaskCache GetTaskCache(int? taskID = null)
			=> new TaskCache(database)
			{
				TaskID = taskID ?? 0
			};

		public ChecklistCache GetChecklistCache(int? checklistID = null)
			=> new ChecklistCache(database)
			{
				ChecklistID = checklistID ?? 0
			};

		public ControlPlanRegistrationCache GetControlPlanRegistrationCache(int? reflectedChecklistID = null)
			=> new ControlPlanRegistrationCache(database)
			{
				ReflectedChecklistID = reflectedChecklistID ?? 0
			};

		/// <summary>
		/// The two TaskListCache overloads use named arguments to pass either folder filters or a
		/// view ID.
		/// </summary>
		public TaskListCache GetTaskListCache(List<FolderFilterKindEnum> filters = null)
			=> new TaskListCache(database, filters: filters);

		public TaskListCache GetTaskListCache(int viewID)
			=> new TaskListCache(database, viewID: viewID);

		/// <summary>
		/// Only the filter's Filters list is used.
		/// </summary>
		public TaskListCache GetTaskListCache(TaskFilter filter)
			=> GetTaskListCache(filter.Filters);


		public TaskListCache GetRoomTaskListCache(int baseBuildingID, string roomName)
			=> TaskListCache.CreateForRoom(database, baseBuildingID, roomName);

		public TaskListCache GetZoneTaskListCache(string zoneName)
			=> TaskListCache.CreateForZone(database, zoneName);
		
		public TaskListCache GetElement3DTaskListCache(int baseBuildingID, string elementUniqueID)
			=> TaskListCache.CreateForElement3D(database, baseBuildingID, elementUniqueID);

		public ChecklistListCache GetChecklistListCache(List<int> typeIDs)
			=> new ChecklistListCache(database)
			{
				TypeIDs = typeIDs
			};

		public ChecklistListCache GetChecklistListCache(int? typeID = null)
			=> new ChecklistListCache(database)
			{
				TypeID = typeID
			};

		public ChecklistListCache GetRoomChecklistListCache(int baseBuildingID, string roomName)
			=> ChecklistListCache.CreateForRoom(database, baseBuildingID, roomName);

		public ChecklistListCache GetZoneChecklistListCache(string zoneName)
			=> ChecklistListCache.CreateForZone(database, zoneName);
		
		public ChecklistListCache GetElement3DChecklistListCache(int baseBuildingID, string elementUniqueID)
			=> ChecklistListCache.CreateForElement3D(database, baseBuildingID, elementUniqueID);

		public ControlPlanRegistrationListCache GetControlPlanRegistrationListCache(List<int> reflectedChecklistTypeIDs = null)
			=> new ControlPlanRegistrationListCache(database)
			{
				ReflectedChecklistTypeIDs = reflectedChecklistTypeIDs
			};

		public ControlPlanRegistrationListCache GetControlPlanRegistrationListCache(int reflectedChecklistTypeID)
			=> new ControlPlanRegistrationListCache(database)
			{
				ReflectedChecklistTypeID = reflectedChecklistTypeID
			};

		public DrawingLinksCache GetDrawingLinksCache(BimSelection selection = null)
			=> new DrawingLinksCache(database)
			{
				Selection = selection
			};

		public DrawingMarkupsCache GetDrawingMarkupCache(BimSelection selection)
			=> new DrawingMarkupsCache(selection, database);

		public CaptureListCache GetCaptureListCache()
			=> new CaptureListCache(database);

		public CaptureLocationPointCache GetCaptureLocationPointCache()
			=> new CaptureLocationPointCache(database);

		/// <summary>
		/// Announcement and inbox cards are always included. The activities card is added only when
		/// planning is enabled, using the project from ProjectConfiguration when none is passed.
		/// </summary>
		public List<AsyncProgramCacheBase> GetDashboardCaches(ProjectItem project = null)
		{
			if (project == null)
				project = ProjectConfiguration?.Project;

			var caches = new List<AsyncProgramCacheBase>() 
			{
				GetDashboardAnnouncementCardCache(),
				GetDashboardInboxCardCache()
			};

			if (project?.PlanningEnabled == true)
				caches.Add(GetDashboardActivitiesCardCache());

			return caches;
		}

		/// <summary>
		/// Clears all three dashboard card caches regardless of the planning setting, so activities
		/// data is removed even when that card is not shown.
		/// </summary>
		public void ClearDashboardCache()
		{
			GetDashboardAnnouncementCardCache().Clear();
			GetDashboardInboxCardCache().Clear();
			GetDashboardActivitiesCardCache().Clear();
		}

		public DashboardActivitiesCardCache GetDashboardActivitiesCardCache()
			=> new DashboardActivitiesCardCache(database);

		public DashboardAnnouncementCardCache GetDashboardAnnouncementCardCache()
			=> new DashboardAnnouncementCardCache(database);

		public DashboardInboxCardCache GetDashboardInboxCardCache()
			=> new DashboardInboxCardCache(database);

		/* File Store */
		public Field.ModuleFileStore.Caching.FileCache GetFileStoreFileCache()
			=> new Field.ModuleFileStore.Caching.FileCache(database);

		public Field.ModuleFileStore.Caching.FileCache GetFileStoreFileCache(APP_FileStoreFolder folder)
			=> new Field.ModuleFileStore.Caching.FileCache(database, folder);
		public Field.ModuleFileStore.Caching.FileCache GetFileStoreFileCache(APP_DistributionList list)
			=> new Field.ModuleFileStore.Caching.FileCache(database, list);
		public Field.ModuleFileStore.Caching.FileCache GetFileStoreFileCache(APP_VersionSet versionSet)
			=> new Field.ModuleFileStore.Caching.FileCache(database, versionSet);

		/// <summary>
		/// Returns the long-lived folder cache for the type; any other enum value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Field.ModuleFileStore.Caching.FolderCache GetFileStoreFolderCache(APP_FileStoreFolderTypeEnum type)
		{
			switch(type)
			{
				case APP_FileStoreFolderTypeEnum.Files: return FileStoreFolder;
				case APP_FileStoreFolderTypeEnum.PublishedFiles: return FileStorePublishedFolder;
				case APP_FileStoreFolderTypeEnum.SharedFiles: return FileStoreSharedFolder;
				default: throw new ArgumentOutOfRangeException("Unknown type: " + type.ToString());
			}
		}
		#endregion

		#region Static Functions
		public static void SetProject(string email, int projectID, int siteRightsID, string endpoint, string serviceBaseUrl)
		{
			// Disposing first closes the previous project's connection under its lock before the
			// new database is opened; on the first call, Instance is null and nothing is disposed.
			Instance?.Dispose();
			Instance = new ProjectCache(email, projectID, siteRightsID, endpoint, serviceBaseUrl);
		}
		#endregion
	}
}
