using Field.Caching;
using Field.Service;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Utilities;

namespace Field.Models
{
    /// <inheritdoc />
    public class TaskFilter : RegistrationFilterBase, IItemFilter<TaskCompactItem>
    {
        /// <summary>
        /// SearchText filter
        /// </summary>
        public string SearchText { get; set; } = null;

        /// <summary>
        /// All tasks for these WorkPackages ID.
        /// </summary>
        public List<APP_WorkPackage> WorkPackages { get; set; } = null;

        /// <summary>
        /// All tasks for these Workflows ID.
        /// </summary>
        public List<APP_Workflow> Workflows { get; set; } = null;

        /// <summary>
        /// All tasks of these Types ID.
        /// </summary>
        public List<APP_TaskTemplate> Templates { get; set; } = null;

        /// <summary>
        /// Folder filters are additive, the TaskFilter has the ability to maintain multiple filters that represent different folders.
        /// </summary>
        public List<FolderFilterKindEnum> Filters { get; set; } = new List<FolderFilterKindEnum>();

        /// <summary>
        /// Sort type of tasks
        /// </summary>
        public TaskSorting Sort { get; set; } = TaskSorting.SortByNumber;

        public bool NoFolders => !Filters.Any();
        public string WorkPackageName => WorkPackages.GetListLabel(x => x.Name);
        public string WorkflowName => Workflows.GetListLabel(x => x.Name);
        public string TypeName => Templates.GetListLabel(x => x.Name);
        public int WorkPackageCount => WorkPackages?.Count ?? 0;
        public int WorkflowCount => Workflows?.Count ?? 0;
        public int TypeCount => Templates?.Count ?? 0;
        public int ZoneCount => Zones?.Count ?? 0;

        /// <summary>
        /// Returns true if the item passes the filter
        /// </summary>
        public bool IncludeItem(TaskCompactItem item)
        {
            return 
                HasTemplate(item)
                && HasSearchString(item)
                && HasFolder(item)
                && HasZone(item.Location)
                && HasBuilding(item.Location)
                && HasWorkPackage(item)
                && HasWorkflow(item)
                && HasLevel(item.Location);
        }

        private bool HasWorkPackage(TaskCompactItem item)
        {
            // When any workflows are selected, the work package check is skipped and HasWorkflow
            // alone decides. A null work package list lets every item pass.
            return WorkflowCount > 0 || WorkPackages?.Any(workPackage => workPackage.ID == item.WorkPackageID) != false;
        }

        private bool HasWorkflow(TaskCompactItem item)
        {
            // A null list lets every item pass, because null compared with false is not false.
            return Workflows?.Any(workflow => workflow.ID == item.WorkflowID) != false;
        }

        private bool HasTemplate(TaskCompactItem item)
        {
            // Templates match on TypeID rather than ID, because items carry only a TypeID.
            return Templates?.Any(template => template.TypeID == item.TypeID) != false;
        }

        private bool HasSearchString(TaskCompactItem item)
        {
            return string.IsNullOrEmpty(SearchText) ||
                   CalbedexUtil.ContainsWords(SearchText, item.TaskTitle, item.IdentificationField,
                                            item.WorkPackageName, item.AssigneeCompanyName);
        }

        /// <summary>
        /// Returns true if the item has one of the filtered folders, or if the All filter is present.
        /// </summary>
        private bool HasFolder(TaskCompactItem item)
        {
            // An item whose own folder is All always passes, and an All entry in Filters admits
            // every folder.
            return item.Folder == FolderFilterKindEnum.All
                   || Filters.Contains(item.Folder)
                   || Filters.Contains(FolderFilterKindEnum.All);
        }

        public override bool IsFiltering(bool excludeFolder = false)
        {
            // With no folder filters this always returns false, even when other criteria are set.
            return !NoFolders && (WorkPackages?.Any() == true || Workflows?.Any() == true || Templates?.Any() == true || !string.IsNullOrEmpty(SearchText) || base.IsFiltering(excludeFolder));
        }

        /// <summary>
        /// Sets the new workflows for the it item filter, or clears them if they are set to null or an empty list.
        /// </summary>
        public void SetWorkflows(List<APP_Workflow> workflows)
        {
            // An empty list is stored as null, so the null checks elsewhere treat it as "no
            // workflow filter".
            if (workflows?.Any() != true)
            {
                Workflows = null;
                return;
            }
            Workflows = workflows;
        }

        /// <summary>
        /// Sets the new work packages for the item filter and clears the workflows if the work packages changed.
        /// </summary>
        public void SetWorkPackages(List<APP_WorkPackage> workPackages)
        {
            // When the work packages are unchanged, the selected workflows are kept. Any change
            // clears them, since the old workflows may not belong to the new packages.
            bool changed = !WorkPackages.UnorderedEqual(workPackages);
            if (!changed) return;

            WorkPackages = workPackages;
            Workflows = null;
        }

        /// <summary>
        /// Updates the filter if the add filters are true, or, if the add filter is false, removes the given filter.
        /// </summary>
        public void UpdateFilters(bool addFilters, List<FolderFilterKindEnum> filters)
        {
            foreach (FolderFilterKindEnum filter in filters)
            {
                UpdateFilter(addFilters, filter);
            }
        }

        /// <summary>
        /// Updates the filter if the add filter is true, or removes the given filter if it false.
        /// </summary>
        public void UpdateFilter(bool addFilter, FolderFilterKindEnum filter)
        {
            if (addFilter)
            {
                AddFilter(filter);
            }
            else
            {
                RemoveFilter(filter);
            }
        }

        /// <summary>
        /// Updates the filter with all filters of a given folder
        /// </summary>
        public void AddFromFolder(APP_TaskFolderTypeEnum folder)
        {
            // If the folder or its filter list is null, nothing is added.
            ProjectCache.Instance.TaskFolder.GetTaskFolder(folder)?.Filters?.ForEach(AddFilter);
        }

        /// <summary>
        /// Adds a given filter to the set of filters
        /// </summary>
        public void AddFilter(FolderFilterKindEnum filter)
        {
            // Keeps Filters free of duplicates, so a single Remove call always clears a filter
            // entirely.
            if (!Filters.Contains(filter))
            {
                Filters.Add(filter);
            }
        }

        /// <summary>
        /// If the filter is in the current set of filters, then it is removed.
        /// </summary>
        public void RemoveFilter(FolderFilterKindEnum filter)
        {
            Filters.Remove(filter);
        }

        /// <summary>
        /// Returns the default sort order for the left folder filter
        /// </summary>
        public SortType GetSortOrder()
        {
            switch (Sort)
            {
                case TaskSorting.SortByDeadline:
                    return SortType.Deadline;
                default:
                    return SortType.Id;
            }
        }

        /// <inheritdoc />
        public IItemFilter<TaskCompactItem> Clone()
        {
            // Lists are copied so that editing the clone's selections leaves this filter
            // unchanged. Building and Level are shared references.
            return new TaskFilter
            {
                WorkPackages = WorkPackages?.ToList(),
                Workflows = Workflows?.ToList(),
                SearchText = SearchText,
                Sort = this.Sort,
                Templates = Templates?.ToList(),
                Filters = Filters?.ToList(),
                Zones = Zones?.ToList(),
                Building = Building,
                Level = Level
            };
        }

        /// <inheritdoc />
        public string GetPrettyDescription()
        {
            // When more than two items are selected in total, for example two work packages and
            // one zone, the description falls back to a generic label to stay short.
            if (WorkPackageCount + TypeCount + WorkflowCount + ZoneCount > 2)
            {
                return L.T("filtered");
            }

            string workPackages = CalbedexUtil.Join(", ", (WorkPackages)?.Select(x => x.Name));
            string workflows    = CalbedexUtil.Join(", ", Workflows?.Select(x => x.Name));
            string types        = CalbedexUtil.Join(", ", Templates?.Select(x => x.Name));
            string building     = Building?.Name;
            string level        = Level?.Name;
            string zone         = CalbedexUtil.Join(", ", Zones);

            // The parts appear in a fixed order from location to workflow.
            return CalbedexUtil.Join(", ", building, level, zone, types, workPackages, workflows);
        }

        public override string ToString()
        {
            string description = "";
            // Lists only the folder filters, comma separated, and returns an empty string if there
            // are none.
            if (Filters != null)
            {
                description += string.Join(",", Filters);
            }
            return description;
        }

        public bool Contains(APP_Workflow workflow)
        {
            // Returns false when no workflows are selected.
            return Workflows?.Any(wf => wf.ID == workflow.ID) == true;
        }
    }
}
