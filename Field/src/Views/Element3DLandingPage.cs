/*
 * Shows the landing page for one building element, identified by building base ID and unique
 * element ID, and starts loading its data from the web service in the constructor. A successful
 * load keeps the element's property groups for the info popup and passes the rest to the base
 * LandingPage. No connection, a null result or any exception ends in an error status. Control
 * plans open a ControlPlanPage with the item IDs recorded for that plan.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Field.Service;
using Field.Services;
using Field.Views.Popups;
using Xamarin.Forms;

namespace Field.Views
{
    public class Element3DLandingPage : LandingPage
    {
        public int BuildingBaseID;
        public string ElementUniqueID;
        /// <summary>
        /// Set only by a successful LoadRemoteData; until then it is null and ShowElementInfo hands
        /// null to ElementInfoPage.
        /// </summary>
        private List<APP_PropertyGroup> Properties;
        
        public Element3DLandingPage(int buildingBaseID, string elementUniqueID, string elementName, bool showRegistrations = true, bool openedWithQRCode = false) : base(elementName, showRegistrations, openedWithQRCode)
        {
            InfoSectionName = L.T("Element information");
            BuildingBaseID = buildingBaseID;
            ElementUniqueID = elementUniqueID;
            // The load is async void, so the constructor returns before the data arrives.
            LoadRemoteData(buildingBaseID, elementUniqueID);
        }

        protected override async void ShowControlPlan(APP_ControlPlan controlPlan)
        {
            var ids = ControlPlanToItemIDs[controlPlan.ID];
            await PageExtensions.PushAsyncFixed(Navigation, new ControlPlanPage(controlPlan.ID, ElementUniqueID, ids));
        }

        protected override void ShowElementInfo()
        {
            var page = new ElementInfoPage(Properties);
            page.Popped += OnElementInfoPopped;
            PageExtensions.PushPopupAsyncFixed(Navigation, page);
        }

        private async void LoadRemoteData(int buildingBaseId, string elementUniqueId)
        {
            UpdateStatus(true);
            try
            {
                ShowProperties = true;
                // Checked after UpdateStatus(true), so when offline the busy state is replaced by
                // the error status.
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                {
                    ShowErrorStatus(L.T("No internet connection"), null);
                    return;
                }

                var landingData = (await WS.Field.GetBuildingElementLandingDataQRAsync(buildingBaseId, elementUniqueId)).Value;

                // A null result shows an error status.
                if (landingData != null)
                {
                    Properties = landingData.Properties;
                    DRofusURL = landingData.DRofusURL;
                    ShowProperties = true;
                    ShowLandingData(landingData);
                }
                else
                {
                    ShowErrorStatus();
                }
            }
            catch (Exception)
            {
                ShowErrorStatus();
            }
        }
    }
}
