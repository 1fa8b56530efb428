/*
 * Wraps a registration filter and exposes its zone, building and level choices as bindable
 * properties, raising change notices for the display names and row visibility whenever a choice
 * changes. The constructor and the Building setter both go through UpdateLocationFilterVisibility,
 * so bound rows start and stay in step with the filter. GetBuildingListItems and GetLevelListItems
 * build picker lists from the project cache, each headed by an "all" entry whose Data is null.
 * GetLevelListItems may select the building itself when the project has exactly one.
 */
namespace Field.ViewModels.Popups
{
    using BIMProxy;

    using Common.Controls;
    using Common.Utilities;
    using Common.ViewModels;

    using Field.Caching;
    using Field.Models;

    using Xamarin.Forms;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #region Class RegistrationListFilterMainViewModelBase
    /// <summary>
    /// Registration list filter main view model base
    /// </summary>
    /// <typeparam name="T">Type of filter data</typeparam>
    public class RegistrationListFilterMainViewModelBase<T> : ViewModelBase where T : RegistrationFilterBase
    {
        #region Properties
        /// <summary>
        /// The filter
        /// </summary>
        private T Filter;

        /// <summary>
        /// Set once in the constructor; when true, ShowBuilding and ShowZone are both false, so
        /// neither the building row nor the zone row is shown.
        /// </summary>
        private readonly bool IsZoneLocked;

        /// <summary>
        /// The zones
        /// </summary>
        public List<string> Zones { get => this.Filter.Zones; set { this.Filter.Zones = value; this.OnPropertyChanged(nameof(this.ZoneNames)); } }

        /// <summary>
        /// The selected building
        /// </summary>
        public ViewBuilding Building
        {
            get => this.Filter.Building;
            set
            {
                this.Filter.Building = value;
                // A level belongs to a building, so every building assignment discards the level,
                // even when the same building or null is set again.
                this.Filter.Level = null;
                // ShowLevel depends on Building, so this notice is what makes the level row appear
                // or disappear after a building is chosen or cleared.
                this.UpdateLocationFilterVisibility();
            }
        }

        /// <summary>
        /// The selected level
        /// </summary>
        public ViewLevel Level { get => this.Filter.Level; set { this.Filter.Level = value; this.OnPropertyChanged(nameof(this.LevelName)); } }

        /// <summary>
        /// The zone names
        /// </summary>
        public FormattedString ZoneNames => (this.Filter?.ZoneNames).GetDefaultValueFormattedString();

        /// <summary>
        /// The location building
        /// </summary>
        public string BuildingName => this.Filter?.BuildingName;

        /// <summary>
        /// The location level
        /// </summary>
        public string LevelName => this.Filter?.LevelName;

        #region Visible
        /// <summary>
        /// Show the building filter row
        /// </summary>
        public bool ShowBuilding => !this.IsZoneLocked && ProjectCache.Instance.Bim.Buildings?.Count >= 2;

        /// <summary>
        /// Show the level filter row
        /// </summary>
        public bool ShowLevel => this.Building != null || ProjectCache.Instance.Bim.Buildings?.Count == 1;

        /// <summary>
        /// Show the zone filter
        /// </summary>
        public bool ShowZone => !this.IsZoneLocked;
        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Create a new <see cref="RegistrationListFilterMainViewModelBase{T}"/>
        /// </summary>
        /// <param name="filter">The filter</param>
        public RegistrationListFilterMainViewModelBase(T filter, bool isZoneLocked = false)
        {
            this.PageTitle = L.T("Filter");
            this.Filter = filter;
            this.IsZoneLocked = isZoneLocked;
            // Runs after Filter is assigned so the first notices carry the stored selections
            // rather than empty values.
            this.UpdateLocationFilterVisibility();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Update location filter visibility
        /// </summary>
        private void UpdateLocationFilterVisibility()
        {
            // ShowZone is not raised here because it depends only on IsZoneLocked, which cannot
            // change after construction.
            this.OnPropertyChanged(nameof(this.ZoneNames));
            this.OnPropertyChanged(nameof(this.BuildingName));
            this.OnPropertyChanged(nameof(this.LevelName));
            this.OnPropertyChanged(nameof(this.ShowBuilding));
            this.OnPropertyChanged(nameof(this.ShowLevel));
        }

        /// <summary>
        /// Get building list items
        /// </summary>
        /// <returns>Building list items</returns>
        internal List<ListItem> GetBuildingListItems()
        {
            // The leading entry means "no building filter": it is checked when no building is set,
            // and its null Data makes a selection of it clear Building.
            List<ListItem> buildings = new List<ListItem>
            {
                new ListItem
                {
                    Name = this.GetAllLocationsText(),
                    Checked = this.Filter.Building == null,
                    Data = null,
                    Image = "BuildingSelected.png",
                    ImageTintColor = Color.FromHex("#00000000")
                }
            };

            // With no building list in the cache only the leading entry is returned. Entries are
            // matched by ID, so with a filter building of ID 7 only the item for ID 7 is checked.
            IEnumerable<ViewBuilding> buildingSource = ProjectCache.Instance.Bim.Buildings?.Select(x => x.Building) ?? new List<ViewBuilding>();
            buildings.AddRange(buildingSource.Select(building => new ListItem()
            {
                Name = building.Name,
                Checked = building.ID == this.Filter.Building?.ID,
                Data = building,
                Image = building.IsConstructionTypeBuilding() ? "BuildingSelected.png" : "RoadsSelected.png"
            }));

            return buildings;
        }

        /// <summary>
        /// Get level list items
        /// </summary>
        /// <returns>Level list items</returns>
        internal List<ListItem> GetLevelListItems()
        {
            List<ListItem> levels = new List<ListItem>
            {
                new ListItem
                {
                    Name = L.T("All levels"),
                    Checked = this.Filter.Level == null,
                    Data = null
                }
            };

            // With no building chosen, levels can be listed only for a project with exactly one
            // building, which is then selected through the setter, clearing Level and raising
            // notices. With zero or several buildings only "All levels" is returned.
            if (this.Building == null)
            {
                if (ProjectCache.Instance.Bim.Buildings?.Count == 1)
                {
                    this.Building = ProjectCache.Instance.Bim.Buildings[0].Building;
                }
                else
                {
                    return levels;
                }
            }

            // Levels come from the building's BaseID, not its ID; missing building data yields no
            // level entries. The checked entry is matched by ExternalID.
            foreach (ViewLevel level in ProjectCache.Instance.Bim.GetBuildingData(this.Building.BaseID)?.Levels ?? new List<ViewLevel>())
            {
                levels.Add(new ListItem
                {
                    Name = level.Name,
                    Checked = level.ExternalID == this.Filter.Level?.ExternalID,
                    Data = level
                });
            }

            return levels;
        }

        /// <summary>
        /// Get the text for all locations text
        /// </summary>
        /// <returns>The all locations text</returns>
        private string GetAllLocationsText()
        {
            // Any construction type besides the three handled throws ArgumentOutOfRangeException,
            // which escapes GetBuildingListItems to its caller.
            switch (ProjectCache.Instance.Bim.ConstructionType)
            {
                case ProjectConstructionType.OnlyBuildings:
                    return L.T("All buildings");
                case ProjectConstructionType.OnlyInfrastructure:
                    return L.T("All areas");
                case ProjectConstructionType.Both:
                    return L.T("All locations");
                default:
                    throw new ArgumentOutOfRangeException($"'{ProjectCache.Instance.Bim.ConstructionType}' is not supported as {nameof(ProjectCache.Instance.Bim.ConstructionType)}");
            }
        }
        #endregion
    }
    #endregion
}
