/*
 * Backs a zone's 3D overview screen. The constructor looks up the zone in the project cache,
 * builds the BIM selection from it, and flattens its world coordinates into 2D points. Activities
 * come in two steps: LoadActivityOverview fetches them from the web service, then SetListData
 * sorts them and fills ItemsSource, so it must be called after the fetch. LoadThreeDViewer loads
 * the building model at most once per building and reports the outcome through BuildingLoaded or
 * FailedLoadingBuilding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Common.BimEngine;
using static Common.BimEngine.Loader;
using Common.Caching;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Calbedex.Shared.Geometry2D;
using Field.Caching;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class Activity3DOverviewViewModel : ViewModelBase
    {
        public event EventHandler BuildingLoaded;
        public event EventHandler FailedLoadingBuilding;

        public BimSelection Selection;
        /// <summary>
        /// ID of the building whose model was last requested; -1 means none, which forces the next
        /// LoadThreeDViewer call to load.
        /// </summary>
        int Loaded3DBuilding = -1;
        public LoadedModelData FreeModelData { get; private set; }
        public int ViewFilterID { get; set; }
        public APP_Zone Zone;
        public List<Double2> ZoneWorldCoordinates;

        public APP_ActivityItemsForZone ZoneActivities { get; private set; }
        private ObservableCollection<ActivityItem> itemsSource = new ObservableCollection<ActivityItem>();
        public ObservableCollection<ActivityItem> ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; OnPropertyChanged(); }
        }

        public Activity3DOverviewViewModel(int zoneID)
        {
            PageTitle = "Zone 3D";
            Zone = ProjectCache.Instance.ProjectConfiguration?.GetZone(zoneID);
            if (Zone != null) Selection = BimSelection.From(Zone.BuildingBaseID, Zone.LevelExternalID);
            ZoneWorldCoordinates = new List<Double2>();
            // WorldCoordinates is a flat list of triples, and the first and third value of each
            // become one point, e.g. [1,5,2, 3,5,4] gives (1,2) and (3,4). When Zone is null the
            // lifted comparison is false, so the loop is skipped and the list stays empty.
            for (int i = 0; i < Zone?.WorldCoordinates.Count; i += 3)
            {
                ZoneWorldCoordinates.Add(new Double2(Zone.WorldCoordinates[i], Zone.WorldCoordinates[i + 2]));
            }
        }

        public async Task LoadActivityOverview()
        {
            try
            {
                // Failures are only logged, so ZoneActivities keeps its previous value (null
                // before any success) and SetListData then does nothing.
                ZoneActivities = (await Services.WS.Field.GetActivitiesForZoneAsync(Zone.ID)).Value;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void SetListData()
        {
            if (ZoneActivities == null)
                return;
            // Sorts the fetched list in place by ascending StageIndex before it is wrapped.
            ZoneActivities.Activities.Sort((a,b) => a.StageIndex.CompareTo(b.StageIndex));
            ItemsSource = new ObservableCollection<ActivityItem>( ZoneActivities.Activities?.Select(a => new ActivityItem(a)));
        }

        public void LoadThreeDViewer(bool force = false)
        {
            // A reload happens only when forced, when the selected building differs from the last
            // one requested, or when no model is held yet; otherwise the cached model is reused.
            if (force || Selection.Building.ID != Loaded3DBuilding || FreeModelData == null)
            {
                Loaded3DBuilding = Selection.Building.ID;
                Common.BimEngine.Loader.Load(Selection.BuildingBaseID, delegate (LoadedModelData lmd)
                {
                    FreeModelData = lmd;

                    BuildingLoaded?.Invoke(this, EventArgs.Empty);
                }, delegate (string err)
                {
                    // Resetting to -1 on failure makes the next call retry the load instead of
                    // treating the building as current.
                    Loaded3DBuilding = -1;
                    FailedLoadingBuilding?.Invoke(this, EventArgs.Empty);
                });
            }
            else if (FreeModelData != null)
            {
                // The model is already in memory, so listeners are told at once without calling
                // the loader.
                BuildingLoaded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
