/*
 * Main view model for one activity. RefreshActivityData loads the overview from the web service
 * and fills the title, roadblocks, location, status and the attachment and control-plan flags. It
 * also resolves the zone ID and building name from the project cache. Status moves forward one
 * enum member at a time: NextStatus is the member after CurrentStatus, and SetStatus posts either
 * that status or a given one, then recomputes NextStatus and the status button. The button is
 * disabled and grey once the last status is reached.
 */
using System;
using Field.Service;
using Common.Utilities;
using Common.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;


namespace Field.ViewModels
{
    public class ActivityViewModel : ViewModelBase
    {
        private string _DetailsTitleText;
        public string DetailsTitleText { get => _DetailsTitleText; set { _DetailsTitleText = value; OnPropertyChanged("DetailsTitleText"); } }

        private string _DetailsMainText;
        public string DetailsMainText { get => _DetailsMainText; set { _DetailsMainText = value; OnPropertyChanged("DetailsMainText"); } }

        /// <summary>
        /// Falls back to the localized "No description" when the description is null or empty.
        /// </summary>
        public string DetailsDescriptionText { get => !string.IsNullOrEmpty(ActivityOverviewData?.Description) ? ActivityOverviewData?.Description : L.UT("No description"); }
        /// <summary>
        /// For example, zone "Zone A" and floor "2" give "Zone A, 2"; if both are null the text is
        /// just ", ".
        /// </summary>
        public string DetailsLocationText { get => $"{ZoneName}, {Floor}"; }

        private string _ZoneName;
        /// <summary>
        /// The setters for ZoneName and Floor also announce DetailsLocationText, because that text
        /// is built from both.
        /// </summary>
        public string ZoneName { get => _ZoneName; set { _ZoneName = value; OnPropertyChanged("ZoneName"); OnPropertyChanged("DetailsLocationText"); } }

        public string _Floor;
        public string Floor { get => _Floor; set { _Floor = value; OnPropertyChanged("Floor"); OnPropertyChanged("DetailsLocationText"); } }

        private string _Building;
        public string Building { get => _Building; set { _Building = value; OnPropertyChanged("Building"); } }

        private string _StatusButtonTitle;
        public string StatusButtonTitle { get => _StatusButtonTitle; set { _StatusButtonTitle = value; OnPropertyChanged("StatusButtonTitle"); } }

        private bool _IsStatusButtonEnabled;
        /// <summary>
        /// Also announces StatusButtonBackgroundColor, because that colour depends on this flag.
        /// </summary>
        public bool IsStatusButtonEnabled { get => _IsStatusButtonEnabled; set { _IsStatusButtonEnabled = value; OnPropertyChanged("IsStatusButtonEnabled"); OnPropertyChanged("StatusButtonBackgroundColor"); } }

        private ActivityStatusEnum _CurrentStatus;
        public ActivityStatusEnum CurrentStatus { get => _CurrentStatus; set { _CurrentStatus = value; OnPropertyChanged("CurrentStatus"); } }

        private List<APP_ActivityRoadBlockItem> _RoadblockItems;
        public List<APP_ActivityRoadBlockItem> RoadblockItems { get => _RoadblockItems; set { _RoadblockItems = value; OnPropertyChanged("RoadblockItems"); } }

        public int ActivityID;
        public int ZoneID;
        public APP_ActivityOverview ActivityOverviewData { get; set; }

        readonly string Finished = L.UT("Finished");

        public ActivityStatusEnum NextStatus;

        /// <summary>
        /// The comparison with true turns a null overview or file list into false.
        /// </summary>
        public bool ShowAttachments => ActivityOverviewData?.Files?.Any() == true;

        public bool ShowControlPlan =>
            ActivityOverviewData?.SelectedControlItemCounts?.Any() == true;

        public string ControlPlanName => ControlPlan?.Name;

        /// <summary>
        /// Uses only the first selected item's ControlPlanItemID to find the plan. Returns null
        /// when there are no selected items or no control plans are cached.
        /// </summary>
        APP_ControlPlan ControlPlan
        {
            get
            {
                if (!ShowControlPlan || Caching.ProjectCache.Instance.ControlPlanConfiguration.ControlPlans == null)
                    return null;
                
                return Caching.ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanFromItemID(
                    ActivityOverviewData.SelectedControlItemCounts.First().ControlPlanItemID);
            }
        }

        public List<APP_ActivityControlPlanItem> ControlPlanItems => ActivityOverviewData?.SelectedControlItemCounts;

        public Color StatusButtonBackgroundColor
        {
            get
            {
                // Grey marks the disabled state; otherwise the button uses the app's green colour.
                if (!IsStatusButtonEnabled)
                    return Color.Gray;

                return CalbedexUtil.CalbedexGreenColor;
            }
        }
        public event EventHandler StatusChanged;

        public ActivityViewModel(int activityID)
        {
            ActivityID = activityID;

            PullToRefreshCommand = new Xamarin.Forms.Command(async () =>
            {
                await RefreshActivityData();
            });
        }

        /// <summary>
        /// Refresh activity data from web service
        /// </summary>
        /// <returns></returns>
        public async Task RefreshActivityData()
        {
            // NoData stays true unless the whole load succeeds; a zone or building not (yet) cached
            // leaves ZoneID and Building empty.
            IsBusy = NoData = true;
            SetStatusChanged();

            try
            {
                ActivityOverviewData = await GetActivityOverviewData();

                DetailsTitleText = ActivityOverviewData.Title;
                PageTitle = ActivityOverviewData.Title;
                RoadblockItems = ActivityOverviewData.RoadBlockItems;

                ZoneName = ActivityOverviewData.ZoneName;
                Floor = ActivityOverviewData.Floor;
                CurrentStatus = ActivityOverviewData.Status;
                // This must follow the CurrentStatus assignment, and UpdateStatusButton needs both
                // values.
                NextStatus = GetNextStatus();

                UpdateStatusButton();

                //update attachments
                OnPropertyChanged(nameof(ShowAttachments));
                
                //update control plan
                OnPropertyChanged(nameof(ShowControlPlan));
                // ActivityOverviewData is a plain auto-property that raises no notifications.
                // Every value derived from it is announced by hand here, so a new derived property
                // needs its own call.
                OnPropertyChanged(nameof(ControlPlanName));
                OnPropertyChanged(nameof(ControlPlanItems));

                OnPropertyChanged(nameof(DetailsDescriptionText));
                
                //load location data
                var zone = Caching.ProjectCache.Instance.ProjectConfiguration.GetAllZones()?.FirstOrDefault(z => z.Name == ZoneName);
                // The zone is matched by exact name. When none matches, or no zones are cached,
                // ZoneID becomes 0 and Building becomes null.
                ZoneID = zone?.ID ?? 0;
                Building = zone == null ? null : Caching.ProjectCache.Instance.Bim.GetBuildingData(zone.BuildingBaseID)?.Building?.Name;

                // Reached only after every step above succeeds, so any exception leaves NoData
                // true.
                NoData = false;
            }
            catch (Exception)
            {
                NoDataText = L.T("An error occurred");
                NoData = true;
            }
            finally
            {
                IsBusy = false;
                SetStatusChanged();
            }
        }

        /// <summary>
        /// Retrieves activity overview data from web service
        /// </summary>
        /// <returns></returns>
        public async Task<APP_ActivityOverview> GetActivityOverviewData()
        {
            return (await Services.WS.Field.GetActivityOverviewAsync(ActivityID)).Value;
        }

        /// <summary>
        /// Sets status for an activity
        /// </summary>
        /// <returns></returns>
        public async Task<string> SetStatus(ActivityStatusEnum? status = null)
        {
            try
            {
                IsBusy = true;

                // With no argument, the precomputed NextStatus is posted. CurrentStatus changes
                // only after the service call returns. On an exception the message is returned and
                // the status, next status and button stay unchanged.
                if (status == null)
                {
                    await Services.WS.Field.SetStatusForActivityAsync(ActivityID, NextStatus);
                    CurrentStatus = NextStatus;
                }
                else
                {
                    await Services.WS.Field.SetStatusForActivityAsync(ActivityID, status.Value);
                    CurrentStatus = status.Value;
                }

                NextStatus = GetNextStatus();

                UpdateStatusButton();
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

        /// <summary>
        /// Returns the next ActivityStatusEnum compared to the current one
        /// </summary>
        /// <returns></returns>
        private ActivityStatusEnum GetNextStatus()
        {
            // Enum.GetValues returns the members sorted by their underlying value, so "next" means
            // the next higher value. For members 0, 1 and 2, a current status of 1 gives 2, and 2
            // gives 2 again.
            var statusList = Enum.GetValues(typeof(ActivityStatusEnum));
            var currentStatusIndex = Array.IndexOf(statusList, CurrentStatus);

            // A status that is not a defined member makes IndexOf return -1, so the increment
            // below selects the first member.
            if (currentStatusIndex == statusList.Length - 1)
            {
                return CurrentStatus;
            }

            currentStatusIndex++;
            return (ActivityStatusEnum)statusList.GetValue(currentStatusIndex);
        }

        /// <summary>
        /// Updates status button title and enabled state
        /// </summary>
        private void UpdateStatusButton()
        {
            // Equal values happen only at the last status, which disables the button. In both
            // branches the title is the enum name taken from ToString.
            if (NextStatus == CurrentStatus)
            {
                IsStatusButtonEnabled = false;
                StatusButtonTitle = NextStatus.ToString();
                return;
            }

            IsStatusButtonEnabled = true;
            StatusButtonTitle = NextStatus.ToString();
        }
    }
}
