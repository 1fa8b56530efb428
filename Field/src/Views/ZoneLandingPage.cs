/*
 * Builds the landing page for one zone, named by the string passed in. The constructor sets the
 * info section title and the zone name, then starts the remote load without waiting for it. That
 * load sets a busy status, checks for internet, fetches the zone's landing data and shows either
 * the data or an error status. Opening a control plan looks up its item IDs and the zone's
 * building, then pushes a control-plan page.
 */
using CalbedexShared;
using Field.Caching;
using Common.Extensions;
using System;
using Common.Utilities;
using Xamarin.Forms;

using static Field.Services.WS;
using Common.DependencyServices;
using Field.Service;

namespace Field.Views
{
    /// <summary>
    /// Landing page for a building zone.
    /// </summary>
    public class ZoneLandingPage : LandingPage
    {
        public string ZoneName { get; }

        public ZoneLandingPage(string zoneName, bool showRegistrations = true, bool openedWithQRCode = false) : base(zoneName, showRegistrations, openedWithQRCode)
        {
            InfoSectionName = L.T("Zone information");

            ZoneName = zoneName;
            // The constructor returns before the data arrives; results reach the page only through
            // the status and show calls in LoadRemoteData.
            LoadRemoteData(zoneName);
        }

        private async void LoadRemoteData(string zoneName)
        {
            // Busy status is set first, and each path below ends in either ShowLandingData or
            // ShowErrorStatus.
            UpdateStatus(true);

            try
            {
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    // Being offline returns early with its own message, while the other failures
                    // use the parameterless error status.
                    ShowErrorStatus(L.T("No internet connection"));
                    return;
                }

                var landingData = (await global::Field.Services.WS.Field.GetZoneLandingDataAsync(zoneName)).Value;
                // A null result shows an error status.
                if (landingData != null)
                {
                    ShowLandingData(landingData);
                }
                else
                {
                    ShowErrorStatus();
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown while showing the data, ends in the same
                // generic error status.
                ShowErrorStatus();
            }
        }


        /// <summary>
        /// A zone has no properties: ShowProperties stays false, so no row leads here.
        /// </summary>
        protected override void ShowElementInfo()
        {
        }

        protected async override void ShowControlPlan(APP_ControlPlan controlPlan)
        {

            // The item IDs come from the ControlPlanToItemIDs map, keyed by the plan's ID.
            var itemsGuids = ControlPlanToItemIDs[controlPlan.ID];

            // If the zone name is not found in the cached project configuration, buildingID is
            // null and the control-plan page receives null.
            var buildingID = ProjectCache.Instance.ProjectConfiguration.GetZoneByName(ZoneName)?.BuildingBaseID;
            await Navigation.PushAsyncFixed(new ControlPlanPage(controlPlan.ID, ZoneName, buildingID, itemsGuids));
        }
    }
}
