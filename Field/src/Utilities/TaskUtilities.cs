/*
 * Static helpers for the task workflow. They build PostTask objects, map TaskActionEnum values to
 * labels and icons, and work out which actions a task allows from the role configuration in
 * ProjectCache.Instance.TaskConfiguration. PerformTaskAction runs a chain of guards and asks
 * GetActions for the allowed actions, which it turns into labelled sheet entries through
 * GetTaskActionLabelsForActions. After the user picks one, it builds a ComposeTaskPage and opens
 * it modally. GetActions in turn relies on the subordinate and superior lookups defined here. The
 * rest are small extension and page-building helpers for property definitions, checklists and
 * workflow filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Controls.Form;
using Field.Models;
using Field.Service;
using Field.ViewModels;
using Field.ViewModels.Popups;
using Field.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

using static Common.Utilities.L;

namespace Field.Utilities
{
	public static class TaskUtilities
	{
		/// <summary>
		/// Builds an empty task with an initialised property list, so callers can add values
		/// without a null check.
		/// </summary>
		public static PostTask CreateTask()
		{
			var task = new PostTask { Properties = new List<PropertyValue>() };
			// The TaskCompactItem overload below calls SetGuids in the same way; the draft
			// overload does not.
			task.SetGuids();

			return task;
		}

		/// <summary>
		/// Copies the identity and role routing fields from the compact item and records which
		/// action the new post represents.
		/// </summary>
		public static PostTask CreateTask(TaskCompactItem task, TaskActionEnum action)
		{
			var postTask = new PostTask
			{
				Title = task.TaskTitle,
				TaskID = task.TaskID,
				CreatedForRoleID = task.CreatedForRoleID,
				RecentUserRoleID = task.RecentUserRoleID,
				TypeID = task.TypeID,
				Action = action,
				Properties = new List<PropertyValue>()
			};
			postTask.SetGuids();

			return postTask;
		}

		/// <summary>
		/// Draft variant: marks the post as SaveAsDraft and calls no SetGuids. CreatedForRoleID,
		/// RecentUserRoleID and Action keep their default values.
		/// </summary>
		public static PostTask CreateTask(APP_Draft draft)
		{
			return new PostTask
			{
				Title = draft.Title,
				TaskID = draft.TaskID,
				TypeID = draft.TypeID,
				SaveAsDraft = true,
				Properties = new List<PropertyValue>()
			};
		}

		/// <summary>
		/// The table is rebuilt on each call. Its order is the order in which
		/// GetTaskActionLabelsForActions returns labels, and so the order of the action sheet.
		/// Update and UpdateRfi share the same label.
		/// </summary>
		private static List<ValueTuple<TaskActionEnum, string>> GetTaskActionsAndLabels()
		{
			return new List<ValueTuple<TaskActionEnum, string>>
			{
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.New, T("Send")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.Update, T("Add information")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.ApproveClose, T("Approve close")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.ApproveFollowup, T("Approved followup")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.Assign, T("Assign")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.Complete, T("Report ready")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.Reject, T("Reject")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.UpdateRfi, T("Add information")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.ForwardRfi, T("Approve and forward")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.RejectCloseRfi, T("Reject, close")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.ApproveCloseRfi, T("Approve, close")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.RequestInfoRfi, T("Request info")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.CreateSafetyIssueFromObservation, T("Create safety issue")),
				new ValueTuple<TaskActionEnum, string>(TaskActionEnum.ArchiveObservation, T("Archive (verb)"))
			};
		}

		/// <summary>
		/// Filters the fixed table rather than mapping the input, so output order follows the
		/// table, not the input. Actions absent from the table are dropped, and duplicates in the
		/// input are not repeated. For example, [Reject, Update] gives [(Update, "Add
		/// information"), (Reject, "Reject")].
		/// </summary>
		public static List<(TaskActionEnum Action, string Label)> GetTaskActionLabelsForActions(List<TaskActionEnum> actions)
		{
			return GetTaskActionsAndLabels()
				.Where(
					a => actions.Contains(a.Item1)
				).ToList();
		}

		public static string TaskActionEnumToString(TaskActionEnum action)
		{
			// When no entry matches, FirstOrDefault returns a default tuple whose Item2 is null,
			// so the "Send" label is used as the fallback.
			return GetTaskActionsAndLabels().FirstOrDefault(a => a.Item1 == action).Item2 ?? T("Send");
		}

		/// <summary>
		/// Same lookup as for safety issues, narrowed to roles whose RoleType is Task; RemoveAll
		/// edits the list returned by the shared helper in place.
		/// </summary>
		public static List<APP_Subordinate> GetTaskSubordinates(int taskTypeID, bool isNewTask, int recentUserRoleID)
		{
			var result = GetAllTaskTypeSubordinates(taskTypeID, isNewTask, recentUserRoleID);
			result.RemoveAll(sub => sub.Role.RoleType != RoleTypeEnum.Task);

			return result;
		}

		/// <summary>
		/// New tasks use the roles allowed to create the type. Existing tasks use the subordinates
		/// of the recent role, plus subordinates reached from other workflows under that role's
		/// root role.
		/// </summary>
		private static List<APP_Subordinate> GetAllTaskTypeSubordinates(int taskTypeID, bool isNewTask, int recentUserRoleID)
		{
			var taskConfiguration = ProjectCache.Instance.TaskConfiguration;

			var subordinates = isNewTask
				? taskConfiguration.GetSubordinatesAllowedToCreate(taskTypeID)
				: taskConfiguration.GetSubordinates(taskTypeID, recentUserRoleID);

			// If the recent role cannot be found, no cross-workflow roles are merged and the
			// direct subordinates are returned as they are.
			if (!isNewTask)
			{
				var parentRole = taskConfiguration.GetRole(recentUserRoleID);
				if (parentRole != null)
				{
					// Get subordinates from other workflows
					var otherSubordinates = taskConfiguration.GetSubordinatesFromOtherWorkflows(parentRole.RootRoleID, taskTypeID);
					subordinates.AddRange(otherSubordinates);
					// A role reachable both directly and through another workflow would otherwise
					// appear twice; entries are deduplicated on RoleID.
					subordinates = subordinates.DistinctBy(r => r.Role.RoleID).ToList();
				}
			}

			return subordinates;
		}

		/// <summary>
		/// Same as GetTaskSubordinates but keeps only SafetyIssue roles.
		/// </summary>
		public static List<APP_Subordinate> GetSafetyIssueSubordinates(int taskTypeID, bool isNewTask, int recentUserRoleID)
		{
			var result = GetAllTaskTypeSubordinates(taskTypeID, isNewTask, recentUserRoleID);
			result.RemoveAll(sub => sub.Role.RoleType != RoleTypeEnum.SafetyIssue);

			return result;
		}

		/// <summary>
		/// Each severity's colour string is obtained through T with a "#severity…" key. Any
		/// severity without a case throws.
		/// </summary>
		public static Color GetSafetySeverityColor(SeverityEnum severity)
		{
			string hex;
			switch (severity)
			{
				case SeverityEnum.Low:            hex = T("#severityLow"); break;
				case SeverityEnum.Moderate:       hex = T("#severityModerate"); break;
				case SeverityEnum.High:           hex = T("#severityHigh"); break;
				case SeverityEnum.Critical:       hex = T("#severityCritical"); break;
				case SeverityEnum.VeryCritical:   hex = T("#severityVeryCritical"); break;
				default:                          throw new NotImplementedException("GetSafetySeverityColor(...) needs to implement " + Enum.GetName(typeof(SeverityEnum), severity));
			}

			// A "0x" prefix is rewritten to "#" before Color.FromHex parses it. A null or empty
			// string yields Color.Transparent instead of an exception.
			return !string.IsNullOrEmpty(hex)
				? Color.FromHex(hex.Replace("0x", "#"))
				: Color.Transparent;
		}

		/// <summary>
		/// Unlike the general task lookup, existing RFIs take the roles whose parent is
		/// recentUserRoleID, with no cross-workflow merge.
		/// </summary>
		public static List<APP_Subordinate> GetRfiSubordinates(bool isNew, int taskTypeID, int recentUserRoleID)
		{
			List<APP_Subordinate> result;
			
			if (isNew)
			{
				result = ProjectCache.Instance.TaskConfiguration.GetSubordinatesAllowedToCreate(taskTypeID);
			}
			else
			{
				result = ProjectCache.Instance.TaskConfiguration.GetSubordinatesWithParentRoleID(recentUserRoleID);
			}

			// Only selected type
			result?.RemoveAll(s => s.Role.RoleType != RoleTypeEnum.Rfi || s.Role.RfiTaskTypeID != taskTypeID);

			// A null list from the configuration passes through as null; otherwise a copy of the
			// filtered list is returned.
			return result?.ToList();
		}

		/// <summary>
		/// Returns null when the configuration has no superiors for the role, and otherwise a list
		/// of only the RFI superiors, which may be empty.
		/// </summary>
		public static List<APP_Subordinate> GetRfiSuperiors(int recentUserRoleID)
		{
			var superiors = ProjectCache.Instance.TaskConfiguration.GetSuperiors(recentUserRoleID);
			if (superiors == null)
				return null;

			var rfiSuperiors = superiors.Where(s => s.Role.RoleType == RoleTypeEnum.Rfi);
			return rfiSuperiors?.ToList();
		}

		/// <summary>
		/// False when no root role is found, because a null RoleID never equals roleID.
		/// </summary>
		public static bool IsRootRole(int roleID)
		{
			var taskConfiguration = ProjectCache.Instance.TaskConfiguration;
			var rootRole = taskConfiguration.GetRootRoleForRole(roleID);

			return rootRole?.RoleID == roleID;
		}

		/// <summary>
		/// Chooses actions in three branches: RFIs, safety observations, and every other task type.
		/// Each branch depends on whether the task has come back to the role it was created for, or
		/// has been sent down to another role.
		/// </summary>
		public static List<TaskActionEnum> GetActions(TaskCompactItem task)
		{
			var actions = new List<TaskActionEnum>();

			// Generated task
			bool isNew = task.TaskID == 0;

			var taskConfiguration = ProjectCache.Instance.TaskConfiguration;

			// Closed, rejected and approved RFIs fall through this branch and get no actions.
			if (task.IsRfi)
			{
				// If RFI is not closed
				if (task.Folder != FolderFilterKindEnum.ApprovedClosedRfi
				    && task.Folder != FolderFilterKindEnum.RejectedClosedRfi
				    && task.Folder != FolderFilterKindEnum.Rejected
				    && task.Folder != FolderFilterKindEnum.Approved)
				{
					// If the task has been returned with as more info needed
					if (task.RecentUserRoleID == task.CreatedForRoleID)
					{
						var anySubordinates = GetRfiSubordinates(isNew, task.TypeID, task.RecentUserRoleID).Any();
						// A missing AssignedToRoleID is looked up as role 0. Together with the
						// null check below, an unknown role means the user cannot forward or
						// close.
						var userRole = taskConfiguration.GetRole(task.AssignedToRoleID ?? 0);
						
						// UpdateRfi is added before the user check, so anyone viewing an open RFI
						// can add information.
						actions.Add(TaskActionEnum.UpdateRfi);
						if (userRole?.UserOnRole ?? false)
						{
							if (anySubordinates)
							{
								actions.Add(TaskActionEnum.ForwardRfi);
							}

							actions.Add(TaskActionEnum.RejectCloseRfi);
						}
					}
					// Otherwise the task is sent down
					else if (task.RecentUserRoleID > 0)
					{
						var anySubordinates = GetRfiSubordinates(isNew, task.TypeID, task.RecentUserRoleID).Any();
						var anySuperiors = GetRfiSuperiors(task.RecentUserRoleID)?.Any() ?? false;
						
						var userRole = taskConfiguration.GetRole(task.AssignedToRoleID ?? 0);
						actions.Add(TaskActionEnum.UpdateRfi);
						if (userRole?.UserOnRole ?? false)
						{
							if (anySubordinates)
							{
								actions.Add(TaskActionEnum.ForwardRfi);
							}
							else
							{
								// Approve-and-close is offered only when nobody is left to forward
								// to, so it never appears together with ForwardRfi.
								actions.Add(TaskActionEnum.ApproveCloseRfi);
							}

							if (anySuperiors)
							{
								// Request info needs at least one RFI superior of the recent role;
								// a null superiors list counts as none.
								actions.Add(TaskActionEnum.RequestInfoRfi);
							}

							actions.Add(TaskActionEnum.RejectCloseRfi);
						}
					}
				}
			}
			else if (task.TypeUsage == CommentTypeUsageEnum.SafetyObservation)
			{
				// Observations offer both actions only to a user on the assigned role, and nothing
				// otherwise.
				if (ProjectCache.Instance.TaskConfiguration.GetRole(task.AssignedToRoleID ?? 0)?.UserOnRole ?? false)
				{
					actions.Add(TaskActionEnum.CreateSafetyIssueFromObservation);
					actions.Add(TaskActionEnum.ArchiveObservation);
				}
			}
			else
			{
				// If the task has been returned with as more info needed
				if (task.RecentUserRoleID == task.CreatedForRoleID)
				{
					actions.Add(TaskActionEnum.Update);

					actions.Add(TaskActionEnum.Assign);

					actions.Add(TaskActionEnum.ApproveClose);

					// If has close followup
					if (ProjectCache.Instance.ProjectConfiguration.HasApproveFollowUp)
						actions.Add(TaskActionEnum.ApproveFollowup);
				}
				// Otherwise the task is sent down
				else if (task.RecentUserRoleID > 0)
				{
					// Sent-down tasks always get Update, Complete and Reject, plus Assign only
					// when subordinates exist. For example, with no subordinates the result is
					// [Update, Complete, Reject].
					bool anySubordinates = GetTaskSubordinates(task.TypeID, isNew, task.RecentUserRoleID).Any();
					if (anySubordinates)
					{
						actions.Add(TaskActionEnum.Update);
						actions.Add(TaskActionEnum.Assign);
					}
					else
					{
						actions.Add(TaskActionEnum.Update);
					}

					actions.Add(TaskActionEnum.Complete);

					actions.Add(TaskActionEnum.Reject);
				}
			}

			// Order here does not reach the UI; the label table decides display order.
			return actions;
		}

		/// <summary>
		/// Actions without a case, such as New, get a null icon.
		/// </summary>
		public static string GetTaskActionIcon(TaskActionEnum action)
		{
			switch (action)
			{
				case TaskActionEnum.ApproveClose:
				case TaskActionEnum.ApproveFollowup:
				case TaskActionEnum.ApproveCloseRfi:
					return "Checkmark.png";
				case TaskActionEnum.Update:
				case TaskActionEnum.UpdateRfi:
				case TaskActionEnum.CreateSafetyIssueFromObservation:
					return "Add.png";
				case TaskActionEnum.Complete:
				case TaskActionEnum.RequestInfoRfi:
					return "Reply.png";
				case TaskActionEnum.Assign:
				case TaskActionEnum.ForwardRfi:
					return "Forward.png";
				case TaskActionEnum.Reject:
				case TaskActionEnum.RejectCloseRfi:
				case TaskActionEnum.ArchiveObservation:
					return "Close.png";
				default:
					return null;
			}
		}

		/// <summary>
		/// Perform task action. Should never be called with tasks that are in outbox.
		/// </summary>
		/// <param name="actionPerformed">If not null, execute action when a task action is performed</param>
		public static async void PerformTaskAction(Page opener, TaskCompactItem task, Action actionPerformed = null)
		{
			if (task == null)
			{
				await opener.DisplayAlert(T("An error occurred"), T("Please try again."), T("OK"));
				CalbedexUtil.ReportError(new NullReferenceException("GetReportDisplayAction: TaskCompactItem task is null"));
				return;
			}

			// Templates are null only while the configuration is still loading; in that state the
			// user is asked to wait rather than being told the template is missing.
			if (ProjectCache.Instance.TaskConfiguration.Templates == null && ProjectCache.Instance.ProjectConfiguration.Updating)
			{
				await opener.DisplayAlert(T("Project configuration is updating"), T("Please try again later."), T("OK"));
				return;
			}

			if (ProjectCache.Instance.TaskConfiguration.GetTemplate(task.TypeID) == null)
			{
				await opener.DisplayAlert(T("Template not found"), T("Please try again later."), T("OK"));
				// After the alert, the template lookup has failed, so a task configuration update
				// is requested and the method ends without an action.
				ProjectCache.Instance.TaskConfiguration.Update(false, true, true);
				return;
			}

			if (Outbox<TaskAction>.Instance.ContainsAction(task.TaskID))
			{
				await opener.DisplayAlert(T("Pending update"), T("You cannot change this task before the previous change in the outbox has been sent."), T("OK"));
				return;
			}

			if (task.IsManagedHoldPointsChecklist)
			{
				await opener.DisplayAlert(T("No actions"), null, T("OK"));
				return;
			}

			// Get actions
			List<TaskActionEnum> actionEnums = GetActions(task);
			List<ValueTuple<TaskActionEnum, string>> actions = GetTaskActionLabelsForActions(actionEnums);
			if (!actions.Any())
			{
				await opener.DisplayAlert(T("No actions"), T("No actions are possible for this task."), T("OK"));
				return;
			}

			// The task cache is fetched before the sheet is shown, and the same instance is later
			// read for cache.Task and passed to the safety conversion.
			var cache = ProjectCache.Instance.GetTaskCache(task.TaskID);
			cache.Poke();

			// Show actionsheet
			var actionSheetItem = await ActionSheet.Show(
				actions.Select(t => new ActionSheetItem(t.Item2, GetTaskActionIcon(t.Item1), false, default(Color), false, t.Item1)).ToList(),
				task.IdentificationField, null, task.TaskTitle);
			// A null item means the sheet was dismissed without a choice.
			if (actionSheetItem == null) return;

			var action = (TaskActionEnum)actionSheetItem.Data;
			// Acts only on actions that GetActions allowed for this task.
			if (actionEnums.Contains(action))
			{
				// The callback runs before any page is built, so it also fires when the safety
				// conversion below fails or is cancelled.
				actionPerformed?.Invoke();

				ComposeTaskPage page;
				if (action == TaskActionEnum.CreateSafetyIssueFromObservation)
				{
					Analytics.TrackEvent("Safety", "Created a Safety issue based on an observation");

					var conversionViewModel = new SafetyIssueFromObservationViewModel(cache, task);
					var progressLoaderPopup = new ActivityPopupPage(conversionViewModel);

					// The progress popup is pushed on the main thread, and Start is awaited for
					// the conversion outcome. The popup is popped on both the success and the
					// failure path.
					Device.BeginInvokeOnMainThread(() => opener.Navigation.PushPopupAsyncFixed(progressLoaderPopup, true));

					var result = await progressLoaderPopup.Start();
					if (result == ActivityPopupViewModelBase.ClosedEvent.Success)
					{
						// The conversion yields the prefilled post, BIM selection, files and an ID
						// that is passed on as the predefined safety category.
						var (postTask, bimSelection, actionTaskID, selectedFiles) = conversionViewModel.GetResult();

						// Give compose task page safety issue data
						page = new ComposeTaskPage(
							task: postTask,
							selection: bimSelection,
							usePreviouslySelectedType: false,
							associatedAction: null, // not an task in the outbox
							recovered: false, // not restored from recovery data
							existingPhotos: new ObservableCollection<DocumentFile>(selectedFiles),
							inspectionPoint: null,
							predefinedSafetyCategoryID: actionTaskID
						);
						
						Device.BeginInvokeOnMainThread(() => opener.Navigation.PopPopupAsyncFixed(true));
					}
					else
					{ 
						Device.BeginInvokeOnMainThread(() => opener.Navigation.PopPopupAsyncFixed(true));
						return;
					}
				}
				else
				{
					var actionInfo = new TaskReportAction(action);

					// Prefers the cached full task when one exists and falls back to the compact
					// list item otherwise.
					var result = cache.Task != null
						? actionInfo.Perform(cache.Task)
						: actionInfo.Perform(task);

					// item: perform unreported action
					// task: perform reported action
					if (result.Task != null)
					{
						// The chosen action is copied onto the returned task before the compose
						// page opens.
						result.Task.Action = result.Action;
						page = new ComposeTaskPage(result.Task, usePreviouslySelectedType: true);
					}
					else if (result.Item != null)
					{
						page = new ComposeTaskPage(result.Item, result.Action);
					}
					else
						throw new ArgumentOutOfRangeException("Task and Item cannot both be null");
				}

				// Open page
				await opener.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

				// Register as action performed
				CalbedexUtil.AppRater.ReportActionTaken();
			}
		}

		#region Checklist tasks actions

		/// <summary>
		/// Fired when clicking a task compact item in the folder list. Shows a checklist or a report, depending on the kind of task item
		/// </summary>
		public static async void ShowTask(Page sender, TaskCompactItem item)
		{
			if (item.IsManagedHoldPointsChecklist)
			{
				// Items flagged as managed checklists must carry a ManagedChecklistID; Value
				// throws InvalidOperationException when it is null.
				int managedChecklistID = item.ManagedChecklistID.Value;

				// Look for in outbox
				ChecklistAction action = Outbox<ChecklistAction>.Instance.GetAction(managedChecklistID);
				// A pending outbox action wins, so unsent local changes are edited instead of the
				// cached copy.
				var page = action != null
					? new ComposeChecklistPage(action.Data, action.TypeID, null, false, action.PlannedID)
					: new ComposeChecklistPage(managedChecklistID, title: null, getFromCache: true);

				// Open page
				await sender.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
			}
			else
			{
				await sender.Navigation.PushAsyncFixed(new ReportPage(new ReportViewModel(item)));
			}
		}

		#endregion

		/// <summary>
		/// False for safety observations, tasks with no assigned role, unknown roles and closed
		/// RFIs. Otherwise it depends on whether the user is on the assigned role.
		/// </summary>
		public static bool CanShowRequestExternalInput(TaskCompactItem task)
		{
			if (task.TypeUsage == CommentTypeUsageEnum.SafetyObservation
			    || !task.AssignedToRoleID.HasValue)
				return false;

			APP_Role role = ProjectCache.Instance.TaskConfiguration.GetRole(task.AssignedToRoleID.Value);
			if ((role == null) ||
			    (task.Folder == FolderFilterKindEnum.ApprovedClosedRfi ||
			     task.Folder == FolderFilterKindEnum.RejectedClosedRfi))
				return false;
			return role.UserOnRole;
		}

		/// <summary>
		/// Only safety observations are excluded from reminders.
		/// </summary>
		public static bool CanShowSendReminder(TaskCompactItem task)
		{
			return (task.TypeUsage != CommentTypeUsageEnum.SafetyObservation);
		}

		/// <summary>
		/// canEdit depends only on whether the template exists. The title is always set, and the
		/// message is non-null only while the project configuration is updating.
		/// </summary>
		public static (bool canEdit, string title, string message) CanEdit(int typeID)
		{
			bool enabled = ProjectCache.Instance.TaskConfiguration.GetTemplate(typeID) != null;
			string title = T("Template not available");
			string message = ProjectCache.Instance.ProjectConfiguration.Updating ? T("Please try again.") : null;
			return (enabled, title, message);
		}

		/// <summary>
		/// Both multi-select list and multi-select person properties count as multi-select.
		/// </summary>
		public static bool IsMultiSelectList(this ViewPropertyDefinition item)
		{
			return item.ValueType == PropertyTypeEnum.MultiSelectList || item.ValueType == PropertyTypeEnum.MultiSelectPerson;
		}

		/// <summary>
		/// True for a non-blank description or at least one description file; a null file list
		/// counts as none.
		/// </summary>
		public static bool HasHelpTextOrDocument(this ViewPropertyDefinition item)
		{
			return !string.IsNullOrWhiteSpace(item.Description) || item.DescriptionFiles?.Any() == true;
		}

		/// <summary>
		/// Every list-like property type maps to the List cell type, Color maps to RGY and Invalid
		/// maps to Undefined. Unmapped types throw.
		/// </summary>
		public static RegistrationItemData.ValueType ToCellValueType(this PropertyTypeEnum valueType)
		{
			switch (valueType)
			{
				case PropertyTypeEnum.Text:                 return RegistrationItemData.ValueType.Text;
				case PropertyTypeEnum.Color:              return RegistrationItemData.ValueType.RGY;
				case PropertyTypeEnum.Integer:            return RegistrationItemData.ValueType.Integer;
				case PropertyTypeEnum.Float:              return RegistrationItemData.ValueType.Float;
				case PropertyTypeEnum.Date:               return RegistrationItemData.ValueType.Date;
				case PropertyTypeEnum.DateTime:           return RegistrationItemData.ValueType.DateTime;
				case PropertyTypeEnum.Enum:
				case PropertyTypeEnum.MultiSelectList:
				case PropertyTypeEnum.Person:
				case PropertyTypeEnum.MultiSelectPerson:
				case PropertyTypeEnum.ProjectCompany:
				case PropertyTypeEnum.Severity:
				case PropertyTypeEnum.SafetyCategory:
				case PropertyTypeEnum.SafetySubcategory:    return RegistrationItemData.ValueType.List;
				case PropertyTypeEnum.Invalid:              return RegistrationItemData.ValueType.Undefined;
				default:                                    throw new NotImplementedException("ToCellValueType() needs to implement " + Enum.GetName(typeof(PropertyTypeEnum), valueType));
			}
		}

		public static SelectItemPopupPage GetWorkflowFilterPage(TaskFilter filter)
		{
			// Work packages come from the filter first, then from the task configuration, then an
			// empty list, so the popup is built even when both are null.
			var workPackages = filter.WorkPackages ?? ProjectCache.Instance.TaskConfiguration.WorkPackages ?? new List<APP_WorkPackage>();
			// Builds one group per work package and one item per workflow; each item is
			// pre-checked when the filter already contains that workflow.
			List<ViewModelSearchable<ListItem>.ItemGroup> itemGroups = workPackages.Select(workPackage => new ViewModelSearchable<ListItem>.ItemGroup(workPackage.Workflows.Select(workflow => new ListItem { Name = workflow.Name, Checked = filter.Contains(workflow), Data = workflow })) { Name = workPackage.Name }).ToList();

			// SortType.Original keeps the work packages and workflows in source order.
			return new SelectItemPopupPage(T("Workflows"), itemGroups, new SelectItemPopupPage.Configuration { OrderBy = SortType.Original, ShowCancelButton = true, ShowAcceptButton = true });
		}
	}
}
