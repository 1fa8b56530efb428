/*
 * Base for registration filters that share location criteria: zones, building, level, element and
 * room. Each Has* check passes when its criterion is unset and otherwise compares it with a
 * LocationCompactItem. The display names fall back to the localized "All", and GetSelection turns
 * the building and level into a BimSelection.
 */
using System.Linq;
using BIMProxy;
using Field.Service;
using Common.Models;
using Common.Utilities;

namespace Field.Models
{
    public abstract class RegistrationFilterBase : IFilter
    {
        public System.Collections.Generic.List<string> Zones { get; set; }
        public ViewBuilding Building { get; set; }
        public ViewLevel Level { get; set; }
        public string ElementUniqueID { get; set; }
        public string RoomExternalID { get; set; }

        public string ZoneNames => Zones?.Any() != true ? L.T("All", null) : CalbedexUtil.Join(", ", Zones);

        public string BuildingName => Building?.Name ?? L.T("All", null);

        public string LevelName => Level?.Name ?? L.T("All", null);

        /// <summary>
        /// When zones are set, the location must share at least one zone with the filter, so a null
        /// location or a location without zones fails.
        /// </summary>
        protected bool HasZone(LocationCompactItem location)
        {
            if (Zones?.Any() == true)
                return location?.Zones?.Any(lz => Zones?.Any(z => lz == z) == true) == true;
            return true;
        }

        protected bool HasBuilding(LocationCompactItem location)
        {
            if (Building != null)
                return Building.BaseID == location?.BuildingBaseID;
            return true;
        }

        protected bool HasLevel(LocationCompactItem location)
        {
            if (Level != null)
                return Level.ExternalID == location?.LevelExternalID;
            return true;
        }

        protected bool HasElementUniqueID(LocationCompactItem location)
        {
            if (ElementUniqueID != null)
                return ElementUniqueID == location?.ElementUniqueID;
            return true;
        }

        protected bool HasRoomExternalID(LocationCompactItem location)
        {
            if (RoomExternalID != null)
                return RoomExternalID == location?.RoomExternalID;
            return true;
        }

        /// <summary>
        /// Only zones, building and level count as filtering here. The element and room IDs and the
        /// excludeFolder flag are not checked in this base version.
        /// </summary>
        public virtual bool IsFiltering(bool excludeFolder = false)
        { 
            return Zones?.Any() == true || Building != null || Level != null;
        }

		
		/// <summary>
		/// Joins the building name, the level name and the zone list, in that order.
		/// </summary>
		public string GetPrettyDescription()
        {
            string building = Building?.Name;
            string level = Level?.Name;
            string zones = CalbedexUtil.Join(", ", Zones);
            return CalbedexUtil.Join(", ", building, level, zones);
        }

        /// <summary>
        /// Element and room IDs are kept, and so are the zones when removeZone is false.
        /// </summary>
        public void RemoveLocationFiltering(bool removeZone = true)
        {
            Building = null;
            Level = null;
            if(removeZone)
                Zones = null;
        }

        /// <summary>
        /// A level without a building gives null, and so does a filter with no building.
        /// </summary>
        public BimSelection GetSelection()
		{
			if(Building!=null && Level!=null)
				return BimSelection.From(Building.BaseID, Level);
			if(Building!=null)
				return BimSelection.From(Building.BaseID);
			return null;
        }
	}
}
