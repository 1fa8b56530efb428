using System;
using System.Collections.Generic;
using System.Linq;

using Field.Services;
using Field.Service;
using Field.Utilities;
using Common.Caching;
using Common.Models;
using Common.Utilities;

using SQLite;


namespace Field.Caching
{
    internal class ProjectListCache : ProgramCacheBase
    {
        /// <summary>
        /// Gets active invitations
        /// </summary>
        public List<ProjectCompactItem3> Invitations => Projects?.Where(x => x.IsInvitation).ToList();

        /// <summary>
        /// Gets all projects (including invitations)
        /// </summary>
        public List<ProjectCompactItem3> Projects { get; private set; } = new List<ProjectCompactItem3>();

        public ProjectListCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<ProjectCompactEntry>();
            CreateTableLocked<ProjectItemEntry>();
        }

        /// <summary>
        /// Asynchronous. FinishedUpdating(true) is signalled only from the success callback, and
        /// failures go to LoadRemoteFailed.
        /// </summary>
        protected override void LoadRemoteData()
        {
            WS.Field.BeginGetProjectCompactItems3(
                LoadRemoteFailed,
                r =>
                {
                    Projects = r.Value;
                    FinishedUpdating(true);
                });
        }

        protected override void SaveToCache()
        {
            Database.Execute(db =>
            {
                // Replaces the whole list so projects removed on the server disappear locally.
                db.DeleteAll<ProjectCompactEntry>();
                db.InsertAll(Projects.Select(x => new ProjectCompactEntry
                { Data = x, ProjectID = x.ID }));
            });
        }

        protected override bool LoadFromCache()
        {
            Database.Execute(db => Projects = db.Table<ProjectCompactEntry>().Select(x => x.Data).ToList());
            // An empty cached list counts as a miss, which forces a remote load.
            return Projects.Any();
        }

        /// <summary>
        /// Gets the ProjectCompactItem3 from the cache. All will be updated at some point after the first request
        /// </summary>
        /// <param name="projectID">The ID of the project to return</param>
        public ProjectCompactItem3 GetProject(int projectID)
        {
            // Poke comes before the lookup, and the result reflects whatever list is currently
            // loaded.
            Poke();
            return Projects?.FirstOrDefault(x => x.ID == projectID);
        }

        /// <summary>
        /// Gets the ProjectItem from the webservice
        /// </summary>
        /// <param name="projectID">The ID of the project to return</param>
        public void GetRemoteProjectItem(int projectID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ProjectItem> callback)
        {
            WS.GetFieldService(UserData.Auth, projectID)
                .BeginGetProject3(errorhandler, r =>
                {
                    Update(r.Project);

                    FieldLanguageUtilities.UpdateUserLanguageData(r);

                    callback.Invoke(r.Project);
                });
        }

        /// <summary>
        /// Gets the ProjectItem from the cache. All will be updated at some point after the first request
        /// </summary>
        /// <param name="projectID">The ID of the project to return</param>
        public ProjectItem GetProjectItem(int projectID)
        {
            return GetProjectItemEntry(projectID)?.Data;
        }

        public ProjectItemEntry GetProjectItemEntry(int projectID)
        {
            try
            {
                var entry = Database.Execute(db => db.Table<ProjectItemEntry>().FirstOrDefault(x => x.ProjectID == projectID));
                // Touches Data to force deserialization here, so a stored format that no longer
                // matches throws inside this try instead of at the caller.
                var _ = entry?.Data;

                return entry;
            }
            catch (Calbedex.Shared.Xml.Serializer.ArgumentMissingException e)
            {
                // One unreadable entry drops all cached ProjectItems, not just this project's, and
                // then null is returned.
                Database.Execute(db => db.DeleteAll<ProjectItemEntry>());
                CalbedexUtil.ReportError(e);
            }

            return null;
        }

        /// <summary>
        /// Saves a project item to cache. This project item can then be returned from the GetProjectItem function.
        /// </summary>
        /// <param name="item">An item to cache</param>
        public void Update(ProjectItem item)
        {
            // Looked up before the write because GetProjectItemEntry opens its own Execute call
            // and can clear the table on a bad entry.
            var existingEntry = GetProjectItemEntry(item.ID);

            Database.Execute(db => {
                if (existingEntry != null) db.Delete(existingEntry);
                db.Insert(new ProjectItemEntry { ProjectID = item.ID, Data = item });
            });
        }

        public void UpdateProjectServiceBaseUrl(int projectID, string serviceBaseUrl)
        {
            var existingEntry = GetProjectItemEntry(projectID);

            if (existingEntry == null) return;

            Database.Execute(db => {
                // Changes the deserialized object and writes the whole entry back. Nothing happens
                // if the project was never cached.
                existingEntry.Data.ServiceBaseUrl = serviceBaseUrl;
                db.Update(existingEntry);
            });
        }
    }

    internal class ProjectCompactEntry : CacheEntry<ProjectCompactItem3>
    {
        public int ProjectID { get; set; }
    }
    internal class ProjectItemEntry : CacheEntry<ProjectItem>
    {
        public int ProjectID { get; set; }
    }
}
