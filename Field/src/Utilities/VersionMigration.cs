/*
 * Runs at startup to bring stored data in line with the installed app version. Run captures login
 * details first. When the stored version differs from the running one, or deletion is forced, Run
 * may wipe the project and user databases and cached language files, removes cache layouts left by
 * earlier releases, rewrites stored model paths on iOS and converts notification settings. It then
 * records the current version. The returned flag says whether databases were wiped, and
 * MigrationData carries the login details read before any wipe. Other entry points clear every
 * cache when the user asks for it through an iOS setting, and delete database files by name
 * suffix.
 */
using Common;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Views;
using Realms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace Field.Utilities
{
    class VersionMigration
    {
        private const string PROJECT_CACHE_POSTFIX = "Project";
        private const string USER_CACHE_POSTFIX = "User";
        private const string CLEAR_CACHE_KEY = "clear_cache_settings_bundle";

        public static (bool Migrate, MigrationData migrationData) Run(bool forceDeleteCaches = false)
        {
            #region Store data to act upon after migration
            
            // This is read before any cache deletion, so the returned endpoint, auth and project
            // ID stay intact even after the databases are wiped.
            MigrationData migrationData = new MigrationData()
            {
                FieldEndPoint = UserData.EndPoint,
                Auth = UserData.Auth,
                ProjectID = UserData.ProjectID,
            };

            bool deleteCache = false;

            string currentVersion = VersionCheckBase.VersionNumber;
            string savedVersion = AppData.VersionNumber;
            var currentVersionCode = DependencyService.Get<IAppUtils>().GetAppVersionCode();
            var savedVersionCode = AppData.VersionCode;

            // Forcing also enters the block when the version is unchanged, and then the databases
            // are always wiped.
            if (savedVersion != currentVersion || forceDeleteCaches)
            {
                // Resetting the flag lets the outdated OS warning appear again after an update.
                AppUtils.HasShownOutdatedOSWarning = false;
                Analytics.TrackEvent("App", "Version updated", savedVersion + " -> " + currentVersion);
                try
                {
                    if (ShouldDeleteCache(savedVersion, currentVersion) || forceDeleteCaches)
                    {
                        ClearCaches();
                        deleteCache = true;
                    }

                    DeleteOldCache();
                    UpdateBuildingPathInModelsFileiOS();
                    // Skipped when an empty version string was stored.
                    if(savedVersion != string.Empty)
                    {
                        ConvertNotificationSettings();
                    }
                }
                catch (Exception ex)
                {
                    // If one step throws, the steps after it are skipped, but the version below is
                    // still saved, so this migration is not attempted again on the next launch.
                    CalbedexUtil.ReportError(ex);
                }
            }

            #endregion

            #region save updated data

            // This is saved on every run, so the next launch with the same version skips the
            // migration block.
            AppData.VersionNumber = currentVersion;
            AppData.VersionCode = currentVersionCode;
            AppData.SaveSettings();

            #endregion

            return (deleteCache, migrationData);
        }

        /// <summary>
        /// Null is treated as empty, and an empty saved version always means deleting. Unparseable
        /// versions never cause deletion. Otherwise the cache is deleted when the major or minor
        /// part rises: 1.4 to 2.0 or to 1.5 deletes it, while 1.4.2 to 1.4.9 does not. A one-part
        /// string such as "3" fails System.Version parsing, so it gives false.
        /// </summary>
        private static bool ShouldDeleteCache(string savedVersion, string currentVersion)
        {
            savedVersion = savedVersion ?? "";
            currentVersion = currentVersion ?? "";

            if (savedVersion == currentVersion)
                return false;

            if (savedVersion == "")
                return true;

            Version oldVersion;
            Version newVersion;
            try
            {
                if(!Version.TryParse(savedVersion, out oldVersion) || !Version.TryParse(currentVersion, out newVersion))
                {
                    return false;
                }
                else
                {
                    return oldVersion.Major < newVersion.Major || oldVersion.Minor < newVersion.Minor;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every file in the root folder whose name, without its extension, ends with one
        /// of the given suffixes. For example, "42_Project.realm" matches "Project". On iOS the
        /// search moves to the Library folder beside the root. No suffixes means nothing is
        /// deleted.
        /// </summary>
        public static void DeleteCaches(params string[] databases)
        {
            var fileSystem = DependencyService.Get<IFileSystem>();
            var folder = fileSystem.RootFolderPath;

            if (Device.RuntimePlatform == Device.iOS)
                folder = Path.Combine(folder, "..", "Library");

            var files = fileSystem.GetDirectoryFiles(folder, false);
            foreach (var file in files)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if(Array.Exists(databases, db => name.EndsWith(db)))
                {
                    fileSystem.DeleteFile(file);
                }
            }
        }

        public static void ClearOfflineCacheIfRequestedByUseriOS()
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            // Acts only when the user has turned on the clear-cache setting.
            if (!DependencyServiceFactory.AppSettings.GetBool(CLEAR_CACHE_KEY))
                return;

            try
            {
                // The app logs out before its databases and cache folders are removed.
                ModulesTabbedPage.LogOut();
                DeleteCaches(PROJECT_CACHE_POSTFIX, USER_CACHE_POSTFIX);
                Directory.Delete(DependencyServiceFactory.FileSystem.PersistentCacheFolderPath, true);
                Directory.Delete(DependencyServiceFactory.FileSystem.CacheFolderPath, true);
            }
            catch (Exception)
            {
                // no need to report this error, it has happened a couple of times by user clicking check box too often
            }
            // The setting is reset even if deletion threw, so each request is acted on once.
            DependencyServiceFactory.AppSettings.SetBool(CLEAR_CACHE_KEY, false);
        }

        /// <summary>
        /// Collects legacy locations under the cache folder: the b3d, DataCache and TileCache
        /// folders, per-project tile folders, and the database files and folders. It deletes the
        /// files first and the directories after. Each deletion has its own try, so one failure is
        /// reported and the rest still run. It does nothing when the cache folder is missing.
        /// </summary>
        private static void DeleteOldCache()
        {
            try
            {
                List<string> oldCachePaths = new List<string>();
                List<string> oldRealmFilePaths = new List<string>();

                IFileSystem fs = DependencyServiceFactory.FileSystem;
                if (!fs.DirectoryExists(fs.CacheFolderPath))
                {
                    return;
                }

                var oldB3dFolderPath = Path.Combine(fs.CacheFolderPath, "b3d");
                var oldDataCachePath = Path.Combine(fs.CacheFolderPath, "DataCache");
                var oldTileCachePath = Path.Combine(fs.CacheFolderPath, "TileCache");

                var oldTilePaths = GetTilesPaths();
                (var oldRealmPaths, var oldRealmFolderPaths) = GetRealmPaths();

                oldCachePaths.Add(oldB3dFolderPath);
                oldCachePaths.Add(oldDataCachePath);
                oldCachePaths.Add(oldTileCachePath);
                oldCachePaths.AddRange(oldTilePaths);

                oldCachePaths.AddRange(oldRealmFolderPaths);
                oldRealmFilePaths.AddRange(oldRealmPaths);

                foreach (var filePath in oldRealmFilePaths)
                {
                    try
                    {
                        if(fs.FileExists(filePath))
                        {
                            fs.DeleteFile(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "FilePath: " + filePath);
                    }
                }

                foreach (var directoryPath in oldCachePaths)
                {
                    try
                    {
                        if (fs.DirectoryExists(directoryPath))
                        {
                            fs.DeleteDirectory(directoryPath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "DirectoryPath: " + directoryPath);
                    }
                }
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, "Migration: DeleteOldCache failed");
            }
        }

        /// <summary>
        /// Returns each direct subfolder of the cache folder that holds a "Tiles" folder. Any error
        /// leaves that folder out, or returns an empty list if listing the cache folder fails.
        /// </summary>
        private static List<string> GetTilesPaths()
        {
            IFileSystem fs = DependencyServiceFactory.FileSystem;
            List<string> oldTilePaths = new List<string>();
            try
            {
                // In the old cache, tile caching happened between {devicecache}/{projectID}
                // This piece of code finds all these paths.
                oldTilePaths = Directory.GetDirectories(fs.CacheFolderPath)
                    .Where(subDirPath =>
                    {
                        try
                        {
                            return Directory.Exists(Path.Combine(subDirPath, "Tiles"));
                        }
                        catch
                        {

                        }
                        return false;
                    })
                    .ToList();
            }
            catch (Exception)
            {
                
            }
            return oldTilePaths;
        }

        private static (List<string> oldRealmPaths, List<string> oldRealmFolderPaths) GetRealmPaths()
        {
            IFileSystem fs = DependencyServiceFactory.FileSystem;
            List<string> oldRealmPaths = new List<string>();
            List<string> oldRealmFolderPaths = new List<string>();
            try
            {
                // Each file ending in "_Project" marks one project's database.
                var projectsWithCaching = fs.GetDirectoryFiles(fs.CacheFolderPath, false).Where(x => x.EndsWith("_Project")); // retrieves all downloaded projectIDs!

                foreach (var projectFilePath in projectsWithCaching)
                {
                    var realmDbFileName = Path.GetFileName(projectFilePath);

                    if (!string.IsNullOrWhiteSpace(realmDbFileName))
                    {
                        // The match uses a substring anywhere in the path, so for "42_Project"
                        // this collects the file itself and siblings such as "42_Project.lock" or
                        // a "42_Project.management" folder.
                        var currentRealmPaths = fs.GetDirectoryFiles(fs.CacheFolderPath, false).Where(x => x.Contains(realmDbFileName));
                        var currentRealmFolderPaths = fs.GetDirectories(fs.CacheFolderPath).Where(x => x.Contains(realmDbFileName));

                        oldRealmPaths.AddRange(currentRealmPaths);
                        oldRealmFolderPaths.AddRange(currentRealmFolderPaths);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return (oldRealmPaths, oldRealmFolderPaths);
        }

        /// <summary>
        /// Run continues without waiting for the permission check. The setting can only be switched
        /// on here, never off.
        /// </summary>
        private static async void ConvertNotificationSettings()
        {
            if (await PermissionUtil.CheckPermission(Permission.Notifications))
            {
                FieldPushNotifications.NotificationsEnabled = true;
            }
        }

        /// <summary>
        /// On iOS, for each folder under the persistent b3d folder, rewrites models.xml so that
        /// stored paths point at the current persistent cache folder. The old prefix is the text
        /// after ElementsDirName= and its opening quote, up to the first "/b3d/". For example,
        /// ElementsDirName="/old/Library/b3d/..." gives "/old/Library", and every occurrence of it
        /// is replaced with the current path.
        /// </summary>
        private static void UpdateBuildingPathInModelsFileiOS()
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            var fileSystem = DependencyServiceFactory.FileSystem;
            var b3dPath = Path.Combine(fileSystem.PersistentCacheFolderPath, "b3d");

            if (!fileSystem.DirectoryExists(b3dPath))
                return;

            foreach (var b3dFolderPath in fileSystem.GetDirectories(b3dPath))
            {
                var modelsPath = Path.Combine(b3dFolderPath, "models.xml");

                if(fileSystem.FileExists(modelsPath))
                {
                    var models = fileSystem.ReadAllText(modelsPath);
                    var elementDirNameIndex = models.IndexOf("/b3d/", StringComparison.InvariantCulture);
                    if(elementDirNameIndex != -1)
                    {
                        var elementsDirNameLabel = "ElementsDirName=";
                        var oldPrefixIndex = models.IndexOf(elementsDirNameLabel, StringComparison.InvariantCulture) + elementsDirNameLabel.Length + 1;
                        var oldPrefix = models.Substring(oldPrefixIndex, elementDirNameIndex - oldPrefixIndex);
                        models = models.Replace(oldPrefix, fileSystem.PersistentCacheFolderPath);
                        fileSystem.WriteAllText(modelsPath, models);
                    }
                }
            }
        }

        // Clearing the database when the schema changes, is technically unsafe, but not a problem except for when developing, as long as users don't put off application updates for years
        public static void ClearCaches()
        {
            // Removes the project and user database files first, then the cached language files.
            DeleteCaches(PROJECT_CACHE_POSTFIX, USER_CACHE_POSTFIX);
            Language.ClearCachedLanguageFiles();
        }
    }

    /// <summary>
    /// Holds the login details that Run captured before it touched any cache.
    /// </summary>
    public class MigrationData
    {
        public string FieldEndPoint;
        public string Auth;
        public int ProjectID;
        /// <summary>
        /// Requires a non-blank auth value and a positive project ID; the endpoint is not checked.
        /// A project ID of 0 gives false.
        /// </summary>
        public bool CanMigrate { get { return !string.IsNullOrWhiteSpace(Auth) && ProjectID > 0; } }
    }
}
