/*
 * Builds the user's grouped activity list. Update fetches the user's activities from the web
 * service and groups started, ready and upcoming activities into named sections, in that order,
 * leaving out empty groups. It then passes the sections to the base list. An empty result or an
 * exception shows an error status instead. Each row stores the activity ID as its Data so that
 * selecting it can navigate to that activity.
 */
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Field.ViewModels
{
    public class ActivityListViewModel : SelectItemViewModel
    {
        public ActivityListViewModel()
        {
            PageTitle = L.T("Activities");
        }

        public async Task Update()
        {
            UpdateStatus(true);

            try
            {
                APP_UserActivities myActivities = (await Services.WS.Field.GetUserActivitiesAsync()).Value;

                SetUpListItems(myActivities);
                UpdateStatus(false);

                // Empty groups are never added, so the count is zero only when all three lists are
                // empty.
                if (GroupedItems.Count == 0)
                {
                    ShowErrorStatus(L.T("No data"));
                }
            }
            catch (Exception)
            {
                // The busy status is cleared first, so the error replaces the loading state.
                UpdateStatus(false);
                ShowErrorStatus(L.T("An error occurred"));
            }
        }

        private void SetUpListItems(APP_UserActivities myActivities)
        {
            List<ItemGroup> itemGroups = new List<ItemGroup>();
            
            // Each check reads Count directly, so each of the three lists must be non-null in the
            // service response.
            if (myActivities.StartedActivityItemsGroup.Count > 0)
            {
                itemGroups.Add(ToItemGroup(myActivities.StartedActivityItemsGroup, "Started activities"));
            }
            if (myActivities.ReadyActivityItemsGroup.Count > 0)
            {
                itemGroups.Add(ToItemGroup(myActivities.ReadyActivityItemsGroup, "Ready activities"));
            }
            if (myActivities.UpcomingActivityItemsGroup.Count > 0)
            {
                itemGroups.Add(ToItemGroup(myActivities.UpcomingActivityItemsGroup, "Next Upcoming activities"));
            }
            
            SetCollectionFromList(itemGroups);
        }

        private ItemGroup ToItemGroup(List<APP_ActivityItem> activities, string name)
        {
            return new ItemGroup(activities.Select(ToListItem)) { Name = name };
        }

        private ListItem ToListItem(APP_ActivityItem activity)
        {
            // The detail spans two lines, for example "Stage: 2" and "Zone: A1".
            return new ListItem
            {
                Name = activity.Title,
                VerticalDetail = $"Stage: {activity.StageIndex}\nZone: {activity.ZoneName}",
                Data = activity.ID,
                Navigate = true
            };
        }
    }
}
