/*
 * Decides which compact checklist items and checklist actions pass. It combines a list of
 * checklist type IDs, three status toggles, and the location checks inherited from
 * RegistrationFilterBase (zone, building, level, element, room). An item passes only when its
 * status toggle is on, its type is in TypeIDs and every location check holds, so an empty type
 * list admits nothing. Built from a control plan, the filter takes the checklist types attached to
 * the plan's items. Clone copies the type list, toggles, mode and location settings into a new
 * instance, so the copy can be edited without changing the source.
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
	public class ChecklistFilter : RegistrationFilterBase, IItemFilter<ChecklistCompactItem>
	{
		public List<int> TypeIDs {get;set;} = new List<int> { };
		public bool NoTypes => !TypeIDs.Any();
		public int? TypeID {
			// TypeID reads null unless exactly one type is set; for example, TypeIDs {4,7} gives
			// null. Setting it replaces the whole list, so assigning null clears every type.
			get => TypeIDs.Count != 1 ? null : (int?)TypeIDs.First();
			set {
				TypeIDs = new List<int>();
				if (value != null) { TypeIDs.Add((int)value); }
			}
		}
		public bool IncludeStarted {get;set;} = true;
		public bool IncludeCompleted {get;set;} = true;
		public bool IncludePlanned {get;set;} = true;

		public RegistrationMode Mode { get; set; } = RegistrationMode.Form;

		public ChecklistFilter(){}

		public ChecklistFilter(APP_ControlPlan plan)
		{
			// Only plan items with an attached checklist type contribute, and a type attached to
			// several items appears once per item.
			TypeIDs =
				plan				.GetAllItems()
				.Where(item => 		item.AttachedChecklistTypeID != null)
				.Select(item =>		(int)item.AttachedChecklistTypeID)
				.ToList();
			// Value throws if the mapping returns null for this plan type.
			Mode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(plan.PlanType).Value;
		}

		/// <summary>
		/// Leaves exactly one status passing; a status other than these three turns all toggles
		/// off.
		/// </summary>
		public void SetStatus(ChecklistStatusEnum status)
		{
			IncludeStarted = status == ChecklistStatusEnum.Started;
			IncludeCompleted = status == ChecklistStatusEnum.Completed;
			IncludePlanned = status == ChecklistStatusEnum.Planned;
		}

		/// <summary>
		/// Only the type list counts as filtering here, and the location settings are not
		/// consulted.
		/// </summary>
		public override bool IsFiltering(bool excludeFolder = false)
		{
			if (excludeFolder) { return false; }
			return TypeIDs?.Count > 0;
		}

		public bool Contains(int typeID)
		{
			// A null list, as Clone produces from a null source list, gives false instead of
			// throwing.
			return TypeIDs?.Contains(typeID) ?? false;
		}

		public SortType GetSortOrder()
		{
			return SortType.Type;
		}

		public IItemFilter<ChecklistCompactItem> Clone()
		{
			return new ChecklistFilter {
				TypeIDs = TypeIDs?.ToList(),
				IncludeStarted = IncludeStarted,
				IncludeCompleted = IncludeCompleted,
				IncludePlanned = IncludePlanned,
				Mode = Mode,
				Zones = Zones?.ToList(),
				Building = Building,
				Level = Level,
				ElementUniqueID = ElementUniqueID,
				RoomExternalID = RoomExternalID
			};
		}

		public bool IncludeItem(ChecklistCompactItem item)
		{
			bool shouldIncludeStatus =	(IncludeStarted    && item.Status == ChecklistStatusEnum.Started  ) ||
										(IncludeCompleted  && item.Status == ChecklistStatusEnum.Completed) ||
										(IncludePlanned    && item.Status == ChecklistStatusEnum.Planned  );
			bool shouldIncludeType =	Contains(item.TypeID);

			return 						shouldIncludeStatus &&
										shouldIncludeType &&
										HasZone(item.Location) &&
										HasBuilding(item.Location) &&
										HasLevel(item.Location) &&
										HasElementUniqueID(item.Location) &&
										HasRoomExternalID(item.Location);
		}

		/// <summary>
		/// Actions match on type alone; status, mode and location are ignored.
		/// </summary>
		public bool IncludeItem(ChecklistAction action)
		{
			return TypeIDs?.Contains(action.TypeID) ?? false;
		}
	}
}
