/*
 * Builds the zone-picking popup from the cached project configuration and tests whether a zone
 * belongs to the drawing of a BIM selection. The popup shows an error state when the project has
 * no zones, a flat list when there is a single unnamed layer, and otherwise one group per layer
 * that has zones. Zone names already in selectedZones are shown checked. Names sort through Pad10,
 * and duplicate zone names within a layer collapse to one entry.
 */
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Common.Views.Popups;
using BIMProxy;
using Field.Models;
using Field.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Field.Utilities
{
    class ZoneUtilities
    {
        public static SelectItemPopupPage GetSelectZonePage(List<string> selectedZones)
        {
            var projectConfiguration = Caching.ProjectCache.Instance.ProjectConfiguration;
            // A null configuration or null zone list counts as no zones, because == true turns
            // null into false.
            bool anyZones = projectConfiguration?.GetAllZones()?.Any() == true;
            string selectZonesText = L.T("Select zone");
            var config = new SelectItemPopupPage.Configuration()
            {
                OrderBy = SortType.Name,
                ShowCancelButton = true,
                ShowAcceptButton = true
            };
            if (!anyZones)
            {
                var emptyResult = new SelectItemPopupPage(selectZonesText, new List<ListItem>(), config);
                emptyResult.ShowErrorStatus(L.T("No zones"), L.T("Ask the project administrator to add zones via the web interface."));
                return emptyResult;
            }
            else if (projectConfiguration.ZoneLayers.Count == 1)
            {
                // Only a single layer without a name gets the flat list. A single named layer
                // falls through and appears as one group.
                if (string.IsNullOrEmpty(projectConfiguration.ZoneLayers.FirstOrDefault()?.Name))
                {
                    var itemsInLayer = GetZoneItems(projectConfiguration.ZoneLayers.FirstOrDefault(), selectedZones);
                    return new SelectItemPopupPage(selectZonesText, itemsInLayer, config);
                }
            }
            // Layers with null or empty zone lists are dropped, so no empty group is shown.
            var layerGroups = projectConfiguration.ZoneLayers
                .Where(layer => layer.Zones?.Any() == true)
                .OrderBy(layer => layer.Name.Pad10())
                .Select(layer => GetZoneLayerGroup(layer, selectedZones))
                .ToList();
            return new SelectItemPopupPage(selectZonesText, layerGroups, config);
        }

        private static List<ListItem> GetZoneItems(APP_ZoneLayer layer, List<string> selectedZones)
        {
            // Sorting happens before Distinct, and LINQ-to-objects Distinct keeps first
            // occurrences in order, so the sorted order survives. Checked is true only when
            // selectedZones is non-null and holds the exact name under the default case-sensitive
            // string comparison.
            return layer.Zones
                .OrderBy(zone => zone.Name.Pad10())
                .Select(zone => zone.Name)
                .Distinct()
                .Select(zone => new ListItem
                {
                    Name = zone,
                    MatchName = zone,
                    Checked = selectedZones?.Contains(zone) == true
                })
                .ToList();
        }

        private static ViewModelSearchable<ListItem>.ItemGroup GetZoneLayerGroup(APP_ZoneLayer layer, List<string> selectedZones)
        {
            return new ViewModelSearchable<ListItem>.ItemGroup(GetZoneItems(layer, selectedZones))
            {
                Name = layer.Name
            };
        }

        /// <summary>
        /// Returns the first zone in layer order whose name is in zoneNames. It returns null when
        /// the layer or its zones are null or nothing matches. zoneNames must be non-null whenever
        /// the layer has zones.
        /// </summary>
        public static APP_Zone GetZone(List<string> zoneNames, APP_ZoneLayer layer)
        {
            return layer?.Zones?.FirstOrDefault(z => zoneNames.Contains(z.Name));
        }

        public static bool ZoneIsOnDrawing(BimSelection selection, APP_Zone zoneArea)
        {
            // The checks run in order, and the first one that decides wins. Blank drawing or level
            // IDs never count as a match, so two objects that both lack an ID are not treated as
            // sharing it. Both selection and zoneArea must be non-null.
            if(selection.BuildingBaseID != zoneArea.BuildingBaseID)
            {
                // The zone is on another site
                return false;
            }
            else if (selection.DrawingExternalID == zoneArea.DrawingExternalID && !string.IsNullOrWhiteSpace(zoneArea.DrawingExternalID))
            {
                // The zone is on the same drawing
                return true;
            }
            else if (selection.Level?.IsPlaced() == true && selection.LevelExternalID == zoneArea.LevelExternalID && !string.IsNullOrWhiteSpace(zoneArea.LevelExternalID))
            {
                // The zone is on the same level
                return true;
            }
            else if (selection.Level?.IsPlaced() == true && selection.Building?.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.DrawingOnly && zoneArea.WorldCoordinates?.Any() == true)
            {
                // It's a placed level and a drawing only model.
                // For placed levels the zone's drawing created an extra "pseudo level" at that elevation.
                return true;
            }

            // There was no match or it's on another building
            return false;
        }
    }
}
