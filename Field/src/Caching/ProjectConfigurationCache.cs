/*
 * Holds one project's configuration (project item, zone layers and whitelisted properties) in
 * memory and mirrors it into a SQLite table of ProjectEntry rows. LoadRemoteData replaces the
 * in-memory state with the web service response and spreads it to language data, user data, the
 * project list cache and the module tab badge. SaveToCache writes the state back as a single row
 * per project, and LoadFromCache restores it from the row matching ProjectID. All zone lookups go
 * through GetAllZones, which flattens every layer and yields null until ZoneLayers has been
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Field.Services;
using Field.Service;
using Field.Views;
using Field.ModuleFileStore.Utilities;
using Common.Caching;
using Common.Models;
using Field.Models;
using Field.Utilities;


using SQLite;

namespace Field.Caching
{
    internal class ProjectConfigurationCache : AsyncProgramCacheBase
    {
        /// <summary>
        /// Fixed at construction; LoadFromCache looks up rows by this value, while SaveToCache keys
        /// rows by Project.ID.
        /// </summary>
        public int ProjectID { get; }
        public ProjectItem Project;
        public List<APP_ZoneLayer> ZoneLayers;
        public APP_PropertyWhitelist WhitelistedProperties;
        public string ProjectName;

        public string ProjectNameWithEndPoint
        {
            get
            {
                // The endpoint is appended in parentheses only when it is non-empty: "Site A" with
                // endpoint "test" gives "Site A (test)", and with no endpoint gives "Site A".
                var endPointPostfix = string.IsNullOrEmpty(UserData.EndPoint) ? "" : $" ({UserData.EndPoint})";

                return $"{ProjectName}{endPointPostfix}";
            }
        }

        public bool HasApproveFollowUp => true;

        public ProjectConfigurationCache(int projectID, ExtendedSQLiteConnection database) : base(database)
        {
            ProjectID = projectID;
            // Creates the ProjectEntry table so that later loads, saves and Clear have a table to
            // work on.
            CreateTableLocked<ProjectEntry>();
        }

        protected override async Task LoadRemoteData()
        {
            // Captured before Project is overwritten, so that MigrateOfflineFiles can receive both
            // the old and the new project.
            var previousProject = Project;

            // Get projectConfiguration from API
            var configuration = (await WS.FieldSlowCall.GetProjectConfigurationAsync()).Value;

            Project = configuration.Project;
            FieldLanguageUtilities.UpdateUserLanguageData(configuration.UseProjectLanguage, configuration.UserLanguageID, configuration.LanguageID, configuration.LanguageFile);
            // The null-conditional calls skip the project list update when either the user cache
            // or its list is absent.
            UserCache.Instance?.ProjectListCache?.Update(Project);
            ZoneLayers = configuration.ZoneLayers;
            WhitelistedProperties = configuration.WhitelistedProperties;
            UserCache.Instance?.ProjectListCache?.Update(false, true);
            var data = configuration.UserProfileData;
            // A null name part concatenates as an empty string, so FirstName "Ann" with LastName
            // null gives "Ann ".
            UserData.DisplayedName = data.FirstName + " " + data.LastName;
            UserData.PhoneNumber = data.Phone;
            ModulesTabbedPage.UpdateModuleTabBadge();

            // Runs last, after Project has been replaced by the fetched value.
            FileStoreUtilities.MigrateOfflineFiles(previousProject, Project);
        }

        /// <summary>
        /// Gets a zone by its ID
        /// </summary>
        /// <param name="zoneID">ID of the zone</param>
        public APP_Zone GetZone(int zoneID)
        {
            // Needs ZoneLayers to be loaded. It returns null when no zone has the ID and the first
            // match when several do.
            return GetAllZones().FirstOrDefault(zone => zone.ID == zoneID);
        }


        /// <summary>
        /// Gets a single zone by its name
        /// </summary>
        /// <param name="zoneName">The name of the zone to find</param>
        public APP_Zone GetZoneByName(string zoneName)
        {
            return GetAllZones().FirstOrDefault(zone => zone.Name == zoneName);
        }


        /// <summary>
        /// Gets all zone in all zone layers across all layers
        /// </summary>
        public IEnumerable<APP_Zone> GetAllZones()
        {
            // SelectMany is lazy and keeps zones from every layer, including zones with the same
            // name or ID in different layers.
            return ZoneLayers?.SelectMany(layer => layer.Zones);
        }


        /// <summary>
        /// Gets all zones that are on the currently selected BIM layers and volumes
        /// </summary>
        /// <returns>All zones on the current BIM model</returns>
        public IEnumerable<APP_Zone> GetZonesOnDrawing(BimSelection selection)
        {
            // ToList materialises the filtered zones at call time; the result is null when
            // ZoneLayers is not loaded.
            return GetAllZones()?.Where(zone => ZoneUtilities.ZoneIsOnDrawing(selection, zone))?.ToList();
        }


        /// <summary>
        /// Gets all zones with a given name (as well as the zone layer they belong to)
        /// </summary>
        /// <param name="zoneName">The name of the zones to find</param>
        public (IEnumerable<APP_Zone> zones, APP_ZoneLayer layer) GetZones(string zoneName)
        {
            // Zones are matched across all layers, but layer is only the first layer containing
            // that name. With "Z1" in layers 3 and 5, both zones are returned together with layer
            // 3.
            var zones = GetAllZones()?.Where(zone => zone.Name == zoneName) ?? new List<APP_Zone>();
            var layer = ZoneLayers?.FirstOrDefault(l => l.Zones.Any(z => z.Name == zoneName));

            return (zones, layer);
        }

        /// <summary>
        /// Gets a zone layer by its ID
        /// </summary>
        /// <param name="id">ID of the zone layer</param>
        public APP_ZoneLayer GetZoneLayer(int id)
        {
            return ZoneLayers?.FirstOrDefault(layer => layer.ID == id);
        }

        protected override async Task SaveToCache()
        {
            await Database.ExecuteAsync(db => {
                try
                {
                    // Nothing is written while no project is loaded.
                    if(Project == null) return;
                    // Deleting before inserting keeps at most one row per project ID.
                    db.Table<ProjectEntry>().Delete(x => x.ProjectID == Project.ID);
                    db.Insert(new ProjectEntry
                    {
                        Data = new ProjectEntryData
                        {
                            Project = Project,
                            ZoneLayers = ZoneLayers,
                            WhitelistedProperties = WhitelistedProperties
                        },
                        ProjectID = Project.ID
                    });
                }
                catch(Exception)
                {
                    // Any failure inside the write is swallowed, so a failed save is not reported
                    // to the caller.
                    return;
                }
            });
        }

        public override void Reset()
        {
            base.Reset();
            Project = null;
            ZoneLayers = null;
            WhitelistedProperties = null;
        }

        public override void Clear()
        {
            // Removes rows for every project, not just this one, then clears the in-memory state.
            Database.Execute(db => db.Table<ProjectEntry>().Delete(x => true));
            Reset();
        }

        protected override async Task<bool> LoadFromCache()
        {
            var entry = await GetEntry();

            // A missing row for ProjectID makes the load report failure.
            if(entry == null) return false;

            try
            {
                // Reading Data sits inside the try, so an exception while producing it also makes
                // the load report failure instead of propagating.
                var cache = entry.Data;
                Project = cache.Project;
                ZoneLayers = cache.ZoneLayers;
                WhitelistedProperties = cache.WhitelistedProperties;
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        private async Task<ProjectEntry> GetEntry()
        {
            return await Database.ExecuteAsync(db => db.Table<ProjectEntry>().FirstOrDefault(x => x.ProjectID == ProjectID));
        }
    }

    /// <summary>
    /// Payload stored in a ProjectEntry; SaveToCache fills Project, ZoneLayers and
    /// WhitelistedProperties.
    /// </summary>
    internal class ProjectEntryData
    {
        public ProjectItem Project { get; set; }
        public List<APP_ZoneLayer> ZoneLayers { get; set; }
        public APP_PropertyWhitelist WhitelistedProperties { get; set; }
        public UserProfileData UserProfileData { get; set; }
    }

    internal class ProjectEntry : CacheEntry<ProjectEntryData>
    {
        /// <summary>
        /// The column used to find and delete a project's row.
        /// </summary>
        public int ProjectID { get; set; }
    }
}
