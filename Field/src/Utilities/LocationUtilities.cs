/*
 * Converts location data between the app's selection and stored-location shapes and the
 * PostLocation upload shape, and reads coordinates back out of them. ToLocationType maps between
 * the LocationType enum, integer codes 2 to 5 and short strings, and the GetLocationType
 * extensions route through it. GetZeroAsNull turns all-zero or NaN coordinates into null, and the
 * Get* extensions use it to read optional points. Grid-line and snapping files are fetched through
 * the shared TileCache keyed by URL, and GetGridLines parses the grid stream that
 * GetOrDownloadGridLinesAsync returns.
 */
using BimServer.Shared;
using Common.Models;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using GeoPosition = Common.Models.GeoPosition;

namespace Field.Utilities
{
    public static class LocationUtilities
    {
        /// <summary>
        /// Builds an upload location from a live selection. Missing IDs, revisions and vectors
        /// become 0, and a missing room becomes "". Target and latitude/longitude stay null when
        /// absent, so GetZeroAsNull and GetLatitudeLongitude can tell "not set" apart. The model
        /// revision comes from the building model that BuildingData returns for the selected
        /// drawing.
        /// </summary>
        public static PostLocation ToPostLocation(this BimSelection selection)
        {
            // BIMElements holds either no entry or exactly one, built from ElementUniqueID. Images
            // starts as an empty list so the screenshot step below can add to it.
            var postLocation = new PostLocation
            {
                BuildingBaseID = selection.BuildingBaseID,
                BuildingID = selection.Building?.ID ?? 0,
                BuildingModelRevision = selection.BuildingData?.GetBuildingModel(selection.Drawing)?.Revision ?? 0,
                BuildingRevision = selection.Building?.Revision ?? 0,
                DrawingExternalID = selection.DrawingExternalID,
                LevelExternalID = selection.LevelExternalID,
                DrawingID = selection.Drawing?.ID ?? 0,
                LocationType = LocationUtilities.ToLocationType(selection.LocationType),
                MapU = selection.MapPosition?.X ?? 0,
                MapV = selection.MapPosition?.Y ?? 0,
                RoomExternalID = selection.Room?.ExternalID ?? "",
                BIMElements = string.IsNullOrEmpty(selection.ElementUniqueID) ? new List<PostBIMElement>() : 
                    new List<PostBIMElement> { new PostBIMElement { ElementUniqueID = selection.ElementUniqueID } },
                CloneFromAsset2DID = selection.Asset2DID,
                ZoomLevel = selection.ZoomLevel ?? 0,
                WorldX = selection.WorldPosition?.X ?? 0,
                WorldY = selection.WorldPosition?.Y ?? 0,
                WorldZ = selection.WorldPosition?.Z ?? 0,
                CamX = selection.CameraDirection?.X ?? 0,
                CamY = selection.CameraDirection?.Y ?? 0,
                CamZ = selection.CameraDirection?.Z ?? 0,
                ClickX = selection.ClickDirection?.X ?? 0,
                ClickY = selection.ClickDirection?.Y ?? 0,
                ClickZ = selection.ClickDirection?.Z ?? 0,
                TargetX = selection.TargetPosition is null ? null : selection.TargetPosition?.X,
                TargetY = selection.TargetPosition is null ? null : selection.TargetPosition?.Y,
                TargetZ = selection.TargetPosition is null ? null : selection.TargetPosition?.Z,
                Latitude = selection.LatitudeLongitude is null ? null : selection.LatitudeLongitude?.X,
                Longitude = selection.LatitudeLongitude is null ? null : selection.LatitudeLongitude?.Y,
                FieldOfViewY = selection.FieldOfViewY ?? 0,
                Images = new List<PostLocationImage>(),
                PeeledUniqueIDs = selection.PeeledUniqueIDs?.ToList(),
                IsBim2Data = true,
                GridIntersection = selection.GridLineCellName
            };

            // The 3D screenshot becomes the only image, so IsMissing3DLocationImage, which checks
            // the first image, sees it for Location2D3D locations.
            if (selection.CubeViewScreenshotBytes != null)
            {
                postLocation.Images.Add(new PostLocationImage
                {
                    Data = selection.CubeViewScreenshotBytes.ToArray(),
                    Type = LocationImageTypeEnum.Location3D,
                    FileName = "location3D.jpg"
                });
            }

            return postLocation;
        }

        /// <summary>
        /// Copies a stored location into the upload shape and returns null for null input. Element
        /// entries with empty IDs are dropped, and BIMElements stays null when the source has no
        /// element list. Only MapU and MapV are defaulted to 0; the other values pass through as
        /// they are.
        /// </summary>
        public static PostLocation ToPostLocation(this ViewLocation location)
        {
            if (location == null) return null;

            return new PostLocation
            {
                LocationType = location.LocationTypeID,
                BIMElements = location.ViewBIMElements?
                    .Where(element => !string.IsNullOrEmpty(element.ElementUniqueID))
                    .Select(element => new PostBIMElement { ElementUniqueID = element.ElementUniqueID })
                    .ToList(),
                BuildingID = location.BuildingID,
                BuildingBaseID = location.BuildingBaseID,
                DrawingExternalID = location.DrawingExternalID,
                LevelExternalID = location.LevelExternalID,
                RoomExternalID = location.RoomExternalID,
                CloneFromAsset2DID = location.ClonedFromAsset2DCommentLocationID,
                MapU = location.MapU ?? 0,
                MapV = location.MapV ?? 0,
                ZoomLevel = location.ZoomLevel,
                WorldX = location.View3X,
                WorldY = location.View3Y,
                WorldZ = location.View3Z,
                CamX = location.Dir3X,
                CamY = location.Dir3Y,
                CamZ = location.Dir3Z,
                ClickX = location.Click3X,
                ClickY = location.Click3Y,
                ClickZ = location.Click3Z,
                TargetX = location.Target3X,
                TargetY = location.Target3Y,
                TargetZ = location.Target3Z,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                PeeledUniqueIDs = location.PeeledUniqueIDs?.ToList(),
                ModuleText = location.ModuleText,
                LocationText = location.LocationText,
                IsBim2Data = true,
                GridIntersection = location.GridIntersection
            };
        }

        /// <summary>
        /// Builds a reduced upload location from a compact item and returns null for null input.
        /// World, map, target and lat/long values are copied, and one element is added only when
        /// ElementUniqueID is non-empty.
        /// </summary>
        public static PostLocation ToPostLocation(this LocationCompactItem location)
        {
            if (location == null) return null;

            return new PostLocation
            {
                LocationType = location.LocationTypeID,
                DrawingExternalID = location.DrawingExternalID,
                LevelExternalID = location.LevelExternalID,
                WorldX = location.View3X,
                WorldY = location.View3Y,
                WorldZ = location.View3Z,
                MapU = location.View2U,
                MapV = location.View2V,
                TargetX = location.Target3X,
                TargetY = location.Target3Y,
                TargetZ = location.Target3Z,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                BIMElements = string.IsNullOrEmpty(location.ElementUniqueID) ? new List<PostBIMElement>() : 
                    new List<PostBIMElement> { new PostBIMElement { ElementUniqueID = location.ElementUniqueID } },
                BuildingBaseID = location.BuildingBaseID,
                RoomExternalID = location.RoomExternalID,
                CloneFromAsset2DID = location.Asset2DID
            };
        }

        /// <summary>
        /// Enum-to-code mapping. Any value not listed, including Undefined, gives 0.
        /// </summary>
        public static int ToLocationType(LocationType v)
        {
            switch (v)
            {
                case LocationType.Location2D:
                    return 2;
                case LocationType.Location2D3D:
                    return 3;
                case LocationType.FileComment:
                    return 4;
                case LocationType.MapComment:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inverse of the enum-to-code mapping. A null or unknown code gives Undefined; for example
        /// 3 gives Location2D3D and 0 gives Undefined, so the two methods round-trip for the four
        /// listed types.
        /// </summary>
        public static LocationType ToLocationType(int? v)
        {
            switch (v)
            {
                case 2:
                    return LocationType.Location2D;
                case 3:
                    return LocationType.Location2D3D;
                case 4:
                    return LocationType.FileComment;
                case 5:
                    return LocationType.MapComment;
                default:
                    return LocationType.Undefined;
            }
        }

        /// <summary>
        /// String-to-code mapping with the same codes. Matching is exact and case-sensitive, so
        /// "map" gives 5 but "Map" gives 0, which the int? overload then reads as Undefined.
        /// </summary>
        public static int ToLocationType(string v)
        {
            switch (v)
            {
                case "2D":
                    return 2;
                case "2D3D":
                    return 3;
                case "file":
                    return 4;
                case "map":
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rebuilt on each access from the current UserData.Auth, URL-encoded. It starts with
        /// "&amp;", so it is meant to go after a query string that already exists.
        /// </summary>
        public static string AuthQueryString => $"&auth={WebUtility.UrlEncode(UserData.Auth)}";

        /// <summary>
        /// Returns null when the report or its URL is null or empty; otherwise it returns the URL
        /// with the auth parameter appended. The two methods below follow the same rule.
        /// </summary>
        public static string LocationImage2DNear(this APP_TaskReport report)
        {
            return !string.IsNullOrEmpty(report?.Image2DNear) ? report.Image2DNear + AuthQueryString : null;
        }

        public static string LocationImage2DFar(this APP_TaskReport report)
        {
            return !string.IsNullOrEmpty(report?.Image2DFar) ? report.Image2DFar + AuthQueryString : null;
        }

        public static string LocationImage3D(this APP_TaskReport report)
        {
            return !string.IsNullOrEmpty(report?.Image3D) ? report.Image3D + AuthQueryString : null;
        }

        /// <summary>
        /// Fallback used by PreferredMapPosition when no usable saved position exists; a new
        /// instance is created on each read.
        /// </summary>
        private static Double2 DefaultMapPosition => new Double2(55, 12);

        /// <summary>
        /// The components are ordered latitude first, then longitude. A saved position is ignored
        /// when either coordinate is exactly 0, so the default is used.
        /// </summary>
        public static Double2 PreferredMapPosition
        {
            get
            {
                GeoPosition gp = LocationHelper.SavedPosition;
                Double2 mapPosition = DefaultMapPosition;
                if (gp != null && gp.Longitude != 0 && gp.Latitude != 0)
                {
                    mapPosition = new Double2(gp.Latitude, gp.Longitude);
                }
                return mapPosition;
            }
        }

        /// <summary>
        /// Cache-then-download lookup for a drawing's grid-line file, with the URL as the cache
        /// key. Passing getFromCache false skips the cached copy and checks the remote file again.
        /// The result is null when the remote file cannot be accessed or any step throws.
        /// </summary>
        public static async Task<MemoryStream> GetOrDownloadGridLinesAsync(BimDrawing drawing, bool getFromCache = true)
        {
            string gridLinesUrl = null;
            try
            {
                // Everything after this line is inside the try, so an exception from
                // drawing.Geometry or HTTPSify also ends in the catch, with gridLinesUrl possibly
                // still null.
                gridLinesUrl = (drawing.Geometry.CachePath).HTTPSify() + ".grd";

                if (getFromCache && TileEngine.TileProvider.TileCache.Instance.Contains(gridLinesUrl))
                {
                    return new MemoryStream(TileEngine.TileProvider.TileCache.Instance.Get(gridLinesUrl));
                }

                if (await TileEngine.TileProvider.TileCache.Instance.CanAccessRemoteFile(gridLinesUrl))
                {
                    return (await TileEngine.TileProvider.TileCache.Instance.DownloadAndAddAsync(gridLinesUrl)).Stream;
                }
            }
            catch
            {
                // On failure any cached entry for the URL is removed, so a later call does not
                // serve it from cache. Errors from the removal itself are swallowed so that the
                // method still returns null.
                try
                {
                    TileEngine.TileProvider.TileCache.Instance.Remove(gridLinesUrl);
                }
                catch { }

            }
            return null;
        }

        /// <summary>
        /// Parses a grid-line stream, such as the one from GetOrDownloadGridLinesAsync, on a
        /// thread-pool task. A null stream or any load or parse error gives null rather than an
        /// exception.
        /// </summary>
        public static async Task<DrawingGridCell.Grid2?> GetGridLines(Stream content)
        {
            if (content == null) return null;
            try
            {
                return await Task.Run(() =>
                {
                    XmlDocument gridManDoc = new XmlDocument();
                    // With no resolver, external resources referenced by the XML are not fetched
                    // while loading.
                    gridManDoc.XmlResolver = null;
                    gridManDoc.Load(content);
                    return DrawingGridCell.GetGridFromXml(gridManDoc);
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same cache, remote-check and download sequence as GetOrDownloadGridLinesAsync, but for
        /// the drawing's snapping data URL. On error it removes the cache entry and returns null in
        /// the same way.
        /// </summary>
        public static async Task<MemoryStream> GetOrDownloadSnappingAsync(BimDrawing drawing, bool getFromCache = true)
        {
            string snapUrl = null;
            try
            {
                snapUrl = (drawing.Geometry.CachePath).HTTPSify() + "/SnapData.gzip?client=true";

                if (getFromCache && TileEngine.TileProvider.TileCache.Instance.Contains(snapUrl))
                {
                    return new MemoryStream(TileEngine.TileProvider.TileCache.Instance.Get(snapUrl));
                }

                if (await TileEngine.TileProvider.TileCache.Instance.CanAccessRemoteFile(snapUrl))
                {
                    return (await TileEngine.TileProvider.TileCache.Instance.DownloadAndAddAsync(snapUrl)).Stream;
                }
            }
            catch
            {
                try
                {
                    TileEngine.TileProvider.TileCache.Instance.Remove(snapUrl);
                }
                catch { }

            }
            return null;
        }

        /// <summary>
        /// Treats a point as absent when any component is null, when all three are exactly 0, or
        /// when any component is NaN. For example, (0,0,0) gives null, (1,0,0) gives a point and
        /// (NaN,2,3) gives null. A single zero component is kept.
        /// </summary>
        public static Double3? GetZeroAsNull(double? x, double? y, double? z)
        {
            if (x == null || y == null || z == null) return null;
            if (x == 0 && y == 0 && z == 0)
            {
                return null;
            }
            if (double.IsNaN(x.Value) || double.IsNaN(y.Value) || double.IsNaN(z.Value))
            {
                return null;
            }
            return new Double3(x.Value, y.Value, z.Value);
        }

        /// <summary>
        /// Two-component form with the same rules: (0,0) and (NaN,5) give null, while (0,5) gives a
        /// point.
        /// </summary>
        public static Double2? GetZeroAsNull(double? x, double? y)
        {
            if (x == null || y == null) return null;
            if (x == 0 && y == 0)
            {
                return null;
            }
            if (double.IsNaN(x.Value) || double.IsNaN(y.Value))
            {
                return null;
            }
            return new Double2(x.Value, y.Value);
        }

        /// <summary>
        /// True only for a Location2D3D location whose first image is missing or has null Data. A
        /// null location gives false, because the type lookup yields Undefined.
        /// </summary>
        public static bool IsMissing3DLocationImage(this PostLocation location)
        {
            return location?.GetLocationType() == LocationType.Location2D3D && location.Images?.FirstOrDefault()?.Data == null;
        }
    }

    /// <summary>
    /// Typed readers over the location shapes. Each one routes through LocationUtilities, so zero,
    /// NaN and unknown-code handling stays the same across PostLocation, ViewLocation,
    /// LocationCompactItem and IFieldSyncAction.
    /// </summary>
    public static class LocationExtensions
    {
        /// <summary>
        /// A null location passes a null code and so gives Undefined instead of throwing.
        /// </summary>
        public static LocationType GetLocationType(this PostLocation location) => LocationUtilities.ToLocationType(location?.LocationType);

        public static LocationType GetLocationType(this ViewLocation location) => LocationUtilities.ToLocationType(location?.LocationTypeID);
        
        public static LocationType GetLocationType(this LocationCompactItem location) => LocationUtilities.ToLocationType(location?.LocationTypeID);

        /// <summary>
        /// Unlike GetLocationType, the GetMap and other coordinate readers below dereference the
        /// location directly and need a non-null argument.
        /// </summary>
        public static Double2? GetMap(this LocationCompactItem location) => LocationUtilities.GetZeroAsNull(location.View2U, location.View2V);

        public static Double2? GetMap(this PostLocation location) => LocationUtilities.GetZeroAsNull(location.MapU, location.MapV);

        public static Double2? GetMap(this ViewLocation location) => LocationUtilities.GetZeroAsNull(location.MapU, location.MapV);
        
        public static Double2? GetMap(this IFieldSyncAction location) => LocationUtilities.GetZeroAsNull(location.View2U, location.View2V);

        /// <summary>
        /// Prefers the target point. When the target is missing, all zero or NaN, it falls back to
        /// the world point, so a compact item that has only a world position still yields a point.
        /// </summary>
        public static Double3? GetTarget(this LocationCompactItem location) => LocationUtilities.GetZeroAsNull(location.Target3X, location.Target3Y, location.Target3Z) ?? LocationUtilities.GetZeroAsNull(location.View3X, location.View3Y, location.View3Z);

        public static Double3? GetTarget(this PostLocation location) => LocationUtilities.GetZeroAsNull(location.TargetX, location.TargetY, location.TargetZ);
        
        public static Double3? GetTarget(this ViewLocation location) => LocationUtilities.GetZeroAsNull(location.Target3X, location.Target3Y, location.Target3Z);
        
        public static Double3? GetTarget(this IFieldSyncAction location) => LocationUtilities.GetZeroAsNull(location.Target3X, location.Target3Y, location.Target3Z);

        /// <summary>
        /// Null when either value is missing or when both are exactly 0; a single zero is kept, so
        /// (0, 12) gives a point. The other three overloads apply the same rule.
        /// </summary>
        public static Double2? GetLatitudeLongitude(this PostLocation location) 
        {
            if (location.Latitude == null || location.Longitude == null) return null;
            if (location.Latitude == 0 && location.Longitude == 0) return null;

            return new Double2(location.Latitude.Value, location.Longitude.Value);
        } 

        public static Double2? GetLatitudeLongitude(this ViewLocation location) 
        {
            if (location.Latitude == null || location.Longitude == null) return null;
            if (location.Latitude == 0 && location.Longitude == 0) return null;

            return new Double2(location.Latitude.Value, location.Longitude.Value);
        }

        public static Double2? GetLatitudeLongitude(this LocationCompactItem location) 
        {
            if (location.Latitude == null || location.Longitude == null) return null;
            if (location.Latitude == 0 && location.Longitude == 0) return null;

            return new Double2(location.Latitude.Value, location.Longitude.Value);
        }

        public static Double2? GetLatitudeLongitude(this IFieldSyncAction action)
        {
            if (action.Latitude == null || action.Longitude == null) return null;
            if (action.Latitude == 0 && action.Longitude == 0) return null;

            return new Double2(action.Latitude.Value, action.Longitude.Value);
        }

        /// <summary>
        /// Click direction, world position and camera direction all follow the GetZeroAsNull rules,
        /// so a zero vector that ToPostLocation stored as a default reads back as null.
        /// </summary>
        public static Double3? GetClickDirection(this ViewLocation location) => LocationUtilities.GetZeroAsNull(location.Click3X, location.Click3Y, location.Click3Z);

        public static Double3? GetClickDirection(this PostLocation location) => LocationUtilities.GetZeroAsNull(location.ClickX, location.ClickY, location.ClickZ);

        public static Double3? GetWorldPosition(this ViewLocation location) => LocationUtilities.GetZeroAsNull(location.View3X, location.View3Y, location.View3Z);

        public static Double3? GetWorldPosition(this PostLocation location) => LocationUtilities.GetZeroAsNull(location.WorldX, location.WorldY, location.WorldZ);

        public static Double3? GetCameraDirection(this ViewLocation location) => LocationUtilities.GetZeroAsNull(location.Dir3X, location.Dir3Y, location.Dir3Z);

        public static Double3? GetCameraDirection(this PostLocation location) => LocationUtilities.GetZeroAsNull(location.CamX, location.CamY, location.CamZ);
    }
}
