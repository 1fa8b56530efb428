/*
 * Extension helpers for the modules tab UI: FindDrawingPage unwraps a page until it reaches a
 * DrawingPage, and TabName and TabIcon map each FieldTab value to its display label and its image
 * file. TabName and TabIcon are separate switches, so a tab value must be listed in both to get a
 * label and an icon. A value missing from a switch keeps the default assigned before it.
 */
using System.Linq;
using Common.Models;
using Field.Caching.Synchronization;
using Field.Views;
using Xamarin.Forms;
using Common.Utilities;
using Common.Caching.Synchronization;
using Field.Service;

namespace Field.Utilities
{
    /// <summary>
    /// Utility class for Modules offline
    /// </summary>
    public static class ModulesUtilities
    {
        /// <summary>
        /// Attempts to get a drawing object from a page. Will get all the relevant pages if it is not found immediately.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static DrawingPage FindDrawingPage(this Page page)
        {
            // A page that is itself a DrawingPage is returned as is. The as-cast yields null for a
            // null page or any other page type, so a null page falls through both checks and ends
            // with null.
            DrawingPage dP = page as DrawingPage;
            if (dP != null) return dP;

            //iOS puts DrawingPage in a NavigationPage
            NavigationPage nP = page as NavigationPage;
            if (nP != null)
            {
                // Recurses on the top page of the navigation stack, so nested NavigationPages are
                // unwrapped one level per call. An empty stack gives LastOrDefault null, which the
                // recursion turns into a null result.
                dP = FindDrawingPage(nP.Navigation.NavigationStack.LastOrDefault());
                if (dP != null) return dP;
            }
            return null;
        }

        /// <summary>
        /// Labels go through L.T except for the FileStore tab, which stays "Box". Activities, and
        /// any other value without a case, keeps "Unnamed".
        /// </summary>
        public static string TabName(this ModulesTabbedPage.FieldTab fieldTab, bool withEndpoint = true)
        {
            var tabName = "Unnamed";
            switch (fieldTab)
            {
                case ModulesTabbedPage.FieldTab.Tasks:
                    tabName = L.T("Tasks");
                    break;
                case ModulesTabbedPage.FieldTab.Forms:
                    tabName = L.T("Forms");
                    break;
                case ModulesTabbedPage.FieldTab.Locations:
                    tabName = L.T("Locations");
                    break;
                case ModulesTabbedPage.FieldTab.FileStore:
                    tabName = "Box";
                    break;
                case ModulesTabbedPage.FieldTab.FreeBimUsers:
                    tabName = L.T("Users");
                    break;
                case ModulesTabbedPage.FieldTab.FreeBimPromotion:
                    tabName = L.T("More features");
                    break;
                case ModulesTabbedPage.FieldTab.Modules:
                    tabName = L.T("More (modules)", "More");
                    break;
                case ModulesTabbedPage.FieldTab.Dashboard:
                    tabName = L.T("Home");
                    break;
            }
            
            // With withEndpoint true and UserData.EndPoint set to "test", the Tasks tab becomes
            // the translated "Tasks" followed by " (test)". A null or empty endpoint adds nothing.
            if (withEndpoint)
            {
                tabName += string.IsNullOrEmpty(UserData.EndPoint) ? "" : " (" + UserData.EndPoint + ")";
            }

            return tabName;
        }

        public static string TabIcon(this ModulesTabbedPage.FieldTab fieldTab)
        {
            // Info.png is returned for any value without a case below. Every mapped icon uses its
            // Selected variant.
            var tabIcon = "Info.png";
            switch (fieldTab)
            {
                case ModulesTabbedPage.FieldTab.Tasks:
                    tabIcon = "TabInboxSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.Activities:
                    tabIcon = "TabActivitiesSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.Forms:
                    tabIcon = "TabChecklistsSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.Locations:
                    tabIcon = "TabLocationsSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.FileStore:
                    tabIcon = "TabFileStoreSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.FreeBimUsers:
                    tabIcon = "TabUsersSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.FreeBimPromotion:
                    tabIcon = "TabMoreFeaturesSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.Modules:
                    tabIcon = "TabBurgerSelected.png";
                    break;
                case ModulesTabbedPage.FieldTab.Dashboard:
                    tabIcon = "TabHomeSelected.png";
                    break;
            }

            return tabIcon;
        }
    }
}
