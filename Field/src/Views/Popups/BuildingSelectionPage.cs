/*
 * Shows the project's buildings and areas from the BIM cache as a pick list, plus a "Map" entry
 * when map registrations are enabled, and raises BuildingSelected or MapSelected for the chosen
 * item. If the cache holds no buildings, it requests a cache update and fills the list from the
 * CacheChanged handler; pull-to-refresh follows the same path. Once items are set, a background
 * task fills each item's Detail with a count from the caller's ItemToCount function. Selecting or
 * cancelling sets IsPageClosed, which the background loop checks so it stops writing counts.
 */
using BIMProxy;
using Common.Caching;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    public class BuildingSelectionPage : SelectItemPopupPage
    {
        /// <summary>
        /// MatchName of the added map entry, which OnItemSelected uses to tell it apart from
        /// building items.
        /// </summary>
        private static readonly string MAP = "Map";
        private readonly BuildingData SelectedBuilding;
        private readonly bool IsPreviousSelectionMap;
        /// <summary>
        /// Written by the UI event handlers and read by the background count loop in SetData.
        /// </summary>
        private bool IsPageClosed;

        public event EventHandler<BuildingData> BuildingSelected;
        public event EventHandler MapSelected;

        /// <summary>
        /// Caller-supplied counter; when null, every item gets a count of 0 and an empty Detail.
        /// </summary>
        private Func<DrawingHierarchyItem, int> ItemToCount { get; }

        public BuildingSelectionPage(
          Func<DrawingHierarchyItem, int> itemToCount,
          BuildingData previousBuilding,
          bool isPreviousSelectionMap
        ) : base(configuration: new Configuration
        {
            IsPullToRefreshEnabled = true
        })
        {
            ItemToCount = itemToCount;
            SelectedBuilding = previousBuilding;
            IsPreviousSelectionMap = isPreviousSelectionMap;
            ItemSelected += OnItemSelected;
            Cancelled += OnCancelled;
            SetupItems();
            PulledToRefresh += PullToRefresh;
        }

        private void OnCancelled(object sender, EventArgs e)
        {
            IsPageClosed = true;
        }

        private void OnItemSelected(object sender, ListItem item)
        {
            IsPageClosed = true;

            // Every item other than the map entry is built by ToListItem with BuildingData in
            // Data, so the cast holds.
            if (item.MatchName == MAP)
            {
                MapSelected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BuildingSelected?.Invoke(this, (BuildingData)item.Data);
            }
        }

        private void SetupItems()
        {
            // A null list and an empty list both trigger a fetch instead of showing nothing.
            if (ProjectCache.Instance.Bim.Buildings == null || !ProjectCache.Instance.Bim.Buildings.Any())
            {
                ProjectCache.Instance.Bim.Update(false, true);
                // Both handlers remove themselves when they fire, so each update request fills
                // this page at most once.
                ProjectCache.Instance.Bim.CacheChanged += Cache_CacheChanged;
                ProjectCache.Instance.Bim.Failed += Cache_Failed;
                UpdateStatus();
            }
            else
            {
                SetData(ProjectCache.Instance.Bim.Buildings);
            }
        }

        private void Cache_Failed(object sender, object o)
        {
            // Unsubscribes on failure as well, so a later cache change does not refill the list
            // unless pull-to-refresh subscribes again.
            ProjectCache.Instance.Bim.CacheChanged -= Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed -= Cache_Failed;
            UpdateStatus();
        }

        private void Cache_CacheChanged(object sender, object o)
        {
            ProjectCache.Instance.Bim.CacheChanged -= Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed -= Cache_Failed;
            SetData(ProjectCache.Instance.Bim.Buildings);
            UpdateStatus();
            // The refresh flag drives UI state, so it is cleared through the main thread.
            Device.BeginInvokeOnMainThread(() => IsPullToRefreshing = false);
        }

        private void SetData(List<BuildingData> buildings)
        {
            // Null buildings give an empty list, so the map entry can still be added to it.
            List<ListItem> listItems = buildings?.Select(ToListItem).ToList() ?? new List<ListItem>();
            // Comparing with true treats a missing configuration or project as disabled.
            if (ProjectCache.Instance.ProjectConfiguration?.Project?.MapRegistrationsEnabled == true)
            {
                listItems.Add(new ListItem
                {
                    Name = L.T("Map"),
                    Image = "MapSelected.png",
                    MatchName = MAP,
                    Checked = IsPreviousSelectionMap
                });
            }

            // The name ordering is set before the items, so the map entry is placed by its
            // translated name and not by being appended last.
            ViewModel.SetOrderBy(SortType.NameAscending);
            ViewModel.SetCollectionFromList(listItems);

            // Counts run off the UI thread after the list is shown, and only a faulted task is
            // passed to ReportError.
            Task.Run(() =>
            {
                foreach (ListItem listItem in listItems)
                {
                    var count = 0;
                    if (listItem.Data is BuildingData data)
                    {
                        count = GetCount(data);
                    }
                    else if (listItem.MatchName == MAP)
                    {
                        // The map entry is counted with a bare hierarchy item of the building
                        // type.
                        count = ItemToCount?.Invoke(new DrawingHierarchyItem
                        {
                            Type = DrawingHierarchyTypeEnum.IFCBULDING,
                        }) ?? 0;
                    }

                    // Checked after the count and before the write, so closing the page during a
                    // slow count skips this write and the remaining items.
                    if (IsPageClosed)
                    {
                        break;
                    }

                    // A count of 3 shows "3", while 0 shows an empty Detail instead of "0".
                    listItem.Detail = count > 0 ? count.ToString() : "";
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void UpdateStatus()
        {
            ViewModel.UpdateNoDataWithDefaultBehaviour(ProjectCache.Instance.Bim, L.T("No locations"));
        }

        private ListItem ToListItem(BuildingData item)
        {
            // Blank names fall back to "Unnamed building" for IfcBuilding and "Unnamed area"
            // otherwise; when the previous pick was the map no building is checked, otherwise the
            // one whose Building.ID matches, and none when there was no previous building.
            return new ListItem
            {
                Name = !string.IsNullOrWhiteSpace(item.Building.Name) ? item.Building.Name : item.Building.ConstructionType == BuildingConstructionTypeEnum.IfcBuilding ? L.T("Unnamed building") : L.T("Unnamed area"),
                Data = item,
                Image = item.Building.ConstructionType == BuildingConstructionTypeEnum.IfcBuilding ? "BuildingSelected.png" : "RoadsSelected.png",
                Checked = IsPreviousSelectionMap != true && SelectedBuilding?.Building.ID == item.Building.ID
            };
        }

        private int GetCount(BuildingData building)
        {
            // Returns 0 for a null counter or a null or empty hierarchy; otherwise only the first
            // hierarchy node is counted.
            if (ItemToCount == null || !(building.DrawingHierarchy?.Any() ?? false))
            {
                return 0;
            }

            return ItemToCount(building.DrawingHierarchy.FirstOrDefault());
        }

        private void PullToRefresh(object sender, EventArgs e)
        {
            // Re-attaches the handlers that removed themselves after the last update, then asks
            // for a new update whose result replaces the list.
            ProjectCache.Instance.Bim.CacheChanged += Cache_CacheChanged;
            ProjectCache.Instance.Bim.Failed += Cache_Failed;
            ProjectCache.Instance.Bim.Update(false, true);
        }
    }
}
