/*
 * Supplies a work-package multi-select popup with the cached project's work packages, each
 * identified by its ID.
 */
using System.Collections.Generic;
using Common.Utilities;
using Field.Caching;
using Field.Service;

namespace Field.ViewModels.Popups
{
    class TaskFilterWorkPackageViewModel: MultiSelectViewModel<APP_WorkPackage, APP_WorkPackage>
    {
        public TaskFilterWorkPackageViewModel(List<APP_WorkPackage> selectedWorkPackages)
        {
            PageTitle = L.T("Work packages");
            SelectedItems = selectedWorkPackages;
            // Passing null as the selection marks all work packages as included.
            IncludeAll = SelectedItems == null;
            AllowNone = false;
        }

        public override List<APP_WorkPackage> GetListItems()
        {
            // Returns null when TaskConfiguration is null.
            return ProjectCache.Instance.TaskConfiguration?.WorkPackages;
        }

        public override string GetID(APP_WorkPackage item)
        {
            return item.ID.ToString();
        }
    }
}
