/*
 * Shows a selectable list of activities and opens a detail page for the chosen one. While that
 * page is open, each status change it reports reloads this list, and both of its event handlers
 * are detached once it is popped.
 */
using Field.Models;
using Field.ViewModels;
using System;
using System.Threading.Tasks;
using Common.Controls;
using Common.Extensions;
using Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    public class ActivityListPage : SelectItemPage
    {
        private ActivityListViewModel ViewModel => base.ViewModel as ActivityListViewModel;

        public ActivityListPage() : base(new ActivityListViewModel(), null)
        {
            // Starts the first load on a thread-pool thread without awaiting it, so the page can
            // appear before the list is filled.
            Task.Run(() => ViewModel?.Update());
        }

        protected override void OnItemSelected(ListItem selectedItem)
        {
            // Null selections and items whose Data is not an int are ignored.
            if (selectedItem?.Data is int activityId)
            {
                var activityPage = new ActivityPage(activityId, false);
                activityPage.StatusChanged += ActivityPage_StatusChanged;
                activityPage.Popped += ActivityPage_Popped;
                Navigation.PushAsyncFixed(activityPage, true);
            }
        }

        private void ActivityPage_Popped(object sender, EventArgs e)
        {
            var activityPage = (ActivityPage)sender;

            // Detaching here stops a popped page from triggering further reloads of this list.
            activityPage.StatusChanged -= ActivityPage_StatusChanged;
            activityPage.Popped -= ActivityPage_Popped;
        }

        private async void ActivityPage_StatusChanged(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.Update();
            }
        }
    }
}
