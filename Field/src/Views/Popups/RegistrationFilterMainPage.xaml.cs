/*
 * Lets the user pick which kind of registration to show on a drawing (tasks, forms, inspection or
 * test plans, or captures) and set filters for that kind. The constructor builds a
 * RegistrationFilterMainViewModel from the manager, sets up the mode buttons and the OK item, and
 * builds the form sections for the current mode. Switching mode, resetting a filter or returning
 * from some selection pages rebuilds the sections through SetListItems. Selection pages are pushed
 * with handlers attached, and each Popped handler detaches them again. OK and the back button both
 * run CanProceed, which may ask the user to confirm going on without a filter, then save the
 * settings and raise FilterSelected with the chosen mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Utilities;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels.Popups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views.Popups
{
	public partial class RegistrationFilterMainPage : ExtendedContentPage
	{
		/// <summary>
		/// Holds all filter state; it is also the binding context, so bound entries write straight
		/// into it while handlers here change it in code.
		/// </summary>
		private readonly ViewModels.Popups.RegistrationFilterMainViewModel ViewModel = null;

		/// <summary>
		/// Raised only after CanProceed returns true and the settings are saved; the argument is
		/// the mode chosen on this page.
		/// </summary>
		public event EventHandler<RegistrationMode> FilterSelected;

		/// <summary>
		/// Rebuilt on every GetTaskListItems call together with formEntryToFilter; ClearTaskFilter
		/// walks its children and looks each one up in that dictionary.
		/// </summary>
		private FormSection taskFolderSection;
		/// <summary>
		/// Maps each folder toggle to its folder filter, so the toggle handler can find the All
		/// toggle and switch the others off.
		/// </summary>
		private Dictionary<BoolFormEntry, FolderFilterKindEnum> formEntryToFilter;
		/// <summary>
		/// Pairs each control plan's ID with its entry, so SelectControlPlan can move the checkmark
		/// without rebuilding the list.
		/// </summary>
		private List<(int controlPlanID, NavigateFormEntry entry)> controlPlanEntries;


		public RegistrationFilterMainPage(RegistrationManager manager)
		{
			ViewModel = new ViewModels.Popups.RegistrationFilterMainViewModel(manager);
			// BindingContext is set before InitializeComponent, so bindings declared in the XAML
			// resolve against the view model from the start.
			BindingContext = ViewModel;

			InitializeComponent();

			// SetupUI preselects the button for ViewModel.RegistrationMode, and SetListItems then
			// builds the sections for that same mode.
			SetupUI();

			SetListItems();
		}

		/// <summary>
		/// Returning true stops the default back navigation; a back press is handled like OK, which
		/// validates, saves and raises FilterSelected.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			OKHandler();
			return true;
		}

		private void SetupUI()
		{
			// Only show the control options when necessary
			List<SegmentedControlOption> options = RegistrationUtilities.GetSegmentedControlOptions(
				ProjectCache.Instance.ProjectConfiguration.Project?.FormsEnabled == true,
				CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Image360) != APP_CaptureAccessLevelEnum.NoAccess,
				CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Photo) != APP_CaptureAccessLevelEnum.NoAccess,
				ProjectCache.Instance.ProjectConfiguration.Project?.TestPlansEnabled == true,
				ProjectCache.Instance.ProjectConfiguration.Project?.InspectionPlansEnabled == true);
			// With one option or none there is nothing to choose, so the selector row is collapsed
			// to zero height and hidden.
			if (options.Count > 1)
			{
				ScrollableButtonGroupControl.Buttons = options
				.Select(x => new GroupButtonItem { ID = x.ID, Text = x.Text, DataObject = x.Data })
				.ToList();
				ScrollableButtonGroupControl.ButtonClicked += ScrollableButtonGroupControl_ButtonClicked;
				// The mode's enum name is used as the button ID; the click handler maps
				// SelectedButtonID back through RegistrationUtilities.ToRegistrationType.
				ScrollableButtonGroupControl.SelectedButtonID = ViewModel.RegistrationMode.ToString();
			}
			else
			{
				RegistrationTypeRowDefinition.Height = 0;
				RegistrationTypeScrollableButtonGroupControlContainer.IsVisible = false;
			}

			ToolbarItems.Add(new ToolbarItem
			{
				Text = L.T("OK"),
				Priority = 1,
				Order = ToolbarItemOrder.Primary,
				Command = new ClickCommand(OKHandler),
			});
		}

		private void ScrollableButtonGroupControl_ButtonClicked(object sender, GroupButtonItem e)
		{
			// The mode is updated first, because SetListItems picks the sections from
			// ViewModel.RegistrationMode.
			ViewModel.RegistrationMode = RegistrationUtilities.ToRegistrationType(ScrollableButtonGroupControl.SelectedButtonID);
			SetListItems();
		}

		private void SetListItems()
		{
			// Cleared here, before the posted rebuild runs, so the capture modes' message does not
			// stay visible in other modes; GetCaptureItems sets it again inside the posted call.
			ViewModel.ClearErrorMessage();

			// The rebuild is posted to the main thread, so GetListItems runs after the caller has
			// returned, not inline.
			Device.BeginInvokeOnMainThread(() =>
			{
				MyFormView.Items = GetListItems();
			});
		}

		private List<FormSection> GetListItems()
		{
			switch (ViewModel.RegistrationMode)
			{
				case RegistrationMode.Task:
					return GetTaskListItems();
				case RegistrationMode.Form:
					return GetChecklistItems();
				case RegistrationMode.InspectionPlan:
				case RegistrationMode.TestPlan:
					return GetControlPlanRegistrationItems();
				case RegistrationMode.Capture360:
				case RegistrationMode.CapturePhotoAlbum:
					return GetCaptureItems();
				default:
					// Any mode without a case here throws instead of showing an empty list.
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Creates a new folder section and dictionary on each call. All and ApprovedClosedRfi are
		/// skipped in the loop: ApprovedClosedRfi never gets its own toggle and is switched
		/// together with Approved in the toggle handler, and All is appended after the loop so it
		/// is always the last folder entry.
		/// </summary>
		private List<FormSection> GetTaskListItems()
		{
			taskFolderSection = new FormSection();
			formEntryToFilter = new Dictionary<BoolFormEntry, FolderFilterKindEnum>();

			BoolFormEntry allEntry;

			foreach (FolderFilterKindEnum folderFilter in TaskFolderTypeUtilities.GetFilterFolders())
			{
				switch (folderFilter)
				{
					case FolderFilterKindEnum.All:
					case FolderFilterKindEnum.ApprovedClosedRfi:
						continue; // don't show in list

					default:
						BoolFormEntry formEntry = CreateTaskFilterEntry(folderFilter);
						formEntryToFilter.Add(formEntry, folderFilter);
						taskFolderSection.Children.Add(formEntry);
						break;
				}
			}

			allEntry = CreateTaskFilterEntry(FolderFilterKindEnum.All);
			formEntryToFilter.Add(allEntry, FolderFilterKindEnum.All);
			taskFolderSection.Children.Add(allEntry);

			// Four sections in order: search text, the work package, workflow, task type and zone
			// pickers, the folder toggles, and the reset button.
			return new List<FormSection>()
			{
				new FormSection()
				{
					Children = new List<FormEntry>()
					{
						new TextFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.SearchText))
						{
							Label = L.T("Enter search terms"),
							IsTitle = true,
						}
					}
				},
				new FormSection()
				{
					Children = new List<FormEntry>()
						{
							new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.WorkPackageName))
							{
								Label = L.T("Work packages"),
								Clicked = SelectWorkPackage
							},
							new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.WorkflowName))
							{
								Label = L.T("Workflow"),
								Clicked = SelectWorkflow
							},
							new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.TaskTypeName))
							{
								Label = L.T("Task types"),
								Clicked = SelectTaskType
							},
							new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ZoneNames), "ShowZone")
							{
								Label = L.T("Zone"),
								Clicked = SelectZone
							}
						}
				},
				taskFolderSection,
				new FormSection()
				{
					Children = new List<FormEntry>()
					{
						new ButtonFormEntry()
						{
							Value = L.T("Reset filter"),
							TextColor = Color.Red,
							Clicked = ClearTaskFilter
						}
					}
				}
			};
		}

		private void SelectWorkPackage()
		{
			// The page gets a copy of the current list; ViewModel.WorkPackages is only replaced
			// when the page raises WorkPackagesSelected.
			List<APP_WorkPackage> initialWorkPackages = ViewModel.WorkPackages?.ToList();
			TaskFilterWorkPackagePage page = new TaskFilterWorkPackagePage(initialWorkPackages);
			page.WorkPackagesSelected += WorkPackagesSelected;
			page.Popped += TaskFilterWorkPackagePage_Popped;
			Navigation.PushAsyncFixed(page, true);
		}

		private void WorkPackagesSelected(object sender, List<APP_WorkPackage> workPackages)
		{
			ViewModel.WorkPackages = workPackages?.ToList();
		}

		/// <summary>
		/// Detaching both handlers on pop means the popped page no longer calls into this one, and
		/// the next push starts with only its own subscriptions.
		/// </summary>
		private void TaskFilterWorkPackagePage_Popped(object sender, EventArgs e)
		{
			(sender as TaskFilterWorkPackagePage).WorkPackagesSelected -= WorkPackagesSelected;
			(sender as TaskFilterWorkPackagePage).Popped -= TaskFilterWorkPackagePage_Popped;
		}

		private void SelectWorkflow()
		{
			SelectItemPopupPage popupPage = TaskUtilities.GetWorkflowFilterPage(ViewModel.TaskFilter);
			popupPage.Popped += SelectWorkflow_Popped;
			popupPage.ItemsSelected += SelectWorkflow_ItemsSelected;
			Navigation.PushPopupAsyncFixed(popupPage, true);
		}

		private void SelectWorkflow_ItemsSelected(object sender, List<ListItem> items)
		{
			// Each ListItem's Data is cast back to APP_Workflow; a null list leaves Workflows
			// null. The popup is closed here, and the pop then runs SelectWorkflow_Popped.
			ViewModel.Workflows = items?.Select(item => (APP_Workflow)item.Data).ToList();
			Navigation.PopPopupAsyncFixed(true);
		}

		private void SelectWorkflow_Popped(object sender, EventArgs e)
		{
			SelectItemPopupPage popupPage = (SelectItemPopupPage)sender;
			popupPage.Popped -= SelectWorkflow_Popped;
			popupPage.ItemsSelected -= SelectWorkflow_ItemsSelected;
		}

		private void SelectTaskType()
		{
			// Create a copy so we can revert it if the user cancels the UI
			List<APP_TaskTemplate> initialTypes = ViewModel.TaskTemplates?.ToList();

			TaskFilterTypePage page = new TaskFilterTypePage(initialTypes);
			page.TypesSelected += TypeSelected;
			page.Popped += TaskFilterTypePage_Popped;
			Navigation.PushAsyncFixed(page, true);
		}

		private void TypeSelected(object sender, List<APP_TaskTemplate> types)
		{
			// A copy of the returned list is stored, so later changes to the page's list do not
			// reach the view model.
			ViewModel.TaskTemplates = types?.ToList();
		}

		private void TaskFilterTypePage_Popped(object sender, EventArgs e)
		{
			(sender as TaskFilterTypePage).TypesSelected -= TypeSelected;
			(sender as TaskFilterTypePage).Popped -= TaskFilterTypePage_Popped;
		}

		/// <summary>
		/// Resets the view model's task filter, then sets each folder toggle to its default: on if
		/// the Inbox folder's filters contain it, or if it is Ongoing. Example: with Inbox filters
		/// {Ongoing}, only the Ongoing toggle stays on, and All goes off.
		/// </summary>
		private void ClearTaskFilter()
		{
			ViewModel.ClearTaskFilter();

			foreach (FormEntry entry in taskFolderSection.Children ?? new List<FormEntry>())
			{
				BoolFormEntry boolEntry = entry as BoolFormEntry;
				FolderFilterKindEnum filter = formEntryToFilter[boolEntry];
				bool filterEnabled = (ProjectCache.Instance.TaskFolder.GetTaskFolder(APP_TaskFolderTypeEnum.Inbox)?.Filters.Contains(filter) == true) // Inbox default filters
									 || filter == FolderFilterKindEnum.Ongoing; // Ongoing default filter

				boolEntry.Value = filterEnabled;
			}
		}

		private BoolFormEntry CreateTaskFilterEntry(FolderFilterKindEnum filter)
		{
			// Initial state comes from ViewModel.TaskFolders; DataObject carries the filter so the
			// change handler can recover it from the sender.
			bool enabled = ViewModel.TaskFolders.Contains(filter);
			BoolFormEntry formEntry = new BoolFormEntry()
			{
				Label = TaskFolderTypeUtilities.ToPrettyName(filter),
				Image = RegistrationUtilities.FolderToImage(filter),
				ImageTintColor = RegistrationUtilities.IconColor(filter),
				Value = enabled,
				DataObject = filter
			};
			formEntry.ValueChanged += TaskFolderBoolFormEntry_ValueChanged;

			return formEntry;
		}

		/// <summary>
		/// Keeps All and the other folders mutually exclusive. Turning All on switches every other
		/// toggle off, and turning any other on switches All off if it was on; turning one off
		/// changes no other toggle. Example: enabling Approved while All is on sets All off and
		/// calls UpdateFilters(true, [Approved, ApprovedClosedRfi]).
		/// </summary>
		private void TaskFolderBoolFormEntry_ValueChanged(object sender, bool enable)
		{
			FolderFilterKindEnum filter = (FolderFilterKindEnum)((FormEntry)sender).DataObject;
			List<FolderFilterKindEnum> filters = new List<FolderFilterKindEnum>()
			{
				filter
			};

			// ApprovedClosedRfi has no toggle of its own, so it is enabled and disabled together
			// with Approved.
			if (filter == FolderFilterKindEnum.Approved)
				filters.Add(FolderFilterKindEnum.ApprovedClosedRfi);

			if (filter == FolderFilterKindEnum.All)
			{
				if (enable)
				{
					foreach (KeyValuePair<BoolFormEntry, FolderFilterKindEnum> kv in formEntryToFilter.Where(kv => kv.Value != FolderFilterKindEnum.All))
						kv.Key.Value = false;
				}
			}
			else
			{
				if (enable)
				{
					BoolFormEntry entry = formEntryToFilter.First(kv => kv.Value == FolderFilterKindEnum.All).Key;
					if (entry.Value)
						entry.Value = false;
				}
			}

			ViewModel.TaskFilter.UpdateFilters(enable, filters);
		}

		/// <summary>
		/// Form mode shows the chosen forms, a zone picker, the status toggles and a reset button.
		/// </summary>
		private List<FormSection> GetChecklistItems()
		{
			return new List<FormSection>()
			{
				GetSelectedFormsSection(),
				GetFormsLocationFilterSection(),
				GetRegistrationStatusSection(),
				GetClearFilterRegistrationSection()
			};
		}

		private FormSection GetSelectedFormsSection()
		{
			FormSection section = new FormSection();
			// GetSelectedChecklistFormEntries returns null when no ID list exists, so no form
			// entries are added and only the button is shown.
			GetSelectedChecklistFormEntries()?.ForEach(section.Children.Add);
			section.Children.Add(new ButtonFormEntry
			{
				Value = L.T("Select forms"),
				TextColor = CalbedexUtil.CalbedexGreenColor,
				Clicked = SelectForms
			});
			return section;
		}

		/// <summary>
		/// Three guards run in order: configuration still updating, last update failed, no
		/// templates. Because the update checks come first, a template list that is empty during an
		/// update is not reported as a project with no forms.
		/// </summary>
		private void SelectForms()
		{
			if (ProjectCache.Instance.ChecklistConfiguration.Updating)
			{
				DisplayAlert(L.T("Project configuration is updating"), L.T("Please try again later."), L.T("OK"));
				return;
			}

			if (ProjectCache.Instance.ChecklistConfiguration.UpdateFailed)
			{
				DisplayAlert(L.T("Could not retrieve forms"), L.T("Please try again later."), L.T("OK"));
				// Starts a forced reload that skips the cache, so a later tap can find the forms.
				ProjectCache.Instance.ChecklistConfiguration.Update(loadFromCache: false, force: true, triggerUpdate: true);
				return;
			}

			if (ProjectCache.Instance.ChecklistConfiguration.Templates?.Any() != true)
			{
				DisplayAlert(L.T("This project has no forms"), L.T("Ask the project administrator to add forms via the web interface."), L.T("OK"));
				return;
			}

			SelectItemTreePageConfiguration configuration = new SelectItemTreePageConfiguration()
			{
				PresentationStyle = PresentationStyle.Popup,
				AllowToggleBetweenMultiSingleLeafSelection = true
			};

			SelectItemTreePage page = new SelectItemTreePage(L.T("Select forms"), ViewModel.GetChecklistFolderNodes(), configuration);

			page.ItemsSelected += Forms_ItemsSelected;
			page.Popped += Forms_Popped;

			Navigation.PushPopupAsyncFixed(page, true);
		}

		private void Forms_Popped(object sender, EventArgs e)
		{
			(sender as SelectItemTreePage).ItemsSelected -= Forms_ItemsSelected;
			(sender as SelectItemTreePage).Popped -= Forms_Popped;
		}

		private void Forms_ItemsSelected(object sender, List<FieldTreeNode> nodes)
		{
			// The selection replaces the earlier ID list completely instead of merging into it.
			ViewModel.ChecklistTypeIDs = new List<int>();

			foreach (FieldTreeNode node in nodes)
			{
				APP_ChecklistFolder checkListFolder = node?.DataObject as APP_ChecklistFolder;

				// Only nodes whose folder is of type Checklist and has a ChecklistTypeID count;
				// other folders and null nodes are skipped.
				if (checkListFolder?.Type == APP_ChecklistFolderTypeEnum.Checklist)
				{
					if (checkListFolder.ChecklistTypeID != null)
					{
						ViewModel.ChecklistTypeIDs.Add((int)checkListFolder.ChecklistTypeID);
					}
				}
			}

			// The list is rebuilt so the chosen forms show as checked entries, then the tree popup
			// is closed.
			SetListItems();

			Navigation.PopPopupAsyncFixed(true);
		}

		private List<BoolFormEntry> GetSelectedChecklistFormEntries()
		{
			// Each ID becomes a checked toggle labelled with its template name; IDs whose template
			// is not in the cache are dropped through the null filter.
			return ViewModel.ChecklistTypeIDs?
				.Select(typeID =>
				{
					APP_ChecklistTemplate template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);
					if (template == null)
						return null;

					BoolFormEntry formEntry = new BoolFormEntry()
					{
						Label = template.Name,
						Value = true,
						DataObject = typeID,
						Image = "Checklist.png"
					};
					formEntry.ValueChanged += BoolFormEntry_ValueChanged;
					return formEntry;
				})
				.Where(x => x != null)
				.ToList();
		}

		/// <summary>
		/// Unchecking removes the ID from the view model but leaves the entry on screen until the
		/// next rebuild, so checking it again adds the ID back.
		/// </summary>
		private void BoolFormEntry_ValueChanged(object sender, bool value)
		{
			int typeID = (int)((FormEntry)sender).DataObject;

			if (value)
			{
				ViewModel.ChecklistTypeIDs.Add(typeID);
			}
			else
			{
				ViewModel.ChecklistTypeIDs.Remove(typeID);
			}
		}

		private FormSection GetFormsLocationFilterSection()
		{
			FormSection section = new FormSection();

			section.Children = new List<FormEntry>()
			{
				new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ZoneNames), "ShowZone")
				{
					Label = L.T("Zone"),
					Clicked = SelectZone
				}
			};

			return section;
		}

		private List<FormSection> GetControlPlanRegistrationItems()
		{
			return new List<FormSection>()
			{
				GetControlPlansSection(),
				GetSelectedControlPlanFilterSection(),
				GetRegistrationStatusSection(),
				GetClearFilterRegistrationSection()
			};
		}

		/// <summary>
		/// Lists the active plans of the filter's plan type, ordered by each name's Pad10 value,
		/// with a checkmark on the current ControlPlanID. Each entry's Clicked lambda captures its
		/// own plan, because a foreach variable is new on every pass.
		/// </summary>
		private FormSection GetControlPlansSection()
		{
			controlPlanEntries = new List<(int controlPlanID, NavigateFormEntry entry)>();
			FormSection section = new FormSection();

			foreach (APP_ControlPlan plan in ProjectCache.Instance.ControlPlanConfiguration.GetActiveControlPlans(ViewModel.ControlPlanRegistrationFilter.PlanType).OrderBy(plan => (plan.Name).Pad10()))
			{
				NavigateFormEntry entry = new NavigateFormEntry
				{
					Label = plan.Name,
					CellAccessory = ViewModel.ControlPlanID == plan.ID ? AccessoryType.Checkmark : AccessoryType.NoAccessory
				};
				controlPlanEntries.Add((plan.ID, entry));
				entry.Clicked = () => SelectControlPlan(plan);
				section.Children.Add(entry);
			}

			return section;
		}

		/// <summary>
		/// Returns early when no plan entries have been built. Otherwise moves the checkmark to the
		/// chosen plan and selects all of that plan's items and attached forms, since no lists are
		/// passed on.
		/// </summary>
		private void SelectControlPlan(APP_ControlPlan plan)
		{
			if (controlPlanEntries == null)
				return;

			ViewModel.ControlPlanID = plan.ID;

			foreach ((int controlPlanID, NavigateFormEntry entry) tuple in controlPlanEntries)
				tuple.entry.CellAccessory = tuple.controlPlanID == plan.ID ? AccessoryType.Checkmark : AccessoryType.NoCheckmark;

			SelectControlPlanItemsAndChecklists(plan);
		}

		private FormSection GetSelectedControlPlanFilterSection()
		{
			FormSection section = new FormSection();

			section.Children = new List<FormEntry>()
			{
				new NavigateFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ControlPlanItemsCount))
				{
					Label = L.T("Inspection points"),
					Clicked = SelectControlPlanItems
				},
				new NavigateMultiLineFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ZoneNames), "ShowZone")
				{
					Label = L.T("Zone"),
					Clicked = SelectZone
				}
			};

			return section;
		}

		private void SelectControlPlanItems()
		{
			if (ViewModel.ControlPlanID.HasValue)
			{
				// Preselects items whose ID is in ControlPlanItemIDs or whose attached form type
				// is in ChecklistTypeIDs; an item without an attached form is tested as 0.
				APP_ControlPlan plan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(ViewModel.ControlPlanID.Value);
				List<APP_ControlPlanItem> selectedItems = plan.GetAllItems().Where(item => ViewModel.ControlPlanItemIDs.Contains(item.ID) || ViewModel.ChecklistTypeIDs.Contains(item.AttachedChecklistTypeID.GetValueOrDefault())).ToList();
				SelectControlPlanItemsPage selectControlPlanItemsPage = new SelectControlPlanItemsPage(plan.ID, plan.Name, selectedItems, SelectControlPlanItemsPage.SelectionMode.SelectFilter);
				selectControlPlanItemsPage.Popped += SelectControlPlanItemsPage_Popped;
				Navigation.PushAsyncFixed(selectControlPlanItemsPage, true);
			}
			else
			{
				// Without a chosen plan the page is not opened, and the message names inspection
				// or test plans according to the mode.
				string message = ViewModel.RegistrationMode == RegistrationMode.InspectionPlan ? L.T("Please choose an inspection plan first") : L.T("Please choose a test plan first");
				DisplayAlert(message, null, L.T("OK"));
			}
		}

		private void SelectControlPlanItemsPage_Popped(object sender, EventArgs e)
		{
			SelectControlPlanItemsPage selectControlPlanItemsPage = (SelectControlPlanItemsPage)sender;
			selectControlPlanItemsPage.Popped -= SelectControlPlanItemsPage_Popped;
			// The page's selected items and forms replace the view model's lists, then the
			// sections are rebuilt to show the new counts.
			SelectControlPlanItemsAndChecklists(selectControlPlanItemsPage.ViewModel.ControlPlan, selectControlPlanItemsPage.SelectedControlPlanItemIDs, selectControlPlanItemsPage.SelectedChecklistTypeIDs);
			SetListItems();
		}

		/// <summary>
		/// Splits the plan's items: items without an attached form go to ControlPlanItemIDs and
		/// attached form type IDs go to ChecklistTypeIDs, and each given list overrides its part on
		/// its own. Example: items 1 and 3 plain, item 2 attached to type 7, no lists given, gives
		/// ControlPlanItemIDs [1, 3] and ChecklistTypeIDs [7].
		/// </summary>
		private void SelectControlPlanItemsAndChecklists(APP_ControlPlan plan, List<int> selectedControlPlanItemIDs = null, List<int> selectedChecklistTypeIDs = null)
		{
			List<int> parsedControlPlanIds = plan
				.GetAllItems()
				.Where(item => !item.AttachedChecklistTypeID.HasValue)
				.Select(item => item.ID)
				.ToList();

			ViewModel.ControlPlanItemIDs = selectedControlPlanItemIDs ?? parsedControlPlanIds;

			List<int> parsedChecklistIds = plan
				.GetAllItems()
				.Where(item => item.AttachedChecklistTypeID.HasValue)
				.Select(item => item.AttachedChecklistTypeID.Value)
				.ToList();

			ViewModel.ChecklistTypeIDs = selectedChecklistTypeIDs ?? parsedChecklistIds;
		}

		private List<FormSection> GetCaptureItems()
		{
			// Nothing to filter, just show text message
			ViewModel.SetErrorMessage(L.T("No additional filters"));

			// The empty section list leaves only the message on screen.
			return new List<FormSection>();
		}

		private FormSection GetRegistrationStatusSection()
		{
			// The section is bound to ShowChecklistStatus; the started toggle has a second binding
			// to ShowStartedChecklistsStatus, which HasStatusFilter also checks.
			FormSection section = new FormSection(ViewModel, nameof(RegistrationFilterMainViewModel.ShowChecklistStatus));
			section.Children = new List<FormEntry>()
			{
				new BoolFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ShowStartedChecklists), nameof(RegistrationFilterMainViewModel.ShowStartedChecklistsStatus))
				{
					Label = L.T("Include started (checklists)", "Include started"),
					Image = "RegistrationDot.png",
					ImageTintColor = FieldUtilities.StartedChecklistUIColor,
				},
				new BoolFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ShowCompletedChecklists))
				{
					Label = L.T("Include completed (checklists)", "Include completed"),
					Image = "RegistrationDot.png",
					ImageTintColor = FieldUtilities.CompletedChecklistUIColor,
				},
				new BoolFormEntry(ViewModel, nameof(RegistrationFilterMainViewModel.ShowPlannedChecklists))
				{
					Label = L.T("Include planned (checklists)", "Include planned"),
					Image = "RegistrationDot.png",
					ImageTintColor = FieldUtilities.DraftUIColor,
				}
			};
			return section;
		}

		private FormSection GetClearFilterRegistrationSection()
		{
			FormSection section = new FormSection();

			section.Children = new List<FormEntry>()
			{
				new ButtonFormEntry()
				{
					Value = L.T("Reset filter"),
					TextColor = Color.Red,
					Clicked = ClearRegistrationFilterHandler
				}
			};

			return section;
		}

		private void ClearRegistrationFilterHandler()
		{
			// The list is rebuilt afterwards, because the form entries and checkmarks were created
			// from the lists that were just cleared.
			ViewModel.ClearRegistrationFilter();
			SetListItems();
		}

		private void SelectZone()
		{
			// The picker starts from the current zones; Page_ZonesSelected stores each chosen
			// item's MatchName.
			SelectItemPopupPage selectZonePage = ZoneUtilities.GetSelectZonePage(ViewModel.Zones);
			selectZonePage.ItemsSelected += Page_ZonesSelected;
			selectZonePage.Popped += SelectZonePage_Popped;
			Navigation.PushPopupAsyncFixed(selectZonePage, true);
		}

		private void Page_ZonesSelected(object sender, List<ListItem> items)
		{
			// The popup is closed before the zones are stored; its pop runs SelectZonePage_Popped,
			// which detaches both handlers.
			Navigation.PopPopupAsyncFixed(true);

			ViewModel.Zones = items
				.Select<ListItem, string>(i => i.MatchName)
				.ToList();
		}

		private void SelectZonePage_Popped(object sender, EventArgs e)
		{
			(sender as SelectItemPopupPage).ItemsSelected -= Page_ZonesSelected;
			(sender as SelectItemPopupPage).Popped -= SelectZonePage_Popped;
		}

		/// <summary>
		/// Writes the mode and the form and control plan filters into the project settings, then
		/// saves them once.
		/// </summary>
		private void SaveSettings()
		{
			ProjectCache.Instance.Settings.RegistrationMode = ViewModel.RegistrationMode;
			ProjectCache.Instance.Settings.SetChecklistFilter(ViewModel.ChecklistFilter);
			ProjectCache.Instance.Settings.SetControlPlanRegistrationFilter(ViewModel.ControlPlanRegistrationFilter);
			ProjectCache.Instance.Settings.Save();
		}

		/// <summary>
		/// The started toggle counts only while ShowStartedChecklistsStatus is true. Example: with
		/// it false and only ShowStartedChecklists on, this returns false.
		/// </summary>
		private bool HasStatusFilter()
		{
			return ViewModel.ShowStartedChecklistsStatus ?
				ViewModel.ShowStartedChecklists || ViewModel.ShowPlannedChecklists || ViewModel.ShowCompletedChecklists :
				ViewModel.ShowPlannedChecklists || ViewModel.ShowCompletedChecklists;
		}

		/// <summary>
		/// Picks a warning per mode when nothing is selected; form and plan modes also need a
		/// status, and that warning replaces the earlier one. Capture modes never warn. If there is
		/// a warning, the user must confirm; Cancel returns false.
		/// </summary>
		private async Task<bool> CanProceed()
		{
			string filterMessage = null;
			bool hasChecklistFilter = ViewModel.ChecklistTypeIDs?.Any() == true;
			bool hasPlanFilter = ViewModel.ControlPlanItemIDs?.Any() == true;

			bool registrationMode = false;

			switch (ViewModel.RegistrationMode)
			{
				case RegistrationMode.Task:
					if (!ViewModel.TaskFilter.Filters.Any())
						filterMessage = L.T("Select one or more folders to show tasks on the drawing.");

					break;
				case RegistrationMode.Form:
					registrationMode = true;
					if (!hasChecklistFilter)
						filterMessage = L.T("Select one or more forms to show them on the drawing.");

					break;
				case RegistrationMode.InspectionPlan:
					registrationMode = true;
					if (!hasChecklistFilter && !hasPlanFilter)
						filterMessage = L.T("Select one or more inspection plan types to show them on the drawing.");

					break;
				case RegistrationMode.TestPlan:
					registrationMode = true;
					if (!hasChecklistFilter && !hasPlanFilter)
						filterMessage = L.T("Select one or more test plan types to show them on the drawing.");

					break;
				case RegistrationMode.Capture360:
				case RegistrationMode.CapturePhotoAlbum:
					break;
				default:
					throw new NotImplementedException($"{nameof(RegistrationFilterMainPage)}.{nameof(CanProceed)}() needs to implement {Enum.GetName(typeof(RegistrationMode), ViewModel.RegistrationMode)}");
			}

			// Example: an inspection plan with items chosen but every status toggle off still
			// warns, this time about statuses.
			if (registrationMode && !HasStatusFilter())
				filterMessage = L.T("Select one or more statuses to show them on the drawing.");

			if (!string.IsNullOrWhiteSpace(filterMessage))
			{
				if (!await DisplayAlert(L.T("Continue without a filter?"), filterMessage, L.T("Continue without filter"), L.T("Cancel")))
					return false; // cancel
			}

			return true;
		}

		/// <summary>
		/// Awaits the check, then saves and raises FilterSelected; the page does not close itself
		/// here.
		/// </summary>
		private async void OKHandler()
		{
			if (!await CanProceed())
				return;

			SaveSettings();
			FilterSelected?.Invoke(this, ViewModel.RegistrationMode);
		}
	}
}
