namespace Field.ViewModels.Popups
{
    using Common.Extensions;
    using Common.Utilities;

    using Field.Models;
    using Field.Service;

    using System;
    using System.Collections.Generic;

    #region Class TaskFilterMainViewModel
    /// <summary>
    /// Registration list filter main view model
    /// </summary>
    internal class TaskFilterMainViewModel : RegistrationListFilterMainViewModelBase<TaskFilter>
    {
        #region Properties
        /// <summary>
        /// The filter
        /// </summary>
        public TaskFilter Filter { get; private set; }

        /// <summary>
        /// The work packages
        /// </summary>
        public List<APP_WorkPackage> WorkPackages
        {
            // Work package and workflow depend on each other in the filter, so each setter raises
            // both names.
            get => this.Filter.WorkPackages;
            set
            {
                this.Filter.SetWorkPackages(value);
                this.OnPropertyChanged(nameof(this.WorkPackageName));
                this.OnPropertyChanged(nameof(this.WorkflowName));
            }
        }

        /// <summary>
        /// The workflows
        /// </summary>
        public List<APP_Workflow> Workflows
        {
            get => this.Filter.Workflows;
            set
            {
                this.Filter.SetWorkflows(value);
                this.OnPropertyChanged(nameof(this.WorkflowName));
                this.OnPropertyChanged(nameof(this.WorkPackageName));
            }
        }

        /// <summary>
        /// The templates
        /// </summary>
        public List<APP_TaskTemplate> Templates { get => this.Filter.Templates; set { this.Filter.Templates = value; this.OnPropertyChanged(nameof(this.TaskTypeName)); } }

        /// <summary>
        /// The sort
        /// </summary>
        public TaskSorting Sort { set => this.Filter.Sort = value; }

        /// <summary>
        /// The work package
        /// </summary>
        public string WorkPackageName => this.Filter?.WorkPackageName;

        /// <summary>
        /// The workflow
        /// </summary>
        public string WorkflowName => this.Filter?.WorkflowName;

        /// <summary>
        /// The task type
        /// </summary>
        public string TaskTypeName => this.Filter?.TypeName;

        /// <summary>
        /// Indicates whether the view model can accept the filters
        /// </summary>
        public bool CanAccept => this.Filter?.Filters?.Count > 0;

        /// <summary>
        /// Get the folder
        /// </summary>
        public APP_TaskFolderTypeEnum Folder { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new <see cref="TaskFilterMainViewModel"/>
        /// </summary>
        /// <param name="filter">The filter</param>
        public TaskFilterMainViewModel(TaskFilter filter, APP_TaskFolderTypeEnum folder, bool isZoneLocked) : base(filter, isZoneLocked)
        {
            // This property hides the base Filter; if filter is null, the base gets null while
            // this one gets a new TaskFilter.
            this.Filter = filter ?? new TaskFilter();
            this.Folder = folder;
            // The base constructor runs before Filter is set here, so these names are raised again
            // now that it exists.
            this.OnPropertyChanged(nameof(this.WorkPackageName));
            this.OnPropertyChanged(nameof(this.WorkflowName));
            this.OnPropertyChanged(nameof(this.TaskTypeName));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Select sort
        /// </summary>
        /// <param name="sort">The sort</param>
        /// <returns>The list item</returns>
        public AccessoryType GetSortAccessory(TaskSorting sort)
        {
            // Only the current sort gets a checkmark.
            if (this.Filter.Sort == sort)
            {
                return AccessoryType.Checkmark;
            }

            return AccessoryType.None;
        }

        /// <summary>
        /// Clear all filters
        /// </summary>
        public void Clear()
        {
            // Task filters
            this.WorkPackages = null;
            // Each null assignment goes through its setter so the bound names refresh.
            this.Workflows = null;
            this.Templates = null;

            // Checklist filters
            this.Zones = null;
            // Building is cleared before Level because setting Building also clears Level without
            // notifying LevelName for it.
            this.Building = null;
            this.Level = null;
        }

        /// <summary>
        /// Update filter
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="folders">The folders</param>
        public void UpdateFilter(bool value, List<FolderFilterKindEnum> folders)
        {
            // Every folder gets the same value, then CanAccept is raised once.
            foreach (var folder in folders)
            {
                this.Filter.UpdateFilter(value, folder);
            }

            // Accept is only possible while at least one folder filter remains.
            this.OnPropertyChanged(nameof(this.CanAccept));
        }

        /// <summary>
        /// Determines whether a folder is included in the filter
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <returns>True, if the folder is included</returns>
        public bool IsFilterSelected(FolderFilterKindEnum folder)
        {
            return this.Filter.Filters.Contains(folder);
        }
        #endregion
    }
    #endregion
}
