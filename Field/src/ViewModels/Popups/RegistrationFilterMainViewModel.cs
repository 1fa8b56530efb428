/*
 * Backs a registration filter popup by exposing the filter objects held by a RegistrationManager
 * as bindable properties, raising notifications for the display labels derived from them.
 * RegistrationMode decides which filter shared properties such as Zones use: Task uses the task
 * filter, Form the checklist filter, and InspectionPlan/TestPlan the control-plan filter. Setting
 * RegistrationMode also stores it in project settings and saves them. The class also builds the
 * checklist folder tree used for selection, limiting room- and zone-linked templates according to
 * the map selection. It provides reset methods and error-state helpers as well.
 */
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using Field.Caching;
using Field.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.ViewModels.Popups
{
	class RegistrationFilterMainViewModel : ViewModelBase
	{
		public RegistrationManager Manager { get; set; }
		public TaskFilter TaskFilter => Manager.TaskFilter;
		/// <summary>
		/// Both filters are fetched from Manager on every access for the current mode, so they
		/// follow mode changes.
		/// </summary>
		public ChecklistFilter ChecklistFilter => Manager.GetChecklistFilter(this.RegistrationMode);
		public ControlPlanRegistrationFilter ControlPlanRegistrationFilter => Manager.GetControlPlanFilter(this.RegistrationMode);
		public BimSelection Selection => Manager.Selection;

		/// <summary>
		/// The WorkPackages and Workflows setters both notify WorkPackageName and WorkflowName.
		/// </summary>
		public List<APP_WorkPackage> WorkPackages { get { return this.TaskFilter.WorkPackages; } set { this.TaskFilter.SetWorkPackages(value); OnPropertyChanged("WorkPackageName"); OnPropertyChanged("WorkflowName"); } }
		public List<APP_Workflow> Workflows { get { return this.TaskFilter.Workflows; } set { this.TaskFilter.SetWorkflows(value); OnPropertyChanged("WorkflowName"); OnPropertyChanged("WorkPackageName"); } }
		public List<APP_TaskTemplate> TaskTemplates { get { return this.TaskFilter.Templates; } set { this.TaskFilter.Templates = value; OnPropertyChanged("TaskTypeName"); } }
		/// <summary>
		/// The getter returns null for other modes. In plan modes the setter writes the checklist
		/// filter and the control-plan filter, but the getter reads only the control-plan filter.
		/// </summary>
		public List<string> Zones { get { switch (RegistrationMode) { case RegistrationMode.Task: return this.TaskFilter.Zones; case RegistrationMode.Form: return this.ChecklistFilter.Zones; case RegistrationMode.InspectionPlan: case RegistrationMode.TestPlan: return this.ControlPlanRegistrationFilter.Zones; } return null; } set { switch (RegistrationMode) { case RegistrationMode.Task: this.TaskFilter.Zones = value; break; case RegistrationMode.Form: this.ChecklistFilter.Zones = value; break; case RegistrationMode.InspectionPlan: case RegistrationMode.TestPlan: this.ChecklistFilter.Zones = value; this.ControlPlanRegistrationFilter.Zones = value; break; } OnPropertyChanged("ZoneNames"); } }
		/// <summary>
		/// Raises no property change.
		/// </summary>
		public List<FolderFilterKindEnum> TaskFolders { get { return this.TaskFilter.Filters; } set { this.TaskFilter.Filters = value; } }
		public string SearchText { get { return this.TaskFilter.SearchText; } set { this.TaskFilter.SearchText = value; OnPropertyChanged("SearchText"); } }

		/// <summary>
		/// Both ID-list setters notify ControlPlanItemsCount, because that count sums the two
		/// lists.
		/// </summary>
		public List<int> ChecklistTypeIDs { get { return this.ChecklistFilter?.TypeIDs; } set { if (this.ChecklistFilter != null) this.ChecklistFilter.TypeIDs = value; OnPropertyChanged("ControlPlanItemsCount"); } }
		public List<int> ControlPlanItemIDs { get => this.ControlPlanRegistrationFilter?.ItemIDs; set { if (this.ControlPlanRegistrationFilter != null) this.ControlPlanRegistrationFilter.ItemIDs = value; OnPropertyChanged("ControlPlanItemsCount"); } }
		public int? ControlPlanID { get => this.ControlPlanRegistrationFilter?.PlanID; set { if (this.ControlPlanRegistrationFilter != null) this.ControlPlanRegistrationFilter.PlanID = value; } }
		/// <summary>
		/// Example: a plan with 5 items and 2 item IDs plus 3 type IDs selected gives "All". 0
		/// selected gives "None", and 3 gives "3". With no plan the result is always "All". If the
		/// plan is not found, the total is null and never matches, so the raw count is shown.
		/// </summary>
		public string ControlPlanItemsCount
		{
			get
			{
				if (this.ControlPlanID == null)
					return L.T("All");
				var allItemsCount = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(this.ControlPlanID.Value)?.GetAllItemIDs().Count;
				var selectedItemsCount = (this.ControlPlanItemIDs?.Count ?? 0) + (this.ChecklistTypeIDs?.Count ?? 0);
				if (selectedItemsCount == allItemsCount)
					return L.T("All");
				if (selectedItemsCount == 0)
					return L.T("None");
				return selectedItemsCount.ToString();
			}
		}

		public FormattedString WorkPackageName { get { return CalbedexUtil.GetDefaultValueFormattedString(this.TaskFilter.WorkPackageName); } }
		public FormattedString WorkflowName { get { return CalbedexUtil.GetDefaultValueFormattedString(this.TaskFilter.WorkflowName); } }
		public FormattedString TaskTypeName { get { return CalbedexUtil.GetDefaultValueFormattedString(this.TaskFilter.TypeName); } }
		public FormattedString ZoneNames { get { string zones = ""; switch (RegistrationMode) { case RegistrationMode.Task: zones = this.TaskFilter.ZoneNames; break; case RegistrationMode.Form: zones = this.ChecklistFilter.ZoneNames; break; case RegistrationMode.InspectionPlan: case RegistrationMode.TestPlan: zones = this.ControlPlanRegistrationFilter.ZoneNames; break; } return CalbedexUtil.GetDefaultValueFormattedString(zones); } }

		RegistrationMode _RegistrationMode = RegistrationMode.Task;
		/// <summary>
		/// Every assignment is persisted, including the one in the constructor. No property change
		/// is raised.
		/// </summary>
		public RegistrationMode RegistrationMode { get { return this._RegistrationMode; } set { this._RegistrationMode = value; ProjectCache.Instance.Settings.RegistrationMode = value; ProjectCache.Instance.Settings.Save(); } }
		public bool ShowStartedChecklists { get { return this.ChecklistFilter.IncludeStarted; } set { this.ChecklistFilter.IncludeStarted = value; OnPropertyChanged("ShowStartedChecklists"); } }
		/// <summary>
		/// Completed and planned flags are mirrored to the control-plan filter. The started flag is
		/// not.
		/// </summary>
		public bool ShowCompletedChecklists { get { return this.ChecklistFilter.IncludeCompleted; } set { this.ChecklistFilter.IncludeCompleted = value; if (this.ControlPlanRegistrationFilter != null) this.ControlPlanRegistrationFilter.IncludeCompleted = value; OnPropertyChanged("ShowCompletedChecklists"); } }
		public bool ShowPlannedChecklists { get { return this.ChecklistFilter.IncludePlanned; } set { this.ChecklistFilter.IncludePlanned = value; if (this.ControlPlanRegistrationFilter != null) this.ControlPlanRegistrationFilter.IncludePlanned = value; OnPropertyChanged("ShowPlannedChecklists"); } }
		/// <summary>
		/// This getter has side effects. When exactly one checklist type is selected and its
		/// template is linked to Room or ZoneLayer, it forces all three include flags on and
		/// returns false to hide the status options. Otherwise it returns true.
		/// </summary>
		public bool ShowChecklistStatus { get { if (this.ChecklistTypeIDs?.Count == 1 && ProjectCache.Instance.ChecklistConfiguration.GetTemplate(this.ChecklistTypeIDs.First()) is APP_ChecklistTemplate template && (template.LocationLinkType == LocationLinkTypeEnum.Room || template.LocationLinkType == LocationLinkTypeEnum.ZoneLayer)) { this.ShowStartedChecklists = true; this.ShowCompletedChecklists = true; this.ShowPlannedChecklists = true; return false; } return true; } }
		/// <summary>
		/// True when both ID lists are null or empty.
		/// </summary>
		bool NoneSelected => this.ChecklistTypeIDs?.Any() != true && this.ControlPlanItemIDs?.Any() != true;
		/// <summary>
		/// Started status is hidden only when control-plan items are selected without any checklist
		/// type.
		/// </summary>
		public bool ShowStartedChecklistsStatus => this.ChecklistTypeIDs?.Any() == true || NoneSelected;

		public bool ShowZone => Selection?.LocationType == LocationType.Zone;

		public RegistrationFilterMainViewModel(RegistrationManager manager)
		{
			this.PageTitle = L.T("Filter");
			this.Manager = manager;
			this.RegistrationMode = manager.Mode;
		}

		/// <summary>
		/// This goes through the property setters so the labels are notified. Zones is cleared on
		/// the filter for the current mode, which may not be the task filter. Building and Level
		/// are cleared directly without notification.
		/// </summary>
		public void ClearTaskFilter()
		{
			this.TaskFolders = new List<FolderFilterKindEnum>();
			this.SearchText = null;
			this.WorkPackages = null;
			this.Workflows = null;
			this.TaskTemplates = null;
			this.Zones = null;
			this.TaskFilter.Building = null;
			this.TaskFilter.Level = null;
		}

		/// <summary>
		/// Returns null when no folders are cached. Otherwise it returns one tree per root folder.
		/// </summary>
		public List<FieldTreeNode> GetChecklistFolderNodes()
		{
			var nodes = ProjectCache.Instance.ChecklistFolder.ChecklistFolders;
			return nodes == null ? null : nodes.Select(GetChecklistNode).Where(n => n != null).ToList();
		}

		/// <summary>
		/// Builds a node and its descendants recursively. Only checklist-type folders are
		/// selectable, and they are preselected when their type ID is in ChecklistTypeIDs; a
		/// missing ID is looked up as 0.
		/// </summary>
		FieldTreeNode GetChecklistNode(APP_ChecklistFolder folder)
		{
			bool isSelected = false;
			if (folder.Type == APP_ChecklistFolderTypeEnum.Checklist)
			{
				isSelected = this.ChecklistTypeIDs.Contains(folder.ChecklistTypeID ?? 0);
			}
			var node = new FieldTreeNode { Title = folder.Name, IsSelectable = folder.Type == APP_ChecklistFolderTypeEnum.Checklist, DataObject = folder, IconFileName = folder.GetIcon(), IsSelected = isSelected };
			if (folder.Type == APP_ChecklistFolderTypeEnum.Checklist)
			{
				var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(folder.ChecklistTypeID ?? 0);
				if (template != null)
				{
					var isZone = template.LocationLinkType == LocationLinkTypeEnum.ZoneLayer;
					var isRoom = template.LocationLinkType == LocationLinkTypeEnum.Room;
					if (isRoom || isZone)
					{
						var message = "";
						// If the map selection is a room, room- and zone-linked templates are
						// disabled. Otherwise they may only be selected alone.
						if (this.Selection.LocationType == LocationType.Room)
						{
							node.IsEnabled = false;
							node.IsSelectable = false;
							message = isRoom ? L.T("{0} is associated with rooms and cannot be used as a filter on the map.") : L.T("{0} is associated with zones and cannot be used as a filter on the map.");
						}
						else
						{
							node.AllowSingleSelectionOnly = true;
							message = isRoom ? L.T("{0} is associated with rooms and can only be individually selected.") : L.T("{0} is associated with zones and can only be individually selected.");
						}
						// Returns a title and the chosen message with the template name filled
						// into {0}.
						node.DisabledMessageFunc = treeNode => (L.T("The checklist cannot be selected"), string.Format(message, template.Name));
					}
				}
			}
			folder.Children?.ForEach(f =>
			{
				var childNode = GetChecklistNode(f);
				if (childNode != null)
					node.AddChild(childNode);
			});
			return node;
		}

		/// <summary>
		/// Resets to include all statuses with no types, items or zones selected. Zones is cleared
		/// for the current mode.
		/// </summary>
		public void ClearRegistrationFilter()
		{
			this.ShowCompletedChecklists = true;
			this.ShowStartedChecklists = true;
			this.ShowPlannedChecklists = true;
			this.ChecklistTypeIDs = new List<int>();
			this.ControlPlanItemIDs = new List<int>();
			this.Zones = null;
		}

		/// <summary>
		/// The base status change is raised after updating NoData so the empty-state view
		/// refreshes.
		/// </summary>
		public void ClearErrorMessage()
		{
			this.NoData = false;
			this.SetStatusChanged();
		}
		public void SetErrorMessage(string noDataText)
		{
			this.NoData = true;
			this.NoDataText = noDataText;
			this.SetStatusChanged();
		}
	}
}
