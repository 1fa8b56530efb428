/*
 * Loads one activity's overview from the web service and exposes it as bindable text: title,
 * status, description, zone, floor, building and section headings. It also exposes a floating
 * action button whose command only raises FabClicked. LoadActivityOverviewData fetches the data,
 * fills the properties, resolves the zone ID and building name from the project cache, and enables
 * the button as its last step. SetStatus posts a new status, raises StatusChanged, and reports the
 * outcome through its return value.
 */
using System;
using Field.Service;
using Common.ViewModels;
using Common.Utilities;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class ActivityOverviewViewModel : ViewModelBase
    {
        private readonly int ActivityId;
        public APP_ActivityOverview ActivityOverviewData;

        private string _DetailsTitleText;
        public string DetailsTitleText { get => _DetailsTitleText; set { _DetailsTitleText = value; OnPropertyChanged("DetailsTitleText"); } }

        public string _DetailsStatusText;

        public string DetailsStatusText { get => _DetailsStatusText; set { _DetailsStatusText = value; OnPropertyChanged("DetailsStatusText"); } }

        public string _DetailsMainText;
        public string DetailsMainText { get => _DetailsMainText; set { _DetailsMainText = value; OnPropertyChanged("DetailsMainText"); } }

        public bool _ShowFab;
        public bool ShowFab { get => _ShowFab; set { _ShowFab = value; OnPropertyChanged("ShowFab"); } }

        public bool _IsFabEnabled;
        public bool IsFabEnabled { get => _IsFabEnabled; set { _IsFabEnabled = value; OnPropertyChanged("IsFabEnabled"); } }

        public ICommand _FabCommand;
        public ICommand FabCommand { get => _FabCommand; set { _FabCommand = value; OnPropertyChanged("FabCommand"); } }

        public string _ZoneName;
        public string ZoneName { get => _ZoneName; set { _ZoneName = value; OnPropertyChanged("ZoneName"); } }

        public string _Floor;
        public string Floor { get => _Floor; set { _Floor = value; OnPropertyChanged("Floor"); } }

        public string _Building;
        public string Building { get => _Building; set { _Building = value; OnPropertyChanged("Building"); } }

        public string _SafetyTipsTitle;
        public string SafetyTipsTitle { get => _SafetyTipsTitle; set { _SafetyTipsTitle = value; OnPropertyChanged("SafetyTipsTitle"); } }

        public string _TestPlanHeader;
        public string TestPlanHeader { get => _TestPlanHeader; set { _TestPlanHeader = value; OnPropertyChanged("TestPlanHeader"); } }

        public string _AttachmentsTitle;
        public string AttachmentsTitle { get => _AttachmentsTitle; set { _AttachmentsTitle = value; OnPropertyChanged("AttachmentsTitle"); } }

        /// <summary>
        /// Set from the cached zone found by ZoneName during loading. It keeps its previous value
        /// if that lookup fails.
        /// </summary>
        public int ZoneID;

        public bool ShowDescription { get { return !string.IsNullOrWhiteSpace(DetailsMainText); } }
        /// <summary>
        /// Reads ActivityOverviewData directly, so it needs a successful load first.
        /// </summary>
        public bool ShowTestPlan { get { return ActivityOverviewData.SelectedControlItemCounts.Count > 0; } }

        public event EventHandler FabClicked;
        public event EventHandler StatusChanged;

        public ActivityOverviewViewModel(int activityId)
        {
            ActivityId = activityId;
            ShowFab = false;
            IsFabEnabled = false;

            // The command carries no logic of its own; the page subscribes to FabClicked and
            // receives null event args.
            FabCommand = new Xamarin.Forms.Command(() =>
            {
                FabClicked?.Invoke(this, null);
            });

            PullToRefreshCommand = new Xamarin.Forms.Command(async () =>
            {
                await LoadActivityOverviewData();
            });
        }

        /// <summary>
        /// Loads activity overview data from web service and updates UI
        /// </summary>
        /// <returns></returns>
        public async Task LoadActivityOverviewData()
        {
            // Both flags are raised and announced before the fetch so the page shows its loading
            // state.
            IsBusy = NoData = true;
            SetStatusChanged();

            try
            {
                ActivityOverviewData = await GetActivityOverviewData();

                //load main area data
                DetailsTitleText = ActivityOverviewData.Title;
                DetailsStatusText = ActivityOverviewData.Status.ToString();
                DetailsMainText = ActivityOverviewData.Description;
                SafetyTipsTitle = "Safety Tips";
                TestPlanHeader = "Test Plan";
                AttachmentsTitle = "Attachments";

                //load location data
                ZoneName = ActivityOverviewData.ZoneName;
                // Floor and ZoneName are set before the cache lookups below, so they keep their
                // new values even if those lookups throw.
                Floor = ActivityOverviewData.Floor;

                // The zone is looked up by name in the cached project configuration and the
                // building through the cached BIM data. An exception in either one goes to the
                // catch block.
                var zone = Caching.ProjectCache.Instance.ProjectConfiguration.GetZoneByName(ZoneName);
                ZoneID = zone.ID;
                var buildingData = Caching.ProjectCache.Instance.Bim.GetBuildingData(zone.BuildingBaseID);
                Building = buildingData.Building.Name;

                // These are reached only when every earlier step succeeds. After a failure they
                // keep their old values, which is false if no load has succeeded yet.
                ShowFab = true;
                IsFabEnabled = true;
            }
            catch (Exception)
            {
                NoDataText = L.T("An error occurred");
            }
            finally
            {
                IsBusy = NoData = false;
                UpdateNoData(false, false);

                // Raises a change notification under this method's name for any listener watching
                // that name.
                OnPropertyChanged(nameof(LoadActivityOverviewData));
            }
        }

        /// <summary>
        /// Retrieves activity overview data from web service
        /// </summary>
        /// <returns></returns>
        public async Task<APP_ActivityOverview> GetActivityOverviewData()
        {
            APP_ActivityOverview activityOverview = (await Services.WS.Field.GetActivityOverviewAsync(ActivityId)).Value;
            return activityOverview;
        }

        /// <summary>
        /// Sets status for an activity
        /// </summary>
        /// <returns></returns>
        public async Task<string> SetStatus(ActivityStatusEnum status)
        {
            try
            {
                // Returns null on success and the exception message on failure. IsBusy is cleared
                // in both cases. No local data is updated here, so StatusChanged listeners must
                // reload to see the new status.
                IsBusy = true;

                await Services.WS.Field.SetStatusForActivityAsync(ActivityId, status);

                StatusChanged?.Invoke(this, EventArgs.Empty);

                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void AddRoadblock_Handler()
        {
        }
    }
}
