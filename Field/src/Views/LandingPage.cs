/*
 * Shows a modal, grouped list that summarizes landing data for one place or element: optional info
 * rows, task and checklist counts, test and inspection plans, files and building parts. Subclasses
 * set fields such as ShowProperties, DRofusURL and InfoSectionName, then call ShowLandingData.
 * ShowLandingData turns the data into groups through GetGroups and subscribes to the control plan
 * cache. OnItemSelected routes a selected row to a page push, an external launch or an abstract
 * hook, matching first on the row's marker type and then on the object in its Data. When the
 * control plan cache changes, the plan groups are refilled in place, and DisposePage removes that
 * handler.
 */
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Caching;
using Field.Models;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.Views.Popups;
using System.Collections.Generic;
using System.Linq;
using Field.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.Views
{
    /// <summary>
    /// Abstract base whose task and checklist handlers pattern-match this against ZoneLandingPage,
    /// RoomLandingPage and Element3DLandingPage to pick the list page to open.
    /// </summary>
    public abstract class LandingPage : SelectItemPage
    {
        /// <summary>
        /// Source objects behind the Files and Building parts groups, taken from the last GetGroups
        /// call; each row keeps its object in Data.
        /// </summary>
        protected List<APP_FileStoreFile> Files;
        protected List<APP_BuildingPartLink> BuildingParts;

        /// <summary>
        /// Plans resolved from the project cache by ControlPlanItemIDs, in tuple order, and
        /// resolved again on every cache change.
        /// </summary>
        protected List<APP_ControlPlan> ControlPlans;
        protected List<ControlPlanItemIDsTuple> ControlPlanItemIDs;
        /// <summary>
        /// Lookup from control plan ID to its item IDs; it is filled only when registrations are
        /// shown and IDs arrived, and stays null otherwise.
        /// </summary>
        protected Dictionary<int, List<int>> ControlPlanToItemIDs;

        /// <summary>
        /// Counts copied from the landing data; null when the data or the value is missing, and a
        /// null count hides its registration row.
        /// </summary>
        protected int? TaskCount;
        protected int? ChecklistCount;
        protected int? ChecklistCompletedCount;

        /// <summary>
        /// Set from the landing data and turned into a drawing selection by ShowLocation.
        /// </summary>
        protected ViewLocation Location;
        protected string DRofusURL;

        /// <summary>
        /// Flags read by GetGroups: ShowProperties adds the Properties row, ShowRegistrations gates
        /// every registration and plan row, and OpenedWithQR gates the Location row.
        /// </summary>
        protected bool ShowProperties;
        protected bool ShowRegistrations;
        protected bool OpenedWithQR;

        /// <summary>
        /// InfoItems and RegistrationItems start empty and GetGroups adds to them; the two plan
        /// lists are reassigned in GetGroups and on cache changes.
        /// </summary>
        protected List<ListItem> InfoItems = new List<ListItem>();
        protected List<ListItem> RegistrationItems = new List<ListItem>();
        protected List<ListItem> InspectionPlanItems = new List<ListItem>();
        protected List<ListItem> TestPlanItems = new List<ListItem>();

        /// <summary>
        /// Header of the info group; empty unless a subclass sets it.
        /// </summary>
        protected string InfoSectionName = string.Empty;

        /// <summary>
        /// Starts with no groups, because the list is filled later by ShowLandingData; the OK
        /// toolbar command closes the modal page.
        /// </summary>
        protected LandingPage(string title, bool showRegistrations, bool openedWithQRCode) : base(title, new List<ViewModelSearchable<ListItem>.ItemGroup>())
        {
            OpenedWithQR = openedWithQRCode;
            ShowRegistrations = showRegistrations;
            TopStatusBarEnabled = true;
            IsPresentationStyleModal = true;

            // Every row tap goes through OnItemSelected.
            ItemSelected += OnItemSelected;

            SetToolbarItems(new ExtendedToolbarItem
                { Text = L.T("OK"), Priority = 1, Order = ToolbarItemOrder.Secondary, Command = new ClickCommand(() => { Navigation.PopModalAsyncFixed(); }) });
        }

        /// <summary>
        /// Fills the list, shows a No data status when every section is empty, and then listens for
        /// control plan cache changes so the plan rows follow the cache.
        /// </summary>
        public void ShowLandingData(APP_LandingData landingData)
        {
            var groups = GetGroups(landingData);
            ViewModel.SetCollectionFromList(groups);

            UpdateStatus();

            if (groups.Count == 0)
            {
                ShowErrorStatus(L.T("No data"));
            }

            // The handler stays attached until DisposePage removes it.
            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged += ControlPlanConfiguration_CacheChanged;
        }

        /// <summary>
        /// Adds rows to the section lists and returns one group for each section that has rows,
        /// always in the order info, registrations, test plans, inspection plans, files, building
        /// parts. A null landingData leaves counts, location and lists null, so only the
        /// flag-driven info rows can appear.
        /// </summary>
        protected List<ViewModelSearchable<ListItem>.ItemGroup> GetGroups(APP_LandingData landingData)
        {
            // The dRofus row needs both the feature switch and a non-empty URL; ShowDRofusReport
            // checks the URL again before it launches.
            if (DRofusUtilities.IsDRofusActive && !string.IsNullOrEmpty(DRofusURL))
            {
                InfoItems.Add(new DrofusItem() { Name = L.T("dRofus report"), Navigate = true });
            }

            if (ShowProperties)
            {
                InfoItems.Add(new ElementInfoItem { Name = L.T("Properties"), Navigate = true });
            }

            Location = landingData?.Location;
            // The Location row appears only when the page was opened from a QR code and the data
            // carries a location.
            if (OpenedWithQR && Location != null)
            {
                InfoItems.Add(new LocationItem { Name = L.T("Location"), Navigate = true });
            }

            // Tasks info
            TaskCount = landingData?.TaskCount;
            ChecklistCount = landingData?.ChecklistCount;
            ChecklistCompletedCount = landingData?.ChecklistCompletedCount;

            // A task count of null or 0 hides the row; a count of 4 shows Tasks with detail 4.
            if (ShowRegistrations
                && TaskCount.HasValue && TaskCount.Value > 0)
            {
                RegistrationItems.Add(new TaskRegistrationItem
                {
                    Name = L.T("Tasks"),
                    Detail = TaskCount.ToString(),
                    Navigate = true
                });
            }

            // Checklist info
            if (ShowRegistrations
                && ChecklistCount.HasValue
                && ChecklistCompletedCount.HasValue
            )
            {
                // Both counts must be present, and the row shows when either is positive: 3
                // completed of 5 gives detail 3/5, while 0 and 0 hide the row.
                if (ChecklistCount.Value > 0 || ChecklistCompletedCount.Value > 0)
                {
                    RegistrationItems.Add(
                        new ChecklistRegistrationItem
                        {
                            Name = L.T("Checklists"),
                            Detail = $"{ChecklistCompletedCount.Value}/{ChecklistCount.Value}",
                            Navigate = true
                        }
                    );
                }
            }

            // Control plan
            ControlPlanItemIDs = landingData?.ControlPlanItemIDs;
            // Plans are resolved only when registrations are shown and control plan IDs arrived.
            if (ShowRegistrations && ControlPlanItemIDs != null)
            {
                // ToDictionary throws ArgumentException if two tuples share a ControlPlanID, so
                // the incoming IDs must be unique.
                ControlPlanToItemIDs = ControlPlanItemIDs.ToDictionary(tuple => tuple.ControlPlanID, tuple => tuple.ControlPlanItemIDs);
                ControlPlans = ControlPlanItemIDs
                    .Select(tuple => ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(tuple.ControlPlanID))
                    .ToList();
                // Plans are split by type and sorted by name; a plan of any other type gets no
                // row.
                TestPlanItems = ControlPlans?.Where(controlPlan => controlPlan.PlanType == ControlPlanTypeEnum.TestPlan)
                    .OrderBy(controlPlan => controlPlan.Name)
                    .Select(ToListItem)
                    .ToList();

                InspectionPlanItems = ControlPlans
                    ?.Where(controlPlan => controlPlan.PlanType == ControlPlanTypeEnum.InspectionPlan)
                    .OrderBy(controlPlan => controlPlan.Name)
                    .Select(ToListItem)
                    .ToList();
            }

            // Files and building parts
            Files = landingData?.Files;
            // A null file or building part list gives a null row list below, and that section is
            // then left out.
            BuildingParts = landingData?.BuildingPartLinks;

            // Make listing
            var fileItems = Files?
                .OrderBy(file => file.Filename)
                .Select(ToListItem)
                .ToList();
            var buildingPartItems = BuildingParts?
                .OrderBy(file => file.Name)
                .Select(ToListItem)
                .ToList();
            // The ?.Any() == true checks treat a null list like an empty one, so neither produces
            // a group.
            var groups = new List<ViewModelSearchable<ListItem>.ItemGroup>();
            if (InfoItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(InfoItems) { Name = InfoSectionName });
            }

            if (RegistrationItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(RegistrationItems) { Name = L.T("Registrations") });
            }

            if (TestPlanItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(TestPlanItems) { Name = L.T("Test plans") });
            }

            if (InspectionPlanItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(InspectionPlanItems) { Name = L.T("Inspection plans") });
            }

            if (fileItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(fileItems) { Name = L.T("Files")});
            }
            if (buildingPartItems?.Any() == true)
            {
                groups.Add(new ViewModelSearchable<ListItem>.ItemGroup(buildingPartItems) { Name = L.T("Building parts") });
            }

            return groups;
        }

        /// <summary>
        /// Each row keeps its source object in Data; OnItemSelected's fallback branch switches on
        /// it to choose the viewer.
        /// </summary>
        protected static ListItem ToListItem(APP_FileStoreFile fileStoreFile)
        {
            return new ListItem
            {
                Name = fileStoreFile.Filename,
                Detail = fileStoreFile.Detail,
                Navigate = true,
                Data = fileStoreFile
            };
        }

        /// <summary>
        /// Building part rows carry no detail text.
        /// </summary>
        protected static ListItem ToListItem(APP_BuildingPartLink buildingPartLinks)
        {
            return new ListItem
            {
                Name = buildingPartLinks.Name,
                Detail = string.Empty,
                Navigate = true,
                Data = buildingPartLinks
            };
        }

        protected static ListItem ToListItem(APP_ControlPlan controlPlan)
        {
            return new ListItem
            {
                Name = controlPlan.Name,
                Detail = string.Empty,
                Navigate = true,
                Data = controlPlan
            };
        }

        /// <summary>
        /// Subclasses decide how element properties and a selected control plan are shown.
        /// </summary>
        protected abstract void ShowElementInfo();
        protected abstract void ShowControlPlan(APP_ControlPlan controlPlan);

        /// <summary>
        /// Marker types from the info and registration sections are matched first. Plain rows fall
        /// through to a match on Data, and a row whose Data is of any other type does nothing.
        /// </summary>
        private void OnItemSelected(object sender, ListItem listItem)
        {
            if (listItem == null) return;

            switch (listItem)
            {
                case DrofusItem _:
                    ShowDRofusReport();
                    break;
                case ElementInfoItem _:
                    ShowElementInfo();
                    break;
                case LocationItem _:
                    ShowLocation();
                    break;
                case TaskRegistrationItem _:
                    ShowTaskRegistrations();
                    break;
                case ChecklistRegistrationItem _:
                    ShowChecklistRegistrations();
                    break;
                default:
                    switch (listItem.Data)
                    {
                        case APP_FileStoreFile file:
                            ShowFile(file);
                            return;
                        case APP_BuildingPartLink buildingPartLink:
                            ShowBuildingPart(buildingPartLink);
                            return;
                        case APP_ControlPlan controlPlan:
                            ShowControlPlan(controlPlan);
                            return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens a drawing for the stored location in registration view mode.
        /// </summary>
        private async void ShowLocation()
        {
            var bimSelection = BimSelection.From(Location);

            await Navigation.PushAsyncFixed(new DrawingPage(bimSelection, Mode.ViewRegistrations, true, true));
        }

        /// <summary>
        /// The launch is queued on the main thread and not awaited, so the selection is cleared at
        /// once. A malformed URL raises UriFormatException inside the queued work and becomes an
        /// alert there.
        /// </summary>
        private void ShowDRofusReport()
        {
            if (string.IsNullOrEmpty(DRofusURL)) return;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Launcher.OpenAsync(new System.Uri(DRofusURL));
                }
                catch (System.UriFormatException)
                {
                    await DisplayAlert(
                        L.T("Error"),
                        L.T(
                            "The dRofus report format is invalid. Please contact your project administrator."),
                        L.T("OK"));
                }
            });
            if (SelectedItem != null) SelectedItem = null;
        }

        /// <summary>
        /// Chooses the task list factory by the concrete page type; for any other subclass nothing
        /// is pushed.
        /// </summary>
        private async void ShowTaskRegistrations()
        {
            // Determine building base and handle the case where we don't have a building base
            int? buildingBaseId;
            switch (this)
            {
                case ZoneLandingPage zone:
                    // A zone's building base comes from the project configuration; when no zone
                    // has that name, 0 is passed instead.
                    buildingBaseId = ProjectCache.Instance.ProjectConfiguration
                        .GetZoneByName(zone.ZoneName)?.BuildingBaseID;
                    await Navigation.PushAsyncFixed(TaskListPage.CreateForZone(ViewModel.PageTitle,
                        zone.ZoneName,
                        buildingBaseId ?? 0));
                    break;
                case RoomLandingPage room:
                    await Navigation.PushAsyncFixed(TaskListPage.CreateForRoom(ViewModel.PageTitle,
                        room.RoomName,
                        room.BuildingBaseID));
                    break;
                case Element3DLandingPage element3D:
                    await Navigation.PushAsyncFixed(TaskListPage.CreateForElement3D(ViewModel.PageTitle,
                        element3D.ElementUniqueID, element3D.BuildingBaseID));
                    break;
            }
        }

        /// <summary>
        /// Follows the same three cases as ShowTaskRegistrations but opens checklist lists.
        /// </summary>
        private async void ShowChecklistRegistrations()
        {
            // Determine building base and handle the case where we don't have a building base
            int? buildingBaseId;
            switch (this)
            {
                case ZoneLandingPage zone:
                    buildingBaseId = ProjectCache.Instance.ProjectConfiguration
                        .GetZoneByName(zone.ZoneName)?.BuildingBaseID;
                    await Navigation.PushAsyncFixed(ChecklistListPage.CreateForZone(ViewModel.PageTitle,
                        zone.ZoneName,
                        buildingBaseId ?? 0));
                    break;
                case RoomLandingPage room:
                    await Navigation.PushAsyncFixed(ChecklistListPage.CreateForRoom(ViewModel.PageTitle,
                        room.RoomName,
                        room.BuildingBaseID));
                    break;
                case Element3DLandingPage element3D:
                    await Navigation.PushAsyncFixed(ChecklistListPage.CreateForElement3D(ViewModel.PageTitle,
                        element3D.ElementUniqueID, element3D.BuildingBaseID));
                    break;
            }
        }

        /// <summary>
        /// The file decides which page is built; a gallery page is also hooked so
        /// GalleryPage_Closed pops it when it closes.
        /// </summary>
        private async void ShowFile(APP_FileStoreFile file)
        {
            var page = await FileStoreUtilities.GetFilePage(file);
            //Subscribe to close event to pop page
            if (page is GalleryPage pictureViewer) pictureViewer.Closed += GalleryPage_Closed;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// The PDF viewer receives a function rather than the document. When that function is
        /// invoked, it runs on a background task, calls the print service for this building part's
        /// ID and returns the response value.
        /// </summary>
        private async void ShowBuildingPart(APP_BuildingPartLink buildingPart)
        {
            await Navigation.PushAsyncFixed(PDFViewerPage.GetPage(() =>
            {
                return System.Threading.Tasks.Task.Run(async () =>
                {
                    var service = await WS.GetPrintService();
                    var response = await service.PrintBuildingPartAsync(buildingPart.ID);
                    return response.Value;
                });
            }, buildingPart.Name, false));
        }


        /// <summary>
        /// Unsubscribes first so the handler runs once per gallery page, then pops that page off
        /// the navigation stack.
        /// </summary>
        private void GalleryPage_Closed(object sender, System.EventArgs e)
        {
            ((GalleryPage)sender).Closed -= GalleryPage_Closed;
            Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// Protected handler for an ElementInfoPage's Popped event; it detaches itself and then
        /// clears the list selection.
        /// </summary>
        protected void OnElementInfoPopped(object sender, System.EventArgs e)
        {
            ((ElementInfoPage)sender).Popped -= OnElementInfoPopped;
            if (SelectedItem != null) SelectedItem = null;
        }

        /// <summary>
        /// Resolves the plans again by ID, rebuilds both plan lists and replaces the rows of the
        /// Test plans and Inspection plans groups that already exist. A group that GetGroups did
        /// not create is not added here, because FirstOrDefault returns null and the
        /// null-conditional calls skip it.
        /// </summary>
        private void ControlPlanConfiguration_CacheChanged(object sender, System.EventArgs e)
        {
            var groups = ViewModel.GroupedItems;

            // Update list
            if (ControlPlanItemIDs != null)
            {
                // When no IDs arrived, this step is skipped and ControlPlans keeps its earlier
                // value.
                ControlPlans = ControlPlanItemIDs.Select(tuple => ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(tuple.ControlPlanID))
                    .ToList();
            }

            TestPlanItems = ControlPlans?.Where(controlPlan => controlPlan.PlanType == ControlPlanTypeEnum.TestPlan)
                .OrderBy(controlPlan => controlPlan.Name)
                .Select(ToListItem)
                .ToList();


            InspectionPlanItems = ControlPlans?.Where(controlPlan => controlPlan.PlanType == ControlPlanTypeEnum.InspectionPlan)
                .OrderBy(controlPlan => controlPlan.Name)
                .Select(ToListItem)
                .ToList();

            // Update old group
            if (TestPlanItems != null)
            {
                // The group is found by its translated header, so this text must match the name
                // GetGroups gave the group.
                var group = groups.FirstOrDefault(x => x.Name == L.T("Test plans"));
                group?.Clear();
                foreach (var controlPlan in TestPlanItems)
                {
                    group?.Add(controlPlan);
                }
            }

            if (InspectionPlanItems != null)
            {
                var group = groups.FirstOrDefault(x => x.Name == L.T("Inspection plans"));
                group?.Clear();
                foreach (var controlPlan in InspectionPlanItems)
                {
                    group?.Add(controlPlan);
                }
            }

            // Update new group
            ViewModel.SetCollectionFromList(groups);
        }

        /// <summary>
        /// Detaches the cache handler after base disposal so the shared cache instance no longer
        /// calls into this page.
        /// </summary>
        public override void DisposePage()
        {
            base.DisposePage();
            ProjectCache.Instance.ControlPlanConfiguration.CacheChanged -= ControlPlanConfiguration_CacheChanged;
        }
    }

    /// <summary>
    /// Marker row types with no members of their own; OnItemSelected tells the info and
    /// registration rows apart by these types.
    /// </summary>
    public class DrofusItem : ListItem
    {
    }

    public class ElementInfoItem : ListItem
    {
    }

    public class LocationItem : ListItem
    {
    }

    public class TaskRegistrationItem : ListItem
    {
    }

    public class ChecklistRegistrationItem : ListItem
    {
    }
}
