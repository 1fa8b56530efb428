/*
 * Holds one activity's base data and reloads it by the stored activity ID, either on
 * pull-to-refresh or through Update. LoadActivityBaseData raises the busy and no-data flags,
 * fetches from the web service, and on failure keeps the previous data and only sets an error
 * text. Update then clears both flags again and calls UpdateNoData.
 */
using Field.Service;
using Common.Utilities;
using Common.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class ActivityBaseDataViewModel : ViewModelBase
    {
        public APP_ActivityBaseData ActivityBaseData;
        private readonly int ActivityID;

        public ActivityBaseDataViewModel(APP_ActivityBaseData baseData, int activityID)
        {
            ActivityID = activityID;
            ActivityBaseData = baseData;

            PullToRefreshCommand = new Command(async () =>
            {
                IsPullingToRefresh = true;
                await Update();
            });
        }

        private async Task LoadActivityBaseData()
        {
            IsBusy = NoData = true;
            SetStatusChanged();

            try
            {
                // If the call throws, ActivityBaseData keeps its previous value, which may be the
                // one passed to the constructor.
                ActivityBaseData = (await Services.WS.Field.GetActivityBaseDataAsync(ActivityID)).Value;
            }
            catch (Exception)
            {
                NoDataText = L.T("An error occurred");
            }
            finally
            {
                IsBusy = NoData = false;
                SetStatusChanged();
            }
        }

        public async Task Update()
        {
            await LoadActivityBaseData();
            IsBusy = NoData = false;
            UpdateNoData(false, false);
        }
    }
}
