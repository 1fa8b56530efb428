/*
 * Extension predicates classify a level by its type, elevation and cache path, and a building by
 * its construction type. The building checks return false for a null building.
 */
using System;
using BIMProxy;
namespace Field.Models
{
    public static class BIMExtensions
    {
        public static bool IsPlaced(this ViewLevel level) =>
            level.Type == LevelTypeEnum.UndefinedPlaced || level.Type == LevelTypeEnum.Height;
        /// <summary>
        /// Rooms need an undefined-placed level with a real elevation, so a null or NaN elevation
        /// excludes the level and height levels never qualify.
        /// </summary>
        public static bool CanContainRooms(this ViewLevel level) =>
            level.Type == LevelTypeEnum.UndefinedPlaced && level.Elevation.HasValue && !double.IsNaN(level.Elevation.Value);
        public static bool HasHeightMap(this ViewLevel level) => 
            level.Type == LevelTypeEnum.Height && !string.IsNullOrEmpty(level.CachePath);
        public static bool IsConstructionTypeInfrastructure(this ViewBuilding building) => building?.ConstructionType == BuildingConstructionTypeEnum.Infrastructure;
        public static bool IsConstructionTypeBuilding(this ViewBuilding building) => building?.ConstructionType == BuildingConstructionTypeEnum.Building;
    }
}
