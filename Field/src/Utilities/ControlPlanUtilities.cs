/*
 * Static helpers for control plans held in ProjectCache.Instance.ControlPlanConfiguration. They
 * open or start registrations, check whether cached registrations are stale, check role access and
 * build selection trees. Most methods resolve a plan from an item ID and then read its fields.
 * Registration creation runs GetNewControlPlanRegistration first and builds a BIM selection only
 * when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Views;

namespace Field.Utilities
{
	internal class ControlPlanUtilities
	{
		/// <summary>
		/// A pending outbox action with data for this checklist wins, so the page opens on the
		/// unsent local data instead of loading by ID; the title is only used in the fallback.
		/// </summary>
		public static ComposeControlPlanRegistrationPage GetControlPlanRegistrationPageWithOutboxCheck(int reflectedChecklistID, string title)
		{
			ControlPlanRegistrationAction outboxAction = Common.Caching.Synchronization.Outbox<ControlPlanRegistrationAction>.Instance.GetAction(reflectedChecklistID);

			if (outboxAction?.Data != null)
			{
				return new ComposeControlPlanRegistrationPage(outboxAction.Data, false, outboxAction.PlannedID, null);
			}

			return new ComposeControlPlanRegistrationPage(reflectedChecklistID, title);
		}

		public static APP_PostControlPlanRegistration GetNewControlPlanRegistration(int controlPlanItemID)
		{
			var controlPlanInfo = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(controlPlanItemID);

			var controlplan = controlPlanInfo.plan;
			var type = controlPlanInfo.type;
			var item = controlPlanInfo.item;

			// The plan is fetched again by ID and used as the template. A registration needs both
			// its reflected checklist template ID and type ID, otherwise null is returned.
			var templateControlPlan = controlplan == null ? null : ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(controlplan.ID);

			if (templateControlPlan?.ReflectedChecklistTemplateID == null || templateControlPlan?.ReflectedChecklistTypeID == null)
			{
				return null;
			}

			return new APP_PostControlPlanRegistration
			{
				Guid = Guid.NewGuid().ToString(),
				ItemIDs = new List<int> { item!.ID },
				ChecklistTemplateID = templateControlPlan.ReflectedChecklistTemplateID!.Value,
				ChecklistTypeID = templateControlPlan.ReflectedChecklistTypeID!.Value,
				ControlPlanID = templateControlPlan.ID,
				ControlPlanType = type.Name
			};
		}

		public static (APP_PostControlPlanRegistration newRegistration, BimSelection bimSelection) CreateNewPlannedControlPlanRegistration(int controlPlanItemID, LocationCompactItem location)
		{
			var newRegistration = GetNewControlPlanRegistration(controlPlanItemID);
			// No BIM selection is built when no registration could be made, so the caller gets
			// (null, null).
			var bimSelection = newRegistration == null ? null : ChecklistUtilities.GetPlannedRegistrationBimSelection(location);

			return (newRegistration, bimSelection);
		}

		public static bool IsOutdated(int reflectedChecklistID, bool nonExistingIsOutdated = false)
		{
			var cacheModified = ProjectCache.Instance.GetControlPlanRegistrationCache().GetModifiedDate(reflectedChecklistID);
			// We look up in the normal checklist list
			var registrationModified = ProjectCache.Instance.GetChecklistListCache().Get(reflectedChecklistID)?.Modified;

			// The comparison of the registration cache date against the checklist list date is
			// left to RegistrationUtilities, with the flag passed on unchanged.
			return RegistrationUtilities.IsOutdated(cacheModified, registrationModified, nonExistingIsOutdated);
		}

		/// <summary>
		/// Passes true for nonExistingIsOutdated, unlike DeleteIfOutdated, which uses the default
		/// false; a null input gives an empty list.
		/// </summary>
		public static List<int> GetOutdated(IEnumerable<ChecklistCompactItem>? registrations) =>
			registrations?
				.Where(c => IsOutdated(c.ID, true))
				.Select(c => c.ID)
				.ToList() ??
			new List<int>();

		public static void DeleteIfOutdated(int reflectedChecklistID)
		{
			if (IsOutdated(reflectedChecklistID))
			{
				ProjectCache.Instance.GetControlPlanRegistrationCache().Delete(reflectedChecklistID);
			}
		}

		/// <summary>
		/// A plan with neither work package nor discipline is open to every role, one with only a
		/// work package needs the role's to match, otherwise both must match. Example: a plan with
		/// WP 5 and no discipline, with a role of WP 5 and discipline 2, gives true; the same plan
		/// with discipline 3 gives false. An item with no plan gives false.
		/// </summary>
		public static bool CanRoleUseInspectionPlan(APP_Role role, int inspectionPlanItemID)
		{
			var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanFromItemID(inspectionPlanItemID);

			if (controlPlan == null)
			{
				return false;
			}

			if (controlPlan.WorkPackageID == null && controlPlan.DisciplineID == null)
			{
				// No need for further filtering
				return true;
			}

			if (controlPlan.WorkPackageID == role.WorkPackageID && controlPlan.DisciplineID == null)
			{
				// We need only work package to match
				return true;
			}

			if (controlPlan.WorkPackageID == role.WorkPackageID && controlPlan.DisciplineID == role.DisciplineID)
			{
				// We need both work package and discipline to match
				return true;
			}

			return false;
		}

		/// <summary>
		/// Items without a plan or without a reflected type ID are skipped, and duplicates are
		/// removed, so two items from one plan add a single ID.
		/// </summary>
		public static List<int> GetReflectedChecklistTypeIDs(List<int> controlPlanItemIDs)
		{
			var list = new List<int>();

			foreach (var itemID in controlPlanItemIDs)
			{
				var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanFromItemID(itemID);

				if (controlPlan != null)
				{
					if (controlPlan.ReflectedChecklistTypeID != null)
					{
						list.Add(controlPlan.ReflectedChecklistTypeID.Value);
					}
				}
			}

			return list.Distinct().ToList();
		}

		public static (bool result, string title, string message) CanEditControlPlanRegistration(List<int>? controlPlanItemIDs)
		{
			var planInfo = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItemIDs(controlPlanItemIDs);

			var controlPlan = planInfo.plan;
			var type = planInfo.type;
			// Only the result depends on the plan. The title is fixed, and the message is set only
			// while the configuration is updating, whatever the result.
			var canCreateRegistrations = controlPlan != null && type != null && controlPlan.CanCreateRegistrations;

			var title = "Template is not available".T();
			var message = ProjectCache.Instance.ControlPlanConfiguration.Updating ? "Please try again.".T() : null;

			return (canCreateRegistrations, title, message);
		}

		// Used for selecting controlplans for filter, project description, new reporting etc.
		public static List<FieldTreeNode> GetControlPlanPlanTreeNodes(ControlPlanTypeEnum type, List<int> selectedControlPlanItemIDs, List<int> selectedChecklistTypeIDs)
		{
			var controlPlans = ProjectCache.Instance.ControlPlanConfiguration.GetActiveControlPlans(type);

			// No active plans gives null, while plans that are all filtered out below give an
			// empty list.
			if (controlPlans.Any() != true)
			{
				return null;
			}

			// Plans are grouped into one folder per work package, named after the first plan's
			// work package name.
			var nodes = controlPlans
				.Where(p => p.WorkPackageID != null) // We should only list those with work packages
				.GroupBy(p => p.WorkPackageID)
				.Select(group =>
				{
					var wpName = group.FirstOrDefault()?.WorkPackageName;
					
					var node = new FieldTreeNode
					{
						Title = wpName,
						IconFileName = "FolderSelected.png",
						IsExpanded = true
					};

					var children = group
						// Only those with child items should be possible to click on
						.Where(HasItems)
						.Where(g => g.CanCreateRegistrations)
						.OrderBy(t => t.Name.Pad10(), StringComparer.InvariantCultureIgnoreCase)
						.Select(g => GetControlPlanNode(g, selectedControlPlanItemIDs, selectedChecklistTypeIDs))
						.ToList();
					node.AddChildren(children);

					return node;
				})
				.OrderBy(group => group.Title.Pad10(), StringComparer.InvariantCultureIgnoreCase)
				.Where(node => node.Children.Count > 0)
				.ToList();

			return nodes;
		}

		// Used for selecting controlplan for filter, project description, new reporting etc.
		private static Common.Controls.Tree.TreeNode GetControlPlanNode(APP_ControlPlan controlPlan, List<int> selectedControlPlanItemIDs, List<int> selectedChecklistTypeIDs)
		{
			var node = new FieldTreeNode
			{
				Title = controlPlan.Name,
				IsSelectable = true,
				DataObject = controlPlan,
				IconFileName = controlPlan.PlanType == ControlPlanTypeEnum.InspectionPlan ? "InspectionPlanSelected.png" : "TestPlanSelected.png",
				IsSelected = false // We don't care about the selected state at this point
			};

			return node;
		}

		public static List<APP_ControlPlan> GetControlPlansWithZone(string? zoneName)
		{
			// A blank zone name or a missing plan list gives null. Otherwise a plan matches when
			// any of its items has a zone whose Name equals zoneName exactly, case included.
			if (string.IsNullOrWhiteSpace(zoneName))
			{
				return null;
			}

			var controlPlans = ProjectCache.Instance.ControlPlanConfiguration.ControlPlans;

			if (controlPlans == null)
			{
				return null;
			}

			return controlPlans
				.Where(plan => GetControlPlanItemsForControlPlan(plan)
								.Any(item => item.Zones?.Any(zone => zone.Name == zoneName) == true))
				.ToList();
		}

		/// <summary>
		/// The item walk is lazy, so Any stops at the first item found.
		/// </summary>
		public static bool HasItems(APP_ControlPlan? controlPlan) =>
			controlPlan != null &&
			GetControlPlanItemsForControlPlan(controlPlan).Any();

		private static IEnumerable<APP_ControlPlanItem> GetControlPlanItemsForControlPlan(APP_ControlPlan controlPlan)
		{
			foreach (var type in controlPlan.Types)
			{
				foreach (var group in type.Groups)
				{
					foreach (var item in group.Items)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// Maps the two plan types to registration modes; null or any other value gives null.
		/// </summary>
		public static RegistrationMode? ControlPlanTypeToRegistrationMode(ControlPlanTypeEnum? type)
		{
			if (type != null)
			{
				switch (type)
				{
					case ControlPlanTypeEnum.InspectionPlan:
						return RegistrationMode.InspectionPlan;
					case ControlPlanTypeEnum.TestPlan:
						return RegistrationMode.TestPlan;
				}
			}
			
			return null;
		}

		/// <summary>
		/// The reverse of the overload above, from registration mode back to plan type, with the
		/// same null fallback.
		/// </summary>
		public static ControlPlanTypeEnum? ControlPlanTypeToRegistrationMode(RegistrationMode? mode)
		{
			if (mode != null)
			{
				switch (mode)
				{
					case RegistrationMode.InspectionPlan:
						return ControlPlanTypeEnum.InspectionPlan;
					case RegistrationMode.TestPlan:
						return ControlPlanTypeEnum.TestPlan;
				}
			}
			
			return null;
		}
	}
}
