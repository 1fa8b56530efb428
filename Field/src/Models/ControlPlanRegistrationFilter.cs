/*
 * Filters compact checklist items and control plan registration actions by control plan item IDs,
 * Completed/Planned toggles and the location checks from RegistrationFilterBase. Built from a
 * plan, it keeps the IDs of items that have no attached checklist type, which are the items
 * ChecklistFilter leaves out. An item passes when any of its control plan item IDs is in the list,
 * its status is enabled and all location checks hold.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Models;
using Common.ViewModels;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Utilities;

namespace Field.Models
{
	public class ControlPlanRegistrationFilter : RegistrationFilterBase, IItemFilter<ChecklistCompactItem>
	{
		public List<int> ItemIDs {get;set;} = new List<int> { };
		public bool NoItemIDs => !ItemIDs.Any();

		public ControlPlanTypeEnum PlanType { get; private set; }

		public int? PlanID { get; set; }

		public bool IncludeCompleted {get;set;} = true;
		public bool IncludePlanned {get;set;} = true;

		public ControlPlanRegistrationFilter(ControlPlanTypeEnum planType)
		{
			PlanType = planType;
		}

		public ControlPlanRegistrationFilter(APP_ControlPlan plan)
		{
			PlanID = plan.ID;
			PlanType = plan.PlanType;
			ItemIDs = plan.GetAllItems()
				.Where(item => item.AttachedChecklistTypeID == null)
				.Select(item => item.ID)
				.ToList();
		}

		public override bool IsFiltering(bool excludeFolder = false)
		{
			if (excludeFolder) { return false; }
			// Either the base location filtering or a non-empty ID list counts as filtering.
			return base.IsFiltering(excludeFolder) || ItemIDs?.Count > 0;
		}

		public bool Contains(int itemID)
		{
			return ItemIDs?.Contains(itemID) ?? false;
		}

		public bool Contains(List<int> itemIDs)
		{
			// Every listed ID must be present. A null list passes, and so does an empty one,
			// because All over no elements is true.
			return itemIDs == null || itemIDs.All(Contains);
		}

		public SortType GetSortOrder()
		{
			return SortType.Type;
		}

		public IItemFilter<ChecklistCompactItem> Clone()
		{
			return new ControlPlanRegistrationFilter(PlanType) {
				ItemIDs = ItemIDs?.ToList(),
				IncludeCompleted = IncludeCompleted,
				IncludePlanned = IncludePlanned,
				PlanID = PlanID,
				Zones = Zones?.ToList(),
				Building = Building,
				Level = Level,
				ElementUniqueID = ElementUniqueID,
				RoomExternalID = RoomExternalID
			};
		}

		public bool IncludeItem(ChecklistCompactItem item)
		{
			// Started items never pass here, because this filter has no toggle for that status.
			bool shouldIncludeStatus =	(IncludeCompleted  &&	item.Status == ChecklistStatusEnum.Completed) ||
										(IncludePlanned    &&	item.Status == ChecklistStatusEnum.Planned  );
			// Any single match is enough; an item with IDs {3,9} passes if the filter holds 9.
			bool shouldIncludeType =	item.ControlPlanItemIDs.Any(Contains);
			return 						shouldIncludeStatus &&
										shouldIncludeType &&
										HasZone(item.Location) &&
										HasBuilding(item.Location) &&
										HasLevel(item.Location) &&
										HasElementUniqueID(item.Location) &&
										HasRoomExternalID(item.Location);
		}

		public bool IncludeItem(ControlPlanRegistrationAction action)
		{
			// The action passes if HasItemID accepts any of the filter's IDs. A null list admits
			// nothing.
			return ItemIDs?.Any(action.HasItemID)?? false;
		}

	}
}
