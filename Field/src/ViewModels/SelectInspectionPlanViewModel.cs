/*
 * Lists the inspection plans a user may pick for a work package and discipline. The constructor
 * filters the cached control plans to inspection plans whose work package and discipline are unset
 * or match, and wraps each plan in a list item that navigates. It shows a placeholder instead when
 * no work package is given or no plan matches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using Xamarin.Forms;

namespace Field.ViewModels
{
    internal class SelectInspectionPlanViewModel : SelectItemViewModel
	{
		public int? WorkPackageID { get; set; }
		public int? DisciplineID { get; set; }
		public int SelectedItemID { get; private set; }
		public APP_ControlPlanItem SelectedItem { get; private set; }
		
		public SelectInspectionPlanViewModel(int selectedItemID, int? workPackageID, int? disciplineID)
		{
			var configurationCache = ProjectCache.Instance.ControlPlanConfiguration;
			SelectedItemID = selectedItemID;
			WorkPackageID = workPackageID;
			DisciplineID = disciplineID;
			SelectedItem = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(SelectedItemID).Item4;
			// A null ControlPlans collection yields an empty list, so the Any check below needs no
			// null test.
			var plansForWorkPackagesAndDiscipline = configurationCache.ControlPlans?.Where(c => c.PlanType == ControlPlanTypeEnum.InspectionPlan && IsEmptyOrEqual(c.WorkPackageID, workPackageID) && IsEmptyOrEqual(c.DisciplineID, disciplineID)).ToList() ?? new List<APP_ControlPlan>();
			UngroupedItems = new ObservableCollection<ListItem>(plansForWorkPackagesAndDiscipline.Select(plan => new ListItem { Name = plan.Name, Data = plan, Navigate = true }));
			string placeholderText = L.T("No inspection plans");
			string placeholderDescription = "";
			if (!workPackageID.HasValue)
			{
				placeholderText = L.T("No responsible selected");
				placeholderDescription = L.T("You must select a responsible before you can select an inspection plan.");
			}
			// Without a work package the list is cleared even if plans matched, and the
			// placeholder asks the user to choose a responsible first.
			NoData = !workPackageID.HasValue || !plansForWorkPackagesAndDiscipline.Any();
			if (NoData)
			{
				UngroupedItems = null;
				GroupedItems = null;
			}
			UpdateNoDataWithDefaultBehaviour(null, placeholderText, placeholderDescription, showDescriptionIfNoCache: false);
		}
		private bool IsEmptyOrEqual(int? value1, int? value2)
		{
			// A plan value of null, zero or below counts as unset and matches any filter. For
			// example, plan work package 0 matches filter 5, while plan 3 matches only 3 and not a
			// null filter.
			return (value1 ?? 0) <= 0 || value1 == value2;
		}
	}
}
