/*
 * Builds the selectable tree behind a "Select type" page, with one tree per registration mode:
 * task templates, checklist forms, inspection or test plans, or a single 360-photo or photo-album
 * entry. Setting RegistrationMode saves the choice to the project cache settings, rebuilds
 * RegistrationTypesTreeRoot through GetFolderItems, and raises ItemsChanged. The constructor works
 * out which modes are allowed from project flags and capture access, then restores the last used
 * mode. It also subscribes to status events on the task and checklist caches, so the tree is
 * rebuilt on the main thread whenever the cache for the current mode changes. DisposeViewModel
 * must run to remove those handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Controls.Tree;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class SelectRegistrationTypeViewModel : Common.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Raised after every tree rebuild, both from the RegistrationMode setter and from cache
        /// status changes.
        /// </summary>
        public event EventHandler ItemsChanged;

        RegistrationMode _RegistrationMode;
        public RegistrationMode RegistrationMode
        {
            get => _RegistrationMode;
            // Every assignment, including the one in the constructor, stores the mode in the
            // shared settings as the new last used mode and rebuilds the whole tree synchronously.
            set
            {
                _RegistrationMode = value;
                ProjectCache.Instance.Settings.RegistrationMode = value;
                RegistrationTypesTreeRoot = GetFolderItems();
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

	    FieldTreeNode _RegistrationTypesTreeRoot;
        public FieldTreeNode RegistrationTypesTreeRoot
	    {
		    get => _RegistrationTypesTreeRoot;
		    set { _RegistrationTypesTreeRoot = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Read together with PreviouslySelectedType to mark the matching node as selected in each
	    /// tree; null means nothing was selected before.
	    /// </summary>
	    public readonly int? PreviouslySelectedID;
	    public readonly RegistrationType PreviouslySelectedType;
        public bool CreatingRegistrationWithLocation { get; }
	    public readonly int? PredefinedSafetyCategoryID;

        /// <summary>
        /// When not null, it replaces the cache's allowed templates in the task tree.
        /// </summary>
        public List<APP_TaskTemplate> FilteredTasks;

        public readonly List<RegistrationModeItem> AllowedRegistrationModes;

        List<string> _ZonesForStatistics;
        APP_ControlPlan _ControlPlan;

        /// <summary>
        /// The assignments before the RegistrationMode assignment must stay first, because that
        /// setter already builds the tree and reads FilteredTasks and the previous selection.
        /// </summary>
        public SelectRegistrationTypeViewModel(int? previouslySelectedID, RegistrationType previouslySelectedType, bool creatingRegistrationWithLocation,
            bool showOnlyTasks, List<APP_TaskTemplate> filteredTasks, int? predefinedSafetyCategoryID = null)
        {
            PageTitle = L.T("Select type");

            PreviouslySelectedID = previouslySelectedID;
            PreviouslySelectedType = previouslySelectedType;
            CreatingRegistrationWithLocation = creatingRegistrationWithLocation;
            PredefinedSafetyCategoryID = predefinedSafetyCategoryID;

            bool formsEnabled = false;
            bool testPlansEnabled = false;
            bool inspectionPlansEnabled = false;
            bool capture360Allowed = false;
            bool capturePhotoAllowed = false;

            // With showOnlyTasks every flag stays false, so the allowed modes are computed as if
            // forms, plans and both capture types were unavailable.
            if (!showOnlyTasks)
            {
                formsEnabled = ProjectCache.Instance.ProjectConfiguration.Project?.FormsEnabled ?? false;
                testPlansEnabled = ProjectCache.Instance.ProjectConfiguration.Project?.TestPlansEnabled ?? false;
                inspectionPlansEnabled = ProjectCache.Instance.ProjectConfiguration.Project?.InspectionPlansEnabled ?? false;
                capture360Allowed = CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Image360) == APP_CaptureAccessLevelEnum.WriteAccess;
                capturePhotoAllowed = CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Photo) == APP_CaptureAccessLevelEnum.WriteAccess;
            }

            FilteredTasks = filteredTasks;
            AllowedRegistrationModes = RegistrationUtilities.GetAllowedRegistrationModes(formsEnabled, capture360Allowed, capturePhotoAllowed,
                testPlansEnabled, inspectionPlansEnabled);

            // Restores the saved mode only when it is still allowed. For example, if Form was
            // saved but forms are now disabled, the mode falls back to Task.
            var lastUsedRegistrationMode = ProjectCache.Instance.Settings.RegistrationMode;
			RegistrationMode = AllowedRegistrationModes.Any(x => x.Mode == lastUsedRegistrationMode) ?
				lastUsedRegistrationMode :
				RegistrationMode.Task;

			// The current control plan is resolved only for plan modes that have a previous
			// selection. A ControlPlanRegistration ID is looked up as a plan item, while a
			// Checklist ID is traced back to the plan that owns it.
			bool isInspectionOrTestPlan = RegistrationMode == RegistrationMode.InspectionPlan || RegistrationMode == RegistrationMode.TestPlan;
			if (isInspectionOrTestPlan && previouslySelectedID != null)
			{
				if (previouslySelectedType == RegistrationType.ControlPlanRegistration)
				{
					ControlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanFromItemID(previouslySelectedID.Value);
				}
				else if (previouslySelectedType == RegistrationType.Checklist)
				{
					(APP_ControlPlan controlPlan, _, _, _) =
						ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(previouslySelectedID.Value);
					ControlPlan = controlPlan;
				}
			}

			// Both checklist caches share one handler. The cache instance keeps this view model
			// referenced until DisposeViewModel removes all three handlers.
			ProjectCache.Instance.TaskConfiguration.StatusChanged += TaskConfiguration_CacheStatusChanged;
			ProjectCache.Instance.ChecklistConfiguration.StatusChanged += ChecklistConfiguration_CacheStatusChanged;
			ProjectCache.Instance.ChecklistFolder.StatusChanged += ChecklistConfiguration_CacheStatusChanged;
        }

        /// <summary>
        /// Clears ShowNoData before building a tree. Any mode not listed returns null instead of a
        /// tree.
        /// </summary>
        FieldTreeNode GetFolderItems()
        {
            ShowNoData = false;
            switch (RegistrationMode)
            {
                case RegistrationMode.Task:
                    return GetTaskRoot();

                case RegistrationMode.Form:
                    return GetChecklistRoot();

                case RegistrationMode.InspectionPlan:
                    return GetControlPlanPlanRoot(ControlPlanTypeEnum.InspectionPlan);
                case RegistrationMode.TestPlan:
                    return GetControlPlanPlanRoot(ControlPlanTypeEnum.TestPlan);

                case RegistrationMode.Capture360:
                    return GetCapture360Root();

                case RegistrationMode.CapturePhotoAlbum:
                    return GetCapturePhotoAlbumRoot();
            }

            return null;
        }

        FieldTreeNode GetTaskRoot()
        {
            TaskConfigurationCache taskCache = ProjectCache.Instance.TaskConfiguration;

            FieldTreeNode root = new FieldTreeNode { IsExpanded = true };

            // A non-null FilteredTasks replaces the cache's allowed list, and a null result from
            // the cache becomes an empty list.
            var taskTemplates = FilteredTasks != null ? FilteredTasks ?? new List<APP_TaskTemplate>() : taskCache.GetTaskTemplatesAllowed() ?? new List<APP_TaskTemplate>();
            // An empty list during a cache update shows the busy state with a blank tree, and
            // TaskConfiguration_CacheStatusChanged rebuilds it later.
            if (!taskTemplates.Any() && ((ICache)taskCache).Updating)
            {
                IsBusy = true;
                return new FieldTreeNode();
            }

            IsBusy = false;
            if (!taskTemplates.Any())
            {
                // When the list is empty and no update is running, the cache's UpdateFailed flag
                // chooses between the error text and the no-templates text.
                SetErrorMessage(((ICache)taskCache).UpdateFailed);
                return new FieldTreeNode();
            }

            // ToList evaluates the filtered query from GetLatest once, here.
            List<LatestTaskEntry> latestEntries = GetLatest(taskTemplates).ToList();
            // Recent entries go into their own group node, added before the sorted templates.
            // Their DataObject is a LatestTaskEntry, not a template.
            if (latestEntries.Any())
            {
                var latestNode = new FieldTreeNode { Title = L.T("Recent entries"), IconFileName = "History.png" };

                latestEntries.ForEach(l =>
                {
                    var node = new FieldTreeNode
                    {
                        Title = l.Title,
                        IsSelectable = true,
                        DataObject = l,
                        IconFileName = "FileStoreTextDocument.png"
                    };

                    latestNode.AddChild(node);
                });

                root.AddChild(latestNode);
            }

            // Active safety-observation templates come first, then all non-safety templates, each
            // ordered by Prefix and then Name. Inactive safety-observation templates are left out
            // entirely.
            List<APP_TaskTemplate> sorted = taskTemplates.Where(t => t.IsSafetyObservation && t.IsActive)
					.OrderBy(t => t.Prefix.Pad10(), StringComparer.InvariantCultureIgnoreCase)
					.ThenBy(t => t.Name.Pad10(), StringComparer.InvariantCultureIgnoreCase)
					.ToList();

            sorted.AddRange(taskTemplates.Where(t => !t.IsSafetyObservation)
					.OrderBy(t => t.Prefix.Pad10(), StringComparer.InvariantCultureIgnoreCase)
					.ThenBy(t => t.Name.Pad10(), StringComparer.InvariantCultureIgnoreCase)
					.ToList());

            taskTemplates = sorted.ToList();

            taskTemplates.ForEach(t =>
            {
                // Every template node hangs directly under root, so the task tree is flat apart
                // from the recent-entries group.
                FieldTreeNode parent = root;

                var node = new FieldTreeNode
                {
                    Title = string.IsNullOrWhiteSpace(t.Name) ? L.T("Unnamed template") : $"({t.Prefix}) {t.Name}",
                    IsSelectable = true,
                    IsSelected = PreviouslySelectedType == RegistrationType.Task && PreviouslySelectedID == t.TypeID,
                    DataObject = t,
                    IconFileName = GetTaskTemplateIconFileName(t)
                };

                parent.AddChild(node);
            });

            return root;
        }

        /// <summary>
        /// The RFI check runs first, so a template that is both an RFI and a safety observation
        /// gets the approval icon.
        /// </summary>
        string GetTaskTemplateIconFileName(APP_TaskTemplate template)
        {
            if (template.IsRfi)
                return "ApprovalTemplate.png";
            if (template.IsSafetyObservation)
                return CalbedexUtil.OnPlatform("SafetyHatSelected.png", "SafetyHat.png");

            return "TaskTemplate.png";
        }

        FieldTreeNode GetChecklistRoot()
        {
            ChecklistConfigurationCache checklistCache = ProjectCache.Instance.ChecklistConfiguration;
            ChecklistFolderCache checklistFolderCache = ProjectCache.Instance.ChecklistFolder;

            // Shows the busy state if either checklist cache is empty while it is updating, since
            // building the tree needs both templates and folders.
            if ((checklistCache.Templates == null || !checklistCache.Templates.Any()) && ((ICache)checklistCache).Updating ||
                (checklistFolderCache.ChecklistFolders == null || !checklistFolderCache.ChecklistFolders.Any()) && ((ICache)checklistFolderCache).Updating)
            {
                IsBusy = true;
                return new FieldTreeNode();
            }

            IsBusy = false;

            var nodes = GetChecklistNodes(checklistFolderCache.ChecklistFolders);
            if (!nodes.Any())
            {
                // Passes false, so the message can only be the no-connection text or the
                // no-templates text, never the error text.
                SetErrorMessage(false);
                return new FieldTreeNode();
            }

            var root = new FieldTreeNode { IsExpanded = true };
            root.AddChildren(nodes);

            return root;
        }

        /// <summary>
        /// Called recursively through GetChecklistNode. Nodes that come back null are dropped.
        /// Folders sort before checklists, and items then sort by title.
        /// </summary>
        List<TreeNode> GetChecklistNodes(List<APP_ChecklistFolder> folders)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            foreach (var folder in folders ?? new List<APP_ChecklistFolder>())
            {
                TreeNode node = GetChecklistNode(folder);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            return nodes
					.OrderBy(t => ((APP_ChecklistFolder)((FieldTreeNode)t).DataObject).Type == APP_ChecklistFolderTypeEnum.Folder ? 0 : 1)
					.ThenBy(t => t.Title.Pad10(), StringComparer.InvariantCultureIgnoreCase)
					.ToList();
        }

        /// <summary>
        /// Builds the children first, so a folder whose checklists were all filtered out counts as
        /// empty and is pruned too.
        /// </summary>
        TreeNode GetChecklistNode(APP_ChecklistFolder folder)
        {
            var children = GetChecklistNodes(folder.Children);
            bool isLocationEnabled = true;
            bool isLinkedToZone = false;
            bool isLinkedToRoom = false;
            string title = folder.Name;

            if (folder.Type == APP_ChecklistFolderTypeEnum.Folder && !children.Any())
            {
                return null;
            }

            // A checklist entry is dropped if its template is missing, inactive, or lacks write
            // access. An entry with no ChecklistTypeID is kept under its plain folder name.
            if (folder.Type == APP_ChecklistFolderTypeEnum.Checklist && folder.ChecklistTypeID != null)
            {
                APP_ChecklistTemplate template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(folder.ChecklistTypeID.Value);
                if (template == null || !template.HasWriteChecklistAccess || !template.IsActive)
                {
                    return null;
                }

                // Only matters when the registration is being created with a location; such
                // checklists still appear but are disabled.
                if (CreatingRegistrationWithLocation && !template.IsLocationActive)
                {
                    isLocationEnabled = false;
                }

                isLinkedToZone = template.LocationLinkType == LocationLinkTypeEnum.ZoneLayer;
                isLinkedToRoom = template.LocationLinkType == LocationLinkTypeEnum.Room;
                title = $"({template.Prefix}) {title}";
            }

            // Compares nullable IDs, so a checklist with no type ID never matches a previous
            // selection that has an ID.
            bool isSelected = PreviouslySelectedType == RegistrationType.Checklist &&
                              folder.Type == APP_ChecklistFolderTypeEnum.Checklist &&
                              folder.ChecklistTypeID == PreviouslySelectedID;

            var node = new FieldTreeNode
            {
                Title = title,
                IsSelectable = folder.Type == APP_ChecklistFolderTypeEnum.Checklist,
                DataObject = folder,
                IconFileName = folder.GetIcon(),
                IsSelected = isSelected,
                IsEnabled = !isLinkedToRoom && !isLinkedToZone && isLocationEnabled,
                DisabledMessageFunc = treeNode =>
                {
                    if (isLinkedToZone)
                        return (string.Format(L.T("'{0}' is associated with zones"), folder.Name),
                                L.T("Choose the checklist as a filter on a drawing to see the zones that are associated with checklists and which zones allow for new checklists."));

                    if (isLinkedToRoom)
                        return (string.Format(L.T("'{0}' is associated with rooms"), folder.Name),
                                L.T("Choose the checklist as a filter on a drawing to see the rooms that are associated with checklists and which rooms allow for new checklists."));

                    if (!isLocationEnabled)
                        return (L.T("Location has been disabled for this checklist type"),
                                L.T("This checklist type cannot be created with a location but should instead be created through Forms on Home page."));

                    return null;
                }
            };

            node.AddChildren(children);

            // Expands a node when any child is selected or expanded. Because children are built
            // first, this carries expansion up the path to the previously selected checklist.
            node.IsExpanded = node.Children?.Any(x => ((FieldTreeNode)x).IsSelected || x.IsExpanded) == true;

            return node;
        }

        #region control plans

        FieldTreeNode GetControlPlanPlanRoot(ControlPlanTypeEnum type)
        {
            // The one previous ID goes into the second argument when its type is
            // ControlPlanRegistration, and into the third when its type is Checklist. Otherwise
            // both lists are empty.
            List<int> previouslySelectedChecklistIDs = PreviouslySelectedID == null || PreviouslySelectedType != RegistrationType.ControlPlanRegistration
                ? new List<int>()
                : new List<int> { PreviouslySelectedID.Value };

            List<int> previouslySelectedItems = PreviouslySelectedID == null || PreviouslySelectedType != RegistrationType.Checklist
                ? new List<int>()
                : new List<int> { PreviouslySelectedID.Value };

            var controlPlanNodes =
                ControlPlanUtilities.GetControlPlanPlanTreeNodes(type, previouslySelectedChecklistIDs, previouslySelectedItems)?.Select(n => (TreeNode)n).ToList();
            // Shows the no-plans text when the result is null or empty. A null result makes !null
            // null, and null != false is true. An empty result gives !false, which is true. Only a
            // non-empty list gives false and continues.
            if (!controlPlanNodes?.Any() != false)
            {
                SetErrorMessage(false);
                return new FieldTreeNode();
            }

            var root = new FieldTreeNode { IsExpanded = true };
            root.AddChildren(controlPlanNodes);

            return root;
        }

        /// <summary>
        /// ShowControlPlan, ControlPlanName and SelectedControlPlanItems are computed from this
        /// value, so the setter raises change notifications for all of them.
        /// </summary>
        public APP_ControlPlan ControlPlan
        {
            get => _ControlPlan;
            set
            {
                _ControlPlan = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowControlPlan));
                OnPropertyChanged(nameof(ControlPlanName));
                OnPropertyChanged(nameof(SelectedControlPlanItems));
            }
        }

        public List<string> ZonesForStatistics
        {
            get => _ZonesForStatistics;
            set
            {
                _ZonesForStatistics = value;
                OnPropertyChanged();
            }
        }

		public bool ShowControlPlan => ControlPlan != null;
		public string ControlPlanName => ControlPlan?.Name;

        /// <summary>
        /// Recomputed from the cache on every read. It holds the single plan item behind the
        /// previous selection, or null when there is no ID, no plan, an unrelated type, or no item
        /// found.
        /// </summary>
        public List<APP_ControlPlanItem> SelectedControlPlanItems
        {
            get
            {
                if (PreviouslySelectedID.HasValue && ControlPlan != null)
                {
                    switch (PreviouslySelectedType)
                    {
                        case RegistrationType.Checklist:
                            {
                                APP_ControlPlanItem item = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(PreviouslySelectedID.Value).item;
                                return item == null ? null : new List<APP_ControlPlanItem> { item };
                            }

                        case RegistrationType.ControlPlanRegistration:
                            {
                                APP_ControlPlanItem item = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(PreviouslySelectedID.Value).item;
                                return item == null ? null : new List<APP_ControlPlanItem> { item };
                            }
                    }
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Pokes the latest-tasks cache before reading it, then keeps only entries whose TypeID
        /// matches an allowed template. The result is deferred and is evaluated when GetTaskRoot
        /// enumerates it.
        /// </summary>
        public IEnumerable<LatestTaskEntry> GetLatest(List<APP_TaskTemplate> allowedTaskTemplates)
        {
            ProjectCache.Instance.LatestTasks.Poke();
            return ProjectCache.Instance.LatestTasks.GetEntries().Where(
                    x => allowedTaskTemplates.Any(
                        y => y.TypeID == x.TypeID));
        }

        /// <summary>
        /// A single selectable node whose DataObject is the capture type rather than a template.
        /// </summary>
        FieldTreeNode GetCapture360Root()
        {
            FieldTreeNode root = new FieldTreeNode { IsExpanded = true };

            FieldTreeNode node = new FieldTreeNode
            {
                Title = L.T("New 360 photo"),
                IconFileName = "Photo360.png",
                TintColor = Color.Gray,
                IsSelectable = true,
                DataObject = CaptureTypeEnum.Image360
            };

            root.AddChild(node);

            return root;
        }

        /// <summary>
        /// Same shape as the 360 root, using the photo capture type.
        /// </summary>
        FieldTreeNode GetCapturePhotoAlbumRoot()
        {
            FieldTreeNode root = new FieldTreeNode { IsExpanded = true };

            FieldTreeNode node = new FieldTreeNode
            {
                Title = L.T("New photo album"),
                IconFileName = CalbedexUtil.OnPlatform("PhotoSelected.png", "Photo.png"),
                TintColor = Color.Gray,
                IsSelectable = true,
                DataObject = CaptureTypeEnum.Photo
            };

            root.AddChild(node);

            return root;
        }

        /// <summary>
        /// Chooses one message in priority order: no internet, then failure, then a mode-specific
        /// empty text. For example, TestPlan with a connection and no failure gives the no-plans
        /// text.
        /// </summary>
        void SetErrorMessage(bool failed)
        {
            NoData = true;

            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
                NoDataText = L.T("No connection");
            else if (failed)
                NoDataText = L.T("An error occurred");
            else
            {
                switch (RegistrationMode)
                {
                    case RegistrationMode.InspectionPlan:
                    case RegistrationMode.TestPlan:
                        NoDataText = L.T("No plans");
                        break;
                    default:
                        NoDataText = L.T("No templates");
                        break;
                }
            }

            SetStatusChanged();
        }

        /// <summary>
        /// The bool argument is ignored. Task cache changes only trigger a rebuild while the task
        /// tree is showing.
        /// </summary>
        void TaskConfiguration_CacheStatusChanged(object sender, bool e)
        {
            if (RegistrationMode == RegistrationMode.Task)
            {
                CacheStatusChanged();
            }
        }

        /// <summary>
        /// Handles both the checklist template cache and the checklist folder cache, and rebuilds
        /// only in Form mode.
        /// </summary>
        void ChecklistConfiguration_CacheStatusChanged(object sender, bool e)
        {
            if (RegistrationMode == RegistrationMode.Form)
            {
                CacheStatusChanged();
            }
        }

        void CacheStatusChanged()
        {
            // Runs the rebuild on the main thread, because the bound tree property and
            // ItemsChanged are updated from a cache event. Unlike the RegistrationMode setter, it
            // does not save the mode again.
            Device.BeginInvokeOnMainThread(() =>
            {
                RegistrationTypesTreeRoot = GetFolderItems();
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Removes the three handlers added in the constructor, using the same handler for both
        /// checklist caches.
        /// </summary>
        public override void DisposeViewModel()
        {
            base.DisposeViewModel();
			ProjectCache.Instance.TaskConfiguration.StatusChanged -= TaskConfiguration_CacheStatusChanged;
			ProjectCache.Instance.ChecklistConfiguration.StatusChanged -= ChecklistConfiguration_CacheStatusChanged;
			ProjectCache.Instance.ChecklistFolder.StatusChanged -= ChecklistConfiguration_CacheStatusChanged;
        }
    }
}
