/*
 * Shows a landing page for one room, loading its data from the web service once at construction
 * and handing the results to the base LandingPage. The loaded property groups feed the element
 * info popup. The building and room IDs kept from the constructor are passed on to each control
 * plan page.
 */
using System;
using System.Collections.Generic;
using Field.ViewModels;
using Common.Utilities;
using Field.Service;
using Field.Services;
using Common.DependencyServices;
using Field.Views.Popups;
using Common.Extensions;
using Xamarin.Forms;

namespace Field.Views
{
    public class RoomLandingPage : LandingPage
    {
        public String RoomName;
        public int BuildingBaseID;
        String RoomExternalID;
        List<APP_PropertyGroup> Properties;

        public RoomLandingPage(int buildingBaseID, string roomExternalID, String roomDisplayName, bool showRegistrations = true, bool openedWithQRCode = false)
        : base(roomDisplayName, showRegistrations, openedWithQRCode)
        {
            InfoSectionName = L.T("Room information");
            RoomName = roomDisplayName;
            BuildingBaseID = buildingBaseID;
            RoomExternalID = roomExternalID;

            // Fire-and-forget load. Properties stays null until the data arrives, so
            // ShowElementInfo receives null if it is opened before then.
            LoadRemoteData(buildingBaseID, roomExternalID);
        }

        protected override async void ShowControlPlan(APP_ControlPlan controlPlan)
        {
            // Throws KeyNotFoundException if the plan's ID has no entry in ControlPlanToItemIDs.
            var items = ControlPlanToItemIDs[controlPlan.ID];
            // The room's external ID, not its display name, identifies the room to the control
            // plan page.
            await Navigation.PushAsyncFixed(new ControlPlanPage(controlPlan.ID, BuildingBaseID, RoomExternalID, items));
        }

        protected override void ShowElementInfo()
        {
            var popup = new ElementInfoPage(Properties);
            popup.Popped += OnElementInfoPopped;
            Navigation.PushPopupAsyncFixed(popup);
        }

        async void LoadRemoteData(int buildingBaseID, string roomExternalID)
        {
            // Busy status is set first. The no-connection, null-data and exception paths each
            // replace it with an error status.
            this.UpdateStatus(true);

            try
            {
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    this.ShowErrorStatus(L.T("No internet connection"), null);
                    return;
                }
                var e = await WS.Field.GetRoomLandingDataQRAsync(buildingBaseID, roomExternalID);
                var landingData = e.Value;
                // With null landing data an error status is shown.
                if (landingData != null)
                {
                    // Properties and the URL are stored before ShowLandingData runs, so both are
                    // already set when the landing data is shown.
                    Properties = landingData.Properties;
                    DRofusURL = landingData.DRofusURL;
                    ShowProperties = true;
                    ShowLandingData(landingData);
                }
                else
                {
                    this.ShowErrorStatus();
                }
            }
            catch (Exception)
            {
                this.ShowErrorStatus();
            }
        }
    }
}
