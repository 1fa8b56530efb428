/*
 * Keeps one site's BIM data (the site, its buildings with levels, models, drawing hierarchy and
 * rooms, drawings added one by one, and drawing-to-upload mappings) in memory and in SQLite, along
 * with an EPSG grid file. GetBimData first requests site rights, then the site cache tag, and
 * refetches only when the tag, the loaded data or the requested rooms call for it, reusing
 * buildings whose own tag is unchanged. When the service raises AllCompleted, GotAllData installs
 * the new data, recomputes the construction type and lookup dictionaries, and stores the tag.
 * LoadFromCache and SaveToCache move the same data to and from the tables created in the
 * constructor. Every lookup reads the dictionaries that UpdateCacheDictionaries rebuilds, so they
 * must be rebuilt after Buildings or Drawings are replaced.
 */
using Common;
using Common.Caching;
using Common.DependencyServices;
using Calbedex.Shared.Util;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Field.Caching
{
    class BimCache : ProgramCacheBase
    {
        /// <summary>
        /// Site tag fetched during GetBimData. It becomes LatestCacheTag only in GotAllData, so a
        /// failed load keeps the old tag and the next load refetches.
        /// </summary>
        string currentCacheTag;
        /// <summary>
        /// Stored-value key for the GIS mapping tag of the EPSG grid, separate from the
        /// "LatestCacheTag" key.
        /// </summary>
        const string CacheTagKey = "EPSGGridCacheTag";
        /// <summary>
        /// Set by ReadEPSGGrid; stays null until grid bytes are downloaded or found on disk.
        /// </summary>
        public EPSGGrid EPSGGrid;

        public List<BIMProxy.DrawingHierarchyItem> DrawingHierarchy { get; private set; }
        public BIMProxy.ViewSite Site { get; private set; }
        public List<BuildingData> Buildings { get; private set; }
        List<DrawingFileMapping> DrawingFileMappings { get; set; }
        public string LatestCacheTag { get; protected set; }
        public ProjectConstructionType ConstructionType { get; private set; }

        /// <summary>
        /// Drawings added through AddDrawing, kept apart from those reached through buildings and
        /// persisted in the DrawingEntry table.
        /// </summary>
        public List<BIMProxy.ViewDrawing> Drawings { get; private set; } = new List<BIMProxy.ViewDrawing>();

        /// <summary>
        /// Both maps point from a drawing's external ID or numeric ID to its building's BaseID.
        /// They are built only from each building's GetBimDrawings.
        /// </summary>
        Dictionary<string, int> DrawingExternalIDBuildingBaseIDDictionary { get; set; } = new Dictionary<string, int>();
        Dictionary<int, int> DrawingIDBuildingBaseIDDictionary { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Filled from each building's GetDrawings and then from Drawings, so an entry in Drawings
        /// overwrites a building drawing with the same key.
        /// </summary>
        Dictionary<int, BIMProxy.ViewDrawing> DrawingIDDrawingDictionary { get; set; } = new Dictionary<int, BIMProxy.ViewDrawing>();
        Dictionary<string, BIMProxy.ViewDrawing> DrawingExternalIDDrawingDictionary { get; set; } = new Dictionary<string, BIMProxy.ViewDrawing>();

        /// <summary>
        /// Built with ToDictionary, so each mapping's DrawingID must be unique or the rebuild
        /// throws.
        /// </summary>
        Dictionary<int, int> DrawingIDToUploadIDDictionary { get; set; } = new Dictionary<int, int>();

        public BimCache(ExtendedSQLiteConnection database) : base(database) {
            CreateTableLocked<BuildingDataEntry>();
            CreateTableLocked<SiteEntry>();
            CreateTableLocked<DrawingEntry>();
            CreateTableLocked<DrawingFileMappingEntry>();
        }

        /// <summary>
        /// Non-positive IDs give null. Memory is checked first. The service is called only when the
        /// drawing is missing, getFromService is set and the internet is available, and it is
        /// passed the drawing's building BaseID, which is null if the ID is unmapped. A fetched
        /// drawing goes through AddDrawing, so it is also persisted.
        /// </summary>
        public async System.Threading.Tasks.Task<BIMProxy.ViewDrawing> GetDrawing(int drawingID, bool getFromService = false) {
            if (drawingID <= 0) {
                return null;
            }
            DrawingIDDrawingDictionary.TryGetValue(drawingID, out var drawing);
            int? buildingBaseID = this.GetBuildingDataByDrawingID(drawingID)?.Building?.ID;
            if (drawing == null && getFromService && DependencyServiceFactory.AppUtils.IsInternetAvailable()) {
                drawing = await WS.Bim.DrawingGetAsync(drawingID, buildingBaseID);
                this.AddDrawing(drawing);
            }
            return drawing;
        }

        /// <summary>
        /// Memory-only lookup; unlike the numeric overload it never falls back to the service.
        /// </summary>
        public BIMProxy.ViewDrawing GetDrawing(string drawingExternalID) {
            if (string.IsNullOrEmpty(drawingExternalID)) {
                return null;
            }
            DrawingExternalIDDrawingDictionary.TryGetValue(drawingExternalID, out var drawing);
            return drawing;
        }

        /// <summary>
        /// Gives the first drawing, in the order GetDrawings returns them, whose LevelExternalID
        /// matches. A null building ID, a blank level ID or an unknown building gives null.
        /// </summary>
        public BIMProxy.ViewDrawing GetLatestMatchingDrawing(int? buildingBaseID, string levelExternalID) {
            if (buildingBaseID == null || string.IsNullOrWhiteSpace(levelExternalID)) {
                return null;
            }
            List<BIMProxy.ViewDrawing> drawings = this.GetBuildingData(buildingBaseID.Value)?.GetDrawings();
            if (drawings == null) {
                return null;
            }
            return drawings.FirstOrDefault(d => d.LevelExternalID == levelExternalID);
        }

        /// <summary>
        /// Removing by ExternalID from the list and by ID from the map first makes a re-add replace
        /// the entry rather than duplicate it.
        /// </summary>
        public void AddDrawing(BIMProxy.ViewDrawing drawing) {
            this.Drawings.RemoveAll(x => x.ExternalID == drawing.ExternalID);
            this.DrawingIDDrawingDictionary.Remove(drawing.ID);

            this.Drawings.Add(drawing);
            this.DrawingIDDrawingDictionary[drawing.ID] = drawing;
            this.DrawingExternalIDDrawingDictionary[drawing.ExternalID] = drawing;

            // Deletes any row with the same DrawingID before inserting, so the table holds one row
            // per drawing ID.
            Database.Execute(db => {
                var dbItem = db.Table<DrawingEntry>().FirstOrDefault(d => d.DrawingID == drawing.ID);
                if (dbItem != null) {
                    db.Delete(dbItem);
                }
                db.Insert(new DrawingEntry { DrawingID = drawing.ID, Data = drawing });
            });
        }

        /// <summary>
        /// Null means unusable input or no buildings. An empty list means the building or the ID
        /// was not found. The recursive search builds the path leaf-first, e.g. [match, parent,
        /// root]; reversing gives [root, parent, match], and dropping index 0 leaves [parent,
        /// match]. A match at the top level therefore yields an empty list.
        /// </summary>
        public List<BIMProxy.DrawingHierarchyItem> GetDrawingPath(int buildingBaseID, string prefixedID) {
            if (this.Buildings == null || this.Buildings.Any() == false || string.IsNullOrEmpty(prefixedID) || buildingBaseID <= 0) {
                return null;
            }

            var building = this.GetBuildingData(buildingBaseID);
            var path = new List<BIMProxy.DrawingHierarchyItem>();
            if (building == null) {
                return path;
            }

            GetDrawingPath(building.DrawingHierarchy, path, prefixedID);
            if (path.Count > 0) {
                path.Reverse();
                path.RemoveAt(0);
            }

            return path;
        }

        /// <summary>
        /// Depth-first search that stops at the first match in sibling order, appending the match
        /// and then each ancestor as the recursion unwinds.
        /// </summary>
        private bool GetDrawingPath(List<BIMProxy.DrawingHierarchyItem> tree, List<BIMProxy.DrawingHierarchyItem> path, string prefixedID) {
            if (tree == null) {
                return false;
            }
            foreach (var item in tree) {
                if (BimDrawing.GetPrefixedID(item) == prefixedID) {
                    path.Add(item);
                    return true;
                }
                else if (item.Children != null && item.Children.Any() && GetDrawingPath(item.Children, path, prefixedID)) {
                    path.Add(item);
                    return true;
                }
            }
            return false;
        }

        protected override void LoadRemoteData() {
            this.GetBimData();
        }

        /// <summary>
        /// includeRoomsForBuildingBaseIDs names the buildings whose rooms should be fetched. Any
        /// such building without rooms for all levels forces a full refresh.
        /// </summary>
        public void GetBimData(List<int> includeRoomsForBuildingBaseIDs = null) {
            this.LatestCacheTag = this.LoadValue<string>("LatestCacheTag");

            var service = WS.Bim;

            // These locals are captured by reference, so the AllCompleted lambda sees whatever the
            // cache-tag callback later assigns to them. If no refresh happens, updatedBuildings
            // stays null.
            var updatedBuildings = default(List<BuildingData>);
            var updatedSite = default(BIMProxy.ViewSite);
            var updatedFileDrawingMapping = default(List<DrawingFileMapping>);
            var shouldUpdateRooms = false;
            // Hooked up before any request starts, so completion of all requests routes to
            // GotAllData.
            service.AllCompleted = (a, b) => GotAllData(updatedBuildings, updatedSite, updatedFileDrawingMapping);

            service.BeginSiteRightsGet(LoadRemoteFailed, siteRight => {
                if (siteRight == null) {
                    throw new Exception("No site rights");
                }

                // Runs synchronously inside the site-rights callback, before the cache tag is
                // requested.
                GetEPSGGrid(siteRight.SiteID);

                service.BeginCacheTagGet2(siteRight.SiteID, null, LoadRemoteFailed, cacheTag => {
                    if (includeRoomsForBuildingBaseIDs != null && this.Buildings != null) {
                        // `!= true` also counts a building that is not cached. For example, with
                        // the list [5] and no building 5, null != true gives true.
                        shouldUpdateRooms = includeRoomsForBuildingBaseIDs.Any(b => this.GetBuildingData(b)?.HasRoomsForAllLevels != true);
                    }
                    // Refreshes on an empty or changed tag, no stored tag, no buildings, or
                    // missing rooms. Otherwise it reports completion without changes.
                    if (string.IsNullOrEmpty(cacheTag) || this.LatestCacheTag == null || cacheTag != this.LatestCacheTag || this.Buildings == null || !this.Buildings.Any() || shouldUpdateRooms) {
                        currentCacheTag = cacheTag;
                        updatedBuildings = new List<BuildingData>();
                        try {
                            updatedSite = service.SiteGet(siteRight.SiteID);
                            // .Result blocks this callback until the mapping request finishes.
                            updatedFileDrawingMapping = WS.Field.FileStoreGetDrawingFileMappingsAsync(null).Result.Value;
                            var _buildings = service.BuildingGetForSite(updatedSite.ID, true);
                            var _transforms = service.BuildingTransformGetForSite(updatedSite.ID);
                            foreach (var building in _buildings) {
                                var oldBuilding = this.GetBuildingData(building.BaseID);
                                var buildingCacheTag = service.CacheTagGet2(siteRight.SiteID, building.BaseID);
                                // An old building is reused only when its per-building tag matches
                                // and its rooms were not requested. Its Transform is still
                                // refreshed from the new transform list.
                                if (oldBuilding != null && buildingCacheTag != null && oldBuilding.LatestCacheTag == buildingCacheTag && includeRoomsForBuildingBaseIDs?.Contains(building.BaseID) != true) {
                                    lock (updatedBuildings) {
                                        oldBuilding.Transform = _transforms.FirstOrDefault(t => building.BuildingTransformID == t.ID);
                                        updatedBuildings.Add(oldBuilding);
                                    }
                                    continue;
                                }
                                var buildingModel = new BuildingData {
                                    Building = building,
                                    Rooms = includeRoomsForBuildingBaseIDs?.Contains(building.BaseID) == true ? null : oldBuilding?.Rooms,
                                    Transform = _transforms.FirstOrDefault(t => building.BuildingTransformID == t.ID),
                                    LatestCacheTag = buildingCacheTag
                                };
                                lock (updatedBuildings) {
                                    updatedBuildings.Add(buildingModel);
                                }
                                buildingModel.Levels = service.LevelGetForBuilding(building.ID, true);
                                if (includeRoomsForBuildingBaseIDs?.Contains(building.BaseID) == true) {
                                    foreach (var level in buildingModel.Levels ?? new List<BIMProxy.ViewLevel>()) {
                                        if (level.CanContainRooms()) {
                                            // Room requests finish asynchronously. Each callback
                                            // locks buildingModel so the list is created once and
                                            // entries are added one at a time.
                                            service.BeginRoomGetForLevel(level.ID, LoadRemoteFailed, rr => {
                                                lock (buildingModel) {
                                                    if (buildingModel.Rooms == null) {
                                                        buildingModel.Rooms = new List<RoomData>();
                                                    }
                                                    lock (buildingModel.Rooms) {
                                                        buildingModel.Rooms.Add(new RoomData { LevelID = level.ID, Rooms = rr.Rooms, Room2Site = rr.Room2Site });
                                                    }
                                                }
                                            });
                                        }
                                    }
                                    // Set once the room requests have been started, not when they
                                    // complete.
                                    buildingModel.HasRoomsForAllLevels = true;
                                }
                                buildingModel.Models = service.BuildingModelGetForBuilding(building.ID, false);
                                buildingModel.DrawingHierarchy = service.DrawingHierarchyGet(updatedSite.ID, building.BaseID);
                            }
                        }
                        catch (Exception x) {
                            // Any failure in the synchronous calls goes to LoadRemoteFailed,
                            // leaving updatedBuildings partly filled.
                            LoadRemoteFailed(x, null);
                        }
                    }
                    else {
                        FinishedUpdating(false);
                    }
                });
            });
        }

        private void GotAllData(List<BuildingData> updatedBuildings, BIMProxy.ViewSite site, List<DrawingFileMapping> updatedFileDrawingMapping) {
            // The no-change path leaves updatedBuildings null, and a failed update sets
            // UpdateFailed. Either case leaves the current data untouched.
            if (UpdateFailed || updatedBuildings == null) { return; }
            this.Site = site;
            LuceneElementBase.IsMetric = site.IsMetric;
            LuceneElementBase.BimIDProperty = site.ElementIDProperty;
            DrawingFileMappings = updatedFileDrawingMapping ?? new List<DrawingFileMapping>();
            // Sorted by the numeric construction type, then by lowercased name passed through
            // Pad10.
            this.Buildings = updatedBuildings.OrderBy(b => (int)b.Building.ConstructionType).ThenBy(x => x.Building.Name.ToLower().Pad10()).ToList();
            UpdateConstructionType();
            UpdateCacheDictionaries();
            // The tag is stored only after the new data and dictionaries are in place.
            this.LatestCacheTag = this.currentCacheTag;
            this.SaveValue("LatestCacheTag", this.LatestCacheTag);
            FinishedUpdating(true);
        }

        /// <summary>
        /// Wipes all four tables and rewrites them from memory, so the database mirrors the current
        /// state.
        /// </summary>
        protected override void SaveToCache() {
            Database.Execute(db => {
                db.DeleteAll<BuildingDataEntry>();
                db.DeleteAll<SiteEntry>();
                db.DeleteAll<DrawingEntry>();
                db.DeleteAll<DrawingFileMappingEntry>();
                db.InsertAll(this.Buildings.Select(x => new BuildingDataEntry { Data = x }), runInTransaction: true);
                db.InsertAll(this.Drawings?.Select(x => new DrawingEntry { DrawingID = x.ID, Data =  x}), runInTransaction: true);
                db.Insert(new SiteEntry { Data = this.Site });
                db.InsertAll(this.DrawingFileMappings.Select(x => new DrawingFileMappingEntry { Data = x }), runInTransaction: true);
            });
        }

        /// <summary>
        /// Returns true only if a site row was stored. The dictionaries are rebuilt and the EPSG
        /// grid is reread from its file, because neither is stored in the tables.
        /// </summary>
        protected override bool LoadFromCache() {
            Database.Execute(db => {
                this.Buildings = db.Table<BuildingDataEntry>().Select(x => x.Data).ToList();
                this.Drawings = db.Table<DrawingEntry>().Select(x => x.Data).ToList();
                this.Site = db.Table<SiteEntry>().FirstOrDefault()?.Data;
                this.DrawingFileMappings = db.Table<DrawingFileMappingEntry>().Select(x => x.Data).ToList();
            });

            if (Site != null) {
                LuceneElementBase.IsMetric = Site.IsMetric;
                LuceneElementBase.BimIDProperty = Site.ElementIDProperty;
            }

            UpdateConstructionType();
            UpdateCacheDictionaries();
            ReadEPSGGrid();
            return Site != null;
        }

        /// <summary>
        /// Blanking the GIS tag means GetEPSGGrid's next run with a non-blank service tag downloads
        /// the grid again.
        /// </summary>
        public override void Reset() {
            base.Reset();
            this.Buildings.Clear();
            this.Drawings.Clear();
            this.Site = null;
            this.DrawingFileMappings.Clear();
            UpdateConstructionType();
            UpdateCacheDictionaries();
            this.SaveValue(CacheTagKey, "");
        }

        /// <summary>
        /// Empties the tables, then clears memory through Reset.
        /// </summary>
        public override void Clear() {
            Database.Execute(db => {
                db.DeleteAll<BuildingDataEntry>();
                db.DeleteAll<SiteEntry>();
                db.DeleteAll<DrawingEntry>();
                db.DeleteAll<DrawingFileMappingEntry>();
            });
            this.Reset();
        }

        /// <summary>
        /// Rewrites only the building table while holding BuildingData.RoomLock.
        /// </summary>
        public void SaveBuildingsToCache() {
            lock (BuildingData.RoomLock) {
                Database.Execute(db => {
                    db.DeleteAll<BuildingDataEntry>();
                    db.InsertAll(this.Buildings.Select(x => new BuildingDataEntry { Data = x }), runInTransaction: true);
                });
            }
        }

        /// <summary>
        /// Null while no site is loaded. Otherwise true only if some building has BIM drawings;
        /// drawings from AddDrawing do not count.
        /// </summary>
        public bool? HasDrawings => this.Site == null ? (bool?)null : DrawingExternalIDBuildingBaseIDDictionary.Any();

        /// <summary>
        /// Resolves the building BaseID through the external-ID map, then scans Buildings for it.
        /// </summary>
        public BuildingData GetBuildingData(BIMProxy.ViewDrawing drawing) {
            if (string.IsNullOrWhiteSpace(drawing?.ExternalID)) {
                return null;
            }
            if (DrawingExternalIDBuildingBaseIDDictionary.TryGetValue(drawing.ExternalID, out var baseID)) {
                return this.Buildings.FirstOrDefault(b => b.Building.BaseID == baseID);
            }
            return null;
        }
        public BuildingData GetBuildingDataByDrawingID(int drawingID) {
            if (drawingID <= 0) {
                return null;
            }
            if (DrawingIDBuildingBaseIDDictionary.TryGetValue(drawingID, out var baseID)) {
                return this.Buildings.FirstOrDefault(b => b.Building.BaseID == baseID);
            }
            return null;
        }

        /// <summary>
        /// Null when Buildings is null or no building has that BaseID.
        /// </summary>
        public BuildingData GetBuildingData(int buildingBaseID) {
            return this.Buildings?.FirstOrDefault(x => x.Building.BaseID == buildingBaseID);
        }

        public int? GetUploadID(int drawingID) {
            if (DrawingIDToUploadIDDictionary.ContainsKey(drawingID)) {
                return DrawingIDToUploadIDDictionary[drawingID];
            }
            return null;
        }

        /// <summary>
        /// Each map is built in a local and assigned when complete, replacing the previous instance
        /// rather than modifying it.
        /// </summary>
        void UpdateCacheDictionaries() {
            var _d = new Dictionary<string, int>();
            var _drawingIDToBuildingDict = new Dictionary<int, int>();
            foreach (var building in this.Buildings ?? new List<BuildingData>()) {
                foreach (var drawing in building.GetBimDrawings()) {
                    _d[drawing.ExternalID] = building.Building.BaseID;
                    _drawingIDToBuildingDict[drawing.ID] = building.Building.BaseID;
                }
            }
            DrawingExternalIDBuildingBaseIDDictionary = _d;
            DrawingIDBuildingBaseIDDictionary = _drawingIDToBuildingDict;

            var _drawingIdDict = new Dictionary<int, BIMProxy.ViewDrawing>();
            var _drawingExternalIdDict = new Dictionary<string, BIMProxy.ViewDrawing>();
            foreach (var blgData in this.Buildings ?? new List<BuildingData>()) {
                foreach (var drawing in blgData.GetDrawings()) {
                    _drawingExternalIdDict[drawing.ExternalID] = drawing;
                    _drawingIdDict[drawing.ID] = drawing;
                }
            }
            foreach (var drawing in this.Drawings ?? new List<BIMProxy.ViewDrawing>()) {
                _drawingExternalIdDict[drawing.ExternalID] = drawing;
                _drawingIdDict[drawing.ID] = drawing;
            }
            DrawingExternalIDDrawingDictionary = _drawingExternalIdDict;
            DrawingIDDrawingDictionary = _drawingIdDict;

            var _drawingHierarchy = new List<BIMProxy.DrawingHierarchyItem>();
            foreach (var building in this.Buildings ?? new List<BuildingData>()) {
                // Only the first root of each building's hierarchy goes into the combined
                // DrawingHierarchy.
                var _hierarchy = building.DrawingHierarchy?.FirstOrDefault();
                if (_hierarchy != null) {
                    _drawingHierarchy.Add(_hierarchy);
                }
            }
            DrawingHierarchy = _drawingHierarchy;

            // Null when DrawingFileMappings is null.
            DrawingIDToUploadIDDictionary = DrawingFileMappings?.ToDictionary(m => m.DrawingID, m => m.UploadID);
        }

        /// <summary>
        /// Null Buildings gives OnlyBuildings. A list with both types gives Both, e.g. [Building,
        /// Infrastructure]. An empty list, or one with neither type, leaves ConstructionType as it
        /// was.
        /// </summary>
        void UpdateConstructionType() {
            if (Buildings == null) {
                ConstructionType = ProjectConstructionType.OnlyBuildings;
                return;
            }
            var hasBuildings = false;
            var hasInfrastructure = false;
            foreach (var x in Buildings) {
                if (hasBuildings && hasInfrastructure) {
                    ConstructionType = ProjectConstructionType.Both;
                    return;
                }
                if (x.Building.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.Building) {
                    hasBuildings = true;
                }
                else if (x.Building.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.Infrastructure) {
                    hasInfrastructure = true;
                }
            }
            if (hasBuildings && hasInfrastructure) {
                ConstructionType = ProjectConstructionType.Both;
                return;
            }
            if (hasBuildings) {
                ConstructionType = ProjectConstructionType.OnlyBuildings;
                return;
            }
            if (hasInfrastructure) {
                ConstructionType = ProjectConstructionType.OnlyInfrastructure;
                return;
            }
        }

        /// <summary>
        /// Downloads the grid only when the service's GIS mapping tag is non-blank and differs from
        /// the stored one. The new tag is saved even when no bytes arrive.
        /// </summary>
        void GetEPSGGrid(int siteID) {
            string tag = this.LoadValue<string>(CacheTagKey);
            string newTag = WS.Bim.CacheTagGISMappingGet(siteID);
            if (string.IsNullOrWhiteSpace(newTag) || newTag == tag) {
                return;
            }

            byte[] gridFile = WS.Field.GetEPSGGrid().Value;
            IFileSystem fs = DependencyServiceFactory.FileSystem;
            (string path, string file) = DrawingUtilities.GetLocalEPSGPath();

            if (!fs.DirectoryExists(path)) {
                fs.CreateDirectory(path);
            }

            if (gridFile != null) {
                fs.WriteAllBytes(file, gridFile);
            }

            this.SaveValue(CacheTagKey, newTag);
            // With null bytes, ReadEPSGGrid falls back to any grid file already on disk.
            this.ReadEPSGGrid(gridFile);
        }

        /// <summary>
        /// Parses the given bytes, or else the local grid file if one exists. With neither,
        /// EPSGGrid keeps its previous value.
        /// </summary>
        void ReadEPSGGrid(byte[] bytes = null) {
            IFileSystem fs = DependencyServiceFactory.FileSystem;
            (_, string file) = DrawingUtilities.GetLocalEPSGPath();
            if (bytes == null && fs.FileExists(file)) {
                bytes = fs.ReadAllBytes(file);
            }

            if (bytes != null) {
                this.EPSGGrid = GisTransformHelper.ReadGridFile(bytes);
            }
        }

        class BuildingDataEntry : CacheEntry<BuildingData> { }
        class SiteEntry : CacheEntry<BIMProxy.ViewSite> { }
        /// <summary>
        /// The extra DrawingID column lets AddDrawing find and replace a drawing's existing row.
        /// </summary>
        class DrawingEntry : CacheEntry<BIMProxy.ViewDrawing> {
            public int DrawingID { get; set; }
        }
        class DrawingFileMappingEntry : CacheEntry<DrawingFileMapping> { }
    }
}
