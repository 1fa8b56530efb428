/*
 * Supplies a task-type multi-select popup with templates from the project cache, each identified
 * by its TypeID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using Field.Caching;
using Field.Service;

namespace Field.ViewModels.Popups
{
    class TaskFilterTypeViewModel: MultiSelectViewModel<APP_TaskTemplate, APP_TaskTemplate>
    {
        public TaskFilterTypeViewModel(List<APP_TaskTemplate> selectedTemplates)
        {
            PageTitle = L.T("Task types");
            SelectedItems = selectedTemplates;
            // A null selection list is treated as all types included.
            IncludeAll = SelectedItems == null;
            AllowNone = false;
        }

        public override List<APP_TaskTemplate> GetListItems()
        {
            // Send-checklist templates are left out, and the rest are ordered by Prefix after
            // Pad10, ignoring case.
            var templates = ProjectCache.Instance.TaskConfiguration.GetTemplates()
                .Where(t => !t.IsSendChecklist)
                .OrderBy(t => t.Prefix.Pad10(), StringComparer.InvariantCultureIgnoreCase);
            return templates.ToList();
        }

        public override string GetID(APP_TaskTemplate item)
        {
            return item.TypeID.ToString();
        }
    }
}
