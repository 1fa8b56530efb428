/*
 * Extension helpers that label a control plan by its type, join an item's number and subject, and
 * flatten a plan's types, groups and items into flat lists. Both flatteners walk the same plan →
 * type → group → item nesting, keep duplicates, and return an empty list for a null plan.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Models;
using Common.Utilities;
using Field.Service;

namespace Field.Utilities
{
	public static class ControlPlanExtensions
	{
		/// <summary>
		/// A null plan, or any type other than the two listed, falls through to the generic label.
		/// </summary>
		public static string TypeToString(this APP_ControlPlan? plan) =>
			plan?.PlanType switch
			{
				ControlPlanTypeEnum.InspectionPlan => "Inspection plan".T(),
				ControlPlanTypeEnum.TestPlan => "Test plan".T(),
				_ => "Control plan".T()
			};

		public static string GetSubjectWithNumber(this APP_ControlPlanItem item)
		{
			return CalbedexUtil.Join(" ", item.ItemNumber, item.Subject);
		}

		public static List<int> GetAllItemIDs(this APP_ControlPlan plan)
		{
			if (plan == null)
			{
				return new List<int>();
			}

			return plan
				.Types
				.SelectMany(type => type
					.Groups
					.SelectMany(group => group
						.Items
						.Select(item => item.ID)))
				.ToList();
		}

		public static List<APP_ControlPlanItem> GetAllItems(this APP_ControlPlan plan)
		{
			if (plan == null)
			{
				return new List<APP_ControlPlanItem>();
			}

			return plan
				.Types
				.SelectMany(type => type
					.Groups
					.SelectMany(group => group.Items))
				.ToList();
		}
	}
}
