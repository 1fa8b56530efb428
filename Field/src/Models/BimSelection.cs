/*
 * Resolves and holds a location picked in the building model: a building, a drawing or level
 * within it, a point on that drawing, and an optional element, room or grid cell. Factory methods
 * build a selection from saved project settings, posted or viewed locations, a drawing, a level or
 * a building ID. Each of them goes through the private constructor into Update, which looks up the
 * building, drawing and level in the project cache and wraps the drawing or level in a BimDrawing.
 * BimDrawing's Drawing2SiteMapping supplies the 2D/3D mapping that measuring, grid-cell naming and
 * the location text rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BIMProxy;
using Common.Models;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Calbedex.Shared.Util;
using Field.Caching;
using Field.Service;
using Field.Utilities;
using Xamarin.Forms;
using BimServer.Rendering;
using BimServer.Shared;
using Common.Utilities.Snapping;

namespace Field.Models
{
    /// <summary>
    /// Adds the cached building data, the BimDrawing wrapper and the display and measuring helpers
    /// to the shared selection state of the base class.
    /// </summary>
    public class BimSelection : BimSelectionBase
    {
        public BimDrawing BimDrawing { get; set; }

        public BuildingData BuildingData { get; set; }

        public override ViewBuilding Building { get => BuildingData?.Building; }

        public override Mapping2D3D Mapping { get => this.BimDrawing?.Drawing2SiteMapping; }

        /// <summary>
        /// A selection can be measured when its drawing has a drawing-to-site transform or a scale.
        /// Otherwise it depends on whether the level is placed. A level-backed BimDrawing always
        /// sets Scale to 1, so it passes the first check.
        /// </summary>
        public bool CanMeasure
        {
            get
            {
                // Both conditions must fail before falling back to the level. With no BimDrawing
                // both sides are null, and the result is then false unless a placed level is set.
                if (BimDrawing?.Geometry?.Drawing2Site == null && !(BimDrawing?.Scale).HasValue)
                {
                    return Level?.IsPlaced() ?? false;
                }
                return true;
            }
        }

        /// <summary>
        /// True for a drawing that is shown on its own, outside the map and outside any loaded
        /// building data.
        /// </summary>
        public bool IsSeparate => LocationType != LocationType.Map
                                  && BuildingData == null && BimDrawing != null;

        public List<KeyValue> ElementProperties { get; set; }

        public APP_FileStoreFile FileStoreFile { get; set; }

        public InfrastructureHeightMap HeightMap { get; internal set; }

        public GisTransformHelper GisTransform => BuildingData?.GetGisTransform();

        public Double2? LatitudeLongitude { get; set; }

        //Target in map if drawings are turned off
        public Double2? Target2D => TargetPosition.HasValue && Mapping is { } m ? m.To2D(TargetPosition.Value) :
            MapPosition;

        /// <summary>
        /// Not set by Update. It is copied in Clone and, for posted locations, comes from the
        /// location's clone source.
        /// </summary>
        public int? Asset2DID { get; set; }

        public DrawingGridCell.Grid2? GridLinesGrid2 { get; set; }

        // The finest grid position (usually measures meters as the finest unit)
        public string GridLineCellName { get; set; }

        public SnapLookup SnapLookup { get; set; }

        // Can happen when opening the app while open on a project, which has been deleted on server and the webapp is pointing to something that has been deleted).
        // is is also just safe guard if there are issues with ids...
        private bool IsValid =>
            string.IsNullOrEmpty(this.DrawingExternalID) && string.IsNullOrEmpty(this.LevelExternalID) ||
            this.BimDrawing != null ;

        private BimSelection()
        {
        }

        private BimSelection(int? buildingBaseID, string drawingExternalID, string levelExternalID)
        {
            Update(buildingBaseID, drawingExternalID, levelExternalID);
        }

        /// <summary>
        /// Builds a gray, small-font line for building, drawing, room, element and grid cell, in
        /// that order, skipping blank parts. A map location returns only "On map". For example,
        /// building "A" and drawing "B" with the default separator give "A\nB".
        /// </summary>
        public override FormattedString ToLocationTextFormatted(string separator = "\n")
        {
            var fs = new FormattedString();

            if (LocationType == LocationType.Map)
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = "On map",
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });

                return fs;
            }

            if (!(String.IsNullOrWhiteSpace(Building?.Name)))
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = Building?.Name,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });
            }

            if (!(String.IsNullOrWhiteSpace(BimDrawing?.Name)))
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = BimDrawing?.Name,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });
            }

            if (!(String.IsNullOrWhiteSpace(Room?.Name)))
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = Room?.Name,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });
            }

            if (!(String.IsNullOrWhiteSpace(ElementName)))
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = ElementName,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });
            }

            var gridCellName = GridLineCellName;
            if (!(gridCellName is null) && !string.IsNullOrWhiteSpace(gridCellName))
            {
                fs.Spans.Add(
                    new Span()
                    {
                        Text = gridCellName,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    });
            }

            // Starting at the second span, the separator is put in front of each span's text, so
            // the output neither starts nor ends with a separator.
            for (int i = 0; i < fs.Spans.Count; i++)
            {
                if (i > 0)
                {
                    fs.Spans[i].Text = separator + fs.Spans[i].Text;
                }
            }

            return fs;
        }

        /// <summary>
        /// Called from the constructor. BuildingData is replaced only when an ID is given.
        /// BimDrawing is replaced only when a drawing or level is found, so otherwise it keeps its
        /// previous value.
        /// </summary>
        protected override void Update(int? buildingBaseID, string drawingExternalID, string levelExternalID)
        {
            // Set building to the one provided
            if (buildingBaseID.HasValue)
            {
                this.BuildingData = ProjectCache.Instance.Bim.GetBuildingData(buildingBaseID.Value);
            }

            this.Drawing = ProjectCache.Instance.Bim.GetDrawing(drawingExternalID);

            // The fallback runs only when a drawing ID was asked for but not found, and a level ID
            // is also known.
            if (this.Drawing == null && !string.IsNullOrEmpty(drawingExternalID) &&
                !string.IsNullOrEmpty(levelExternalID))
            {
                // If we have a drawing ID loaded which is not in our cache, but we have a saved level ID,
                // load the drawing of that level instead

                Drawing = ProjectCache.Instance.Bim.GetLatestMatchingDrawing(buildingBaseID, levelExternalID);
            }

            // An explicit level ID takes precedence over the drawing's own level. Both lookups go
            // through BuildingData, so without building data Level stays null.
            if (!string.IsNullOrEmpty(levelExternalID))
            {
                this.Level = this.BuildingData?.GetLevel(levelExternalID);
            }
            else if (!string.IsNullOrEmpty(this.Drawing?.LevelExternalID))
            {
                this.Level = this.BuildingData?.GetLevel(this.Drawing.LevelExternalID);
            }

            // Set appropriate layer on map
            if (this.Drawing != null)
            {
                this.BimDrawing = new BimDrawing(this.Drawing);
            }
            else if (this.Level != null)
            {
                this.BimDrawing = new BimDrawing(this.Level);
            }

            // Set drawing hierarchy path for breadcrumbs
            if (this.BimDrawing != null && this.BuildingBaseID > 0)
            {
                // The hierarchy path is looked up with the prefixed ID, such as "drawing-12", so
                // the breadcrumbs can find the drawing or level entry.
                this.DrawingHierarchyPath =
                    ProjectCache.Instance.Bim.GetDrawingPath(this.BuildingBaseID, this.BimDrawing.PrefixedID);
            }

            // A drawing may have no level. Make sure that we have a level so that we can show other bim layers in 2D
            if (this.Level == null &&
                this.Building is { ConstructionType: BIMProxy.BuildingConstructionTypeEnum.Infrastructure } &&
                this.Drawing?.Geometry?.Drawing2Site != null)
            {
                // For infrastructure buildings, a placed drawing with no level falls back to the
                // building's first level.
                this.Level = this.BuildingData?.Levels?.FirstOrDefault();
            }
        }

        public void Update(APP_DrawingLink link)
        {
            if (link != null)
            {
                if (link.ViewportMinU != null)
                {
                    // The viewport is copied only when the link carries a minimum U value.
                    this.ViewportMin = new Double2(link.ViewportMinU.Value, link.ViewportMinV.Value);
                    this.ViewportMax = new Double2(link.ViewportMaxU.Value, link.ViewportMaxV.Value);
                }
            }
        }

        public void Update(List<APP_Zone> zones)
        {
            // Zone names are sorted by zone ID so their order is stable. A null list gives an
            // empty list rather than null.
            this.Zones = zones?.OrderBy(zone => zone.ID).Select(z => z.Name)?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Calculates name for the grid cell that the map position associates with. Requires targetPosition and mapPosition to be loaded first.
        /// </summary>
        public void UpdateGridCellName(Double3? targetPosition)
        {
            // Projects the 3D target into drawing space. The result is null when there is no
            // target or no mapping, and the name is then cleared.
            Double2? mapPosition = targetPosition.HasValue ? Mapping?.To2D(targetPosition.Value) : null;
            UpdateGridCellName(mapPosition);
        }

        /// <summary>
        /// Calculates name for the grid cell that the map position associates with. Requires targetPosition and mapPosition to be loaded first.
        /// </summary>
        public void UpdateGridCellName(Double2? mapPosition)
        {
            // The cell name is null unless both a grid and a position are present.
            GridLineCellName = GridLinesGrid2.HasValue && mapPosition.HasValue
                ? DrawingGridCell.TryGetCellNameFromPoint(GridLinesGrid2.Value, mapPosition.Value)
                : null;
        }

        /// <summary>
        /// Lists are copied with ToList, so the clone can change its own lists. Other references,
        /// such as BuildingData, HeightMap, screenshot bytes and SnapLookup, are shared with the
        /// original.
        /// </summary>
        public BimSelection Clone()
        {
            var clone = new BimSelection()
            {
                BuildingData = this.BuildingData,
                Center = this.Center,
                ZoomLevel = this.ZoomLevel,
                MapPosition = this.MapPosition,
                WorldPosition = this.WorldPosition,
                TargetPosition = this.TargetPosition,
                ClickDirection = this.ClickDirection,
                CameraDirection = this.CameraDirection,
                FieldOfViewY = this.FieldOfViewY,
                Drawing = this.Drawing,
                Level = this.Level,
                LocationType = this.LocationType,
                DrawingHierarchyPath = this.DrawingHierarchyPath?.ToList(),
                Room = this.Room,
                PeeledUniqueIDs = this.PeeledUniqueIDs?.ToList(),
                PeeledColors = this.PeeledColors?.ToList(),
                ElementUniqueID = this.ElementUniqueID,
                ElementID = this.ElementID,
                ElementName = this.ElementName,
                CubeViewScreenshotBytes = this.CubeViewScreenshotBytes,
                TileViewScreenshotBytes = this.TileViewScreenshotBytes,
                ElementProperties = this.ElementProperties?.ToList(),
                LatitudeLongitude = this.LatitudeLongitude,
                HeightMap = this.HeightMap,
                TwinBIM = this.TwinBIM,
                Zones = this.Zones?.ToList(),
                Asset2DID = this.Asset2DID,
                GridLinesGrid2 = this.GridLinesGrid2,
                GridLineCellName = this.GridLineCellName,
                FileStoreFile = this.FileStoreFile,
                SnapLookup = this.SnapLookup
            };

            // BimDrawing is rebuilt from Drawing or Level rather than copied. A selection that has
            // a BimDrawing but neither of these yields a clone without one.
            if (this.Drawing != null)
            {
                clone.BimDrawing = new BimDrawing(this.Drawing);
            }
            else if (this.Level != null)
            {
                clone.BimDrawing = new BimDrawing(this.Level);
            }

            return clone;
        }

        public static BimSelection From(int buildingBaseID, string levelExternalID)
        {
            return new BimSelection(buildingBaseID, null, levelExternalID);
        }

        public static BimSelection From(int buildingBaseID, ViewLevel level)
        {
            // Only the level's external ID is used. The level object itself is looked up again in
            // the cache.
            return new BimSelection(buildingBaseID, null, level.ExternalID);
        }

        public static BimSelection From(int buildingBaseID)
        {
            return new BimSelection(buildingBaseID, null, null);
        }

        public static BimSelection From(ViewDrawing drawing)
        {
            // The building ID is taken from the cached building that contains the drawing. If it
            // is not found, the ID is null and BuildingData stays unset.
            return new BimSelection(ProjectCache.Instance.Bim.GetBuildingData(drawing)?.Building?.BaseID,
                drawing.ExternalID, null);
        }

        public static BimSelection From(ProjectSettings settings)
        {
            if (settings.ShowMap)
            {
                return CreateMap();
            }

            // Returns null when no building was saved, or when neither a drawing nor a level was
            // saved, since there is nothing to restore.
            if (settings.BuildingBaseID == default ||
                (string.IsNullOrEmpty(settings.DrawingExternalID) && string.IsNullOrEmpty(settings.LevelExternalID)))
            {
                return null;
            }

            var selection = new BimSelection(settings.BuildingBaseID, settings.DrawingExternalID,
                settings.LevelExternalID);
            // IsValid rejects a selection that names a drawing or level but ends up without a
            // BimDrawing. An example is a drawing that is no longer in the cache.
            if (!selection.IsValid)
            {
                return null;
            }

            return selection;
        }

        public static BimSelection From(PostLocation location)
        {
            if (location == null)
            {
                return null;
            }

            // Center and MapPosition both start at the same saved map point. The room carries only
            // its external ID, and only the first Location3D image becomes the cube view
            // screenshot.
            var selection = new BimSelection(location.BuildingBaseID, location.DrawingExternalID,
                location.LevelExternalID)
            {
                Center = location.GetMap(),
                MapPosition = location.GetMap(),
                ZoomLevel = location.ZoomLevel,
                Room = new ViewRoom() {ExternalID = location.RoomExternalID},
                LocationType = location.GetLocationType(),
                ClickDirection = location.GetClickDirection(),
                CameraDirection = location.GetCameraDirection(),
                ElementUniqueID = GetElementUniqueID(location),
                Asset2DID = location.CloneFromAsset2DID,
                PeeledUniqueIDs = location.PeeledUniqueIDs?.ToList(),
                WorldPosition = location.GetWorldPosition(),
                TargetPosition = location.GetTarget(),
                CubeViewScreenshotBytes = location.Images?
                    .FirstOrDefault(image => image.Type == LocationImageTypeEnum.Location3D)?.Data,
                GridLineCellName = location.GridIntersection,
                LatitudeLongitude = location.GetLatitudeLongitude()
            };

            if (!selection.IsValid)
            {
                return null;
            }

            return selection;
        }

        public static BimSelection From(ViewLocation location)
        {
            if (location == null)
            {
                return null;
            }

            // Unlike the posted form, this one keeps the room and element names and takes the
            // element from the first attached BIM element.
            var selection = new BimSelection(location.BuildingBaseID, location.DrawingExternalID,
                location.LevelExternalID)
            {
                Center = location.GetMap(),
                MapPosition = location.GetMap(),
                ZoomLevel = location.ZoomLevel,
                Room = new ViewRoom() {Name = location.RoomName, ExternalID = location.RoomExternalID},
                LocationType = location.GetLocationType(),
                ClickDirection = location.GetClickDirection(),
                CameraDirection = location.GetCameraDirection(),
                ElementUniqueID = location.ViewBIMElements?.FirstOrDefault()?.ElementUniqueID,
                PeeledUniqueIDs = location.PeeledUniqueIDs?.ToList(),
                WorldPosition = location.GetWorldPosition(),
                TargetPosition = location.GetTarget(),
                LatitudeLongitude = location.GetLatitudeLongitude(),
                GridLineCellName = location.GridIntersection,
                ElementName = location.ElementName,
                Zones = location.ZoneName.LYield()
            };

            if (!selection.IsValid)
            {
                return null;
            }

            return selection;
        }

        /// <summary>
        /// Opens the first building in the cache with no drawing or level chosen. Returns null when
        /// the cache holds no buildings.
        /// </summary>
        public static BimSelection CreateFreeBIM()
        {
            var buildingBaseID = ProjectCache.Instance.Bim.Buildings.FirstOrDefault()?.Building?.BaseID;

            if (buildingBaseID == null)
            {
                return null;
            }

            return new BimSelection(buildingBaseID.Value, null, null);
        }

        public static BimSelection CreateMap()
        {
            // The map selection has no building, drawing or level. It centers on the preferred map
            // position at a fixed zoom level.
            return new BimSelection
            {
                LocationType = LocationType.Map,
                Center = LocationUtilities.PreferredMapPosition,
                ZoomLevel = 17
            };
        }

        /// <summary>
        /// Returns the first non-empty value in this order: the first BIM element's unique ID, the
        /// location's ElementUniqueID, then its ElementExternalID. Returns null if all are empty.
        /// </summary>
        private static string GetElementUniqueID(PostLocation location)
        {
            if (!string.IsNullOrEmpty(location.BIMElements?.FirstOrDefault()?.ElementUniqueID))
            {
                return location.BIMElements?.FirstOrDefault()?.ElementUniqueID;
            }
            
            if (!string.IsNullOrEmpty(location.ElementUniqueID))
            {
                return location.ElementUniqueID;
            }

            if (!string.IsNullOrEmpty(location.ElementExternalID))
            {
                return location.ElementExternalID;
            }

            return null;
        }
    }

    /// <summary>
    /// Presents a drawing or a level alike as a 2D layer with a name, IDs, geometry and a mapping
    /// to 3D site coordinates.
    /// </summary>
    public class BimDrawing
    {
        public string Name { get; set; }

        public string DrawingExternalID { get; set; }

        public string LevelExternalID { get; set; }

        /// <summary>
        /// Prefers the drawing ID. It falls back to the level ID for level-backed instances, whose
        /// drawing ID is never set.
        /// </summary>
        public string ExternalID => !string.IsNullOrEmpty(this.DrawingExternalID) ? this.DrawingExternalID : this.LevelExternalID;

        public ViewDrawingGeoInfo Geometry { get; set; }

        public string PrefixedID { get; }

        public int ID { get; set; }

        public bool IsDrawing { get; private set; }
        
        double? Elevation { get; set; }

        public double? Scale { get; set; }

        /// <summary>
        /// The geometry holds only the cache path and no drawing-to-site transform, so
        /// Drawing2SiteMapping uses BaseTransformation at the level's elevation.
        /// </summary>
        public BimDrawing(ViewLevel level)
        {
            Name = level.Name;
            LevelExternalID = level.ExternalID;
            ID = level.ID;
            Geometry = new ViewDrawingGeoInfo()
            {
                CachePath = level.CachePath
            };
            Elevation = level.Elevation;
            PrefixedID = GetPrefixedID(DrawingHierarchyTypeEnum.Storey, level.ID);
            IsDrawing = false;
            Scale = 1;
        }

        /// <summary>
        /// Elevation is not set here, so if the drawing has no drawing-to-site transform, the base
        /// mapping sits at height 0.
        /// </summary>
        public BimDrawing(ViewDrawing drawing)
        {
            Name = drawing.Name;
            DrawingExternalID = drawing.ExternalID;
            LevelExternalID = drawing.LevelExternalID;
            Geometry = drawing.Geometry;
            ID = drawing.ID;
            PrefixedID = GetPrefixedID(DrawingHierarchyTypeEnum.Drawing, drawing.ID);
            IsDrawing = true;
            Scale = drawing.Scale;
        }

        /// <summary>
        /// Maps U to the X axis and V to negative Z, placed at the elevation on Y.
        /// </summary>
        ViewUVTransformation BaseTransformation
        {
            get
            {
                return new ViewUVTransformation()
                {
                    Origin = new ViewUVTransformationVec3() {Y = Elevation ?? 0},
                    UVec = new ViewUVTransformationVec3() {X = 1 /* Skip any scale - it is uncorrect in swe ifc exporter*/},
                    VVec = new ViewUVTransformationVec3() {Z = -1}
                };
            }
        }

        public Mapping2D3D Drawing2SiteMapping
        {
            get
            {
                if (Geometry.Drawing2Site != null)
                {
                    return new Mapping2D3D(Geometry.Drawing2Site);
                }
                else
                {
                    return new Mapping2D3D(BaseTransformation);
                }
            }
        }

        /// <summary>
        /// Storey and level items store no usable drawing ID, so the level's ID is looked up
        /// through the cache. It is 0 when the building or level is not found.
        /// </summary>
        public static string GetPrefixedID(DrawingHierarchyItem item)
        {
            var id = item.DrawingID;
            if (item.Type == DrawingHierarchyTypeEnum.Storey || item.Type == DrawingHierarchyTypeEnum.Level)
            {
                id = ProjectCache.Instance.Bim.GetBuildingData(item.BuildingBaseID)?.GetLevel(item.LevelExternalID)?.ID ?? default;
            }

            return GetPrefixedID(item.Type, id);
        }

        /// <summary>
        /// Drawing 12 gives "drawing-12", and a level or storey with ID 5 gives "level-5". Any
        /// other type gives null.
        /// </summary>
        private static string GetPrefixedID(DrawingHierarchyTypeEnum type, int id)
        {
            switch (type)
            {
                case DrawingHierarchyTypeEnum.Drawing:
                    return "drawing-" + id;
                case DrawingHierarchyTypeEnum.Level:
                case DrawingHierarchyTypeEnum.Storey:
                    return "level-" + id;
                default:
                    return null;
            }
        }
    }
}
