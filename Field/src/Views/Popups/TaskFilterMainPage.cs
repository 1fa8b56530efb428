/*
 * Main task filter popup, a form whose sections edit a TaskFilterMainViewModel. Work packages and
 * task types are picked on pushed pages, and workflows on a pushed popup. Each picker reports back
 * through an event whose handler writes the choice into the view model and detaches itself. Folder
 * filter checkboxes come from the cached task folder, and the sort rows act as a two-way radio
 * choice. Accepting raises FilterSelected with the view model's filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Field.ViewModels.Popups;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    internal class TaskFilterMainPage : RegistrationListFilterMainPageBase<TaskFilter>
    {
        public event EventHandler<TaskFilter> FilterSelected;

        NavigateFormEntry sortChangeEntry;
        NavigateFormEntry sortDeadlineEntry;
        FormSection taskFolderSection;

        /// <summary>
        /// Casts the base class's view model; it is null if the base holds any other type.
        /// </summary>
        TaskFilterMainViewModel ViewModel => base.ViewModel as TaskFilterMainViewModel;

        public TaskFilterMainPage(TaskFilter filter, APP_TaskFolderTypeEnum folder, bool zoneIsStatic) : base(new TaskFilterMainViewModel(filter, folder, zoneIsStatic))
        {
            // Accept is enabled or disabled through a binding to CanAccept rather than being
            // checked when clicked.
            AcceptButton.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ViewModel.CanAccept));
        }

        protected override List<FormSection> GetListItems()
        {
            // The folder section and both sort entries are kept in fields because Clear and
            // ChangeSort update them after the list is built.
            taskFolderSection = GetFolderFilters();
            sortChangeEntry = new NavigateFormEntry(L.T("Sort by last change"), "")
            { CellAccessory = ViewModel.GetSortAccessory(TaskSorting.SortByLastChange), Clicked = () => ChangeSort(TaskSorting.SortByLastChange) };
            sortDeadlineEntry = new NavigateFormEntry(L.T("Sort by deadline"), "")
            { CellAccessory = ViewModel.GetSortAccessory(TaskSorting.SortByDeadline), Clicked = () => ChangeSort(TaskSorting.SortByDeadline) };

            List<FormSection> tableRoot = new List<FormSection>
            {
                new FormSection
                {
                    Title = "",
                    Children = new List<FormEntry>
                    {
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.WorkPackageName))
                        {
                            Label = L.T("Work packages"),
                            Clicked = SelectWorkPackage
                        },
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.WorkflowName))
                        {
                            Label = L.T("Workflows"),
                            Clicked = SelectWorkflow
                        },
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.TaskTypeName))
                        {
                            Label = L.T("Task types"),
                            Clicked = SelectType
                        }
                    }
                },
                GetLocationFilterSection(),
                new FormSection
                {
                    Title = "",
                    Children = new List<FormEntry>
                    {
                        sortChangeEntry, sortDeadlineEntry
                    }
                },
                taskFolderSection,
                GetClearSection()
            };

            return tableRoot;
        }

        FormSection GetFolderFilters()
        {
            var folder = ProjectCache.Instance.TaskFolder.GetTaskFolder(ViewModel.Folder);
            // ApprovedClosedRfi never gets its own row. In a Closed folder it rides along with
            // Approved, so a Closed folder with [Approved, ApprovedClosedRfi, X] shows two rows,
            // and the Approved row toggles the list {Approved, ApprovedClosedRfi} together.
            var entries = folder.Filters.Where(f => f != FolderFilterKindEnum.ApprovedClosedRfi).Select<FolderFilterKindEnum, FormEntry>(f =>
            {
                var entry = GetFolderFilterEntry(f);
                var list = new List<FolderFilterKindEnum> { f };
                if (folder.FolderType == APP_TaskFolderTypeEnum.Closed && f == FolderFilterKindEnum.Approved)
                    list.Add(FolderFilterKindEnum.ApprovedClosedRfi);
                entry.DataObject = list;
                entry.ValueChanged += FolderFilterEntry_ValueChanged;
                return entry;
            }).ToList();
            // Visibility counts all of the folder's filters, including ApprovedClosedRfi, so a
            // folder with one or no filters hides the section.
            return new FormSection
            {
                Title = "",
                Visible = folder.Filters.Count > 1,
                Children = entries
            };
        }

        void FolderFilterEntry_ValueChanged(object sender, bool b)
        {
            // DataObject holds the list built in GetFolderFilters, so every kind tied to the row
            // is updated with the new checked state.
            var filter = (List<FolderFilterKindEnum>)(sender as FormEntry).DataObject;
            ViewModel.UpdateFilter(b, filter);
        }

        BoolFormEntry GetFolderFilterEntry(FolderFilterKindEnum folderFilter)
        {
            // Each row starts with the state the view model reports for its single filter kind.
            return new BoolFormEntry
            {
                Label = TaskFolderTypeUtilities.ToPrettyName(folderFilter),
                Image = RegistrationUtilities.FolderToImage(folderFilter),
                ImageTintColor = RegistrationUtilities.IconColor(folderFilter),
                Value = ViewModel.IsFilterSelected(folderFilter)
            };
        }

        void SelectType()
        {
            // The picker gets a copy of the current templates; it reports null when "all" is
            // chosen.
            TaskFilterTypePage page = new TaskFilterTypePage(ViewModel.Templates?.ToList());
            page.TypesSelected += TypeSelected;
            Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// The page raises TypesSelected each time it disappears, so detaching here means only the
        /// first report is applied. A null list is kept as null, meaning no type restriction;
        /// otherwise a copy is stored.
        /// </summary>
        void TypeSelected(object sender, List<APP_TaskTemplate> types)
        {
            (sender as TaskFilterTypePage).TypesSelected -= TypeSelected;

            ViewModel.Templates = types != null ? types.ToList() : null;
        }

        void SelectWorkPackage()
        {
            TaskFilterWorkPackagePage page = new TaskFilterWorkPackagePage(ViewModel.WorkPackages?.ToList());
            page.WorkPackagesSelected += WorkPackagesSelected;
            Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Detaches itself on the first report, as TypeSelected does; null means no work package
        /// restriction.
        /// </summary>
        void WorkPackagesSelected(object sender, List<APP_WorkPackage> workPackages)
        {
            (sender as TaskFilterWorkPackagePage).WorkPackagesSelected -= WorkPackagesSelected;

            ViewModel.WorkPackages = workPackages != null ? workPackages.ToList() : null;
        }

        void SelectWorkflow()
        {
            // Both handlers are attached here and detached together in SelectWorkflow_Popped.
            var popup = TaskUtilities.GetWorkflowFilterPage(ViewModel.Filter);
            popup.Popped += SelectWorkflow_Popped;
            popup.ItemsSelected += SelectWorkflow_ItemsSelected;
            Navigation.PushPopupAsyncFixed(popup);
        }

        void SelectWorkflow_ItemsSelected(object sender, List<ListItem> items)
        {
            // Each picked item's Data is cast to APP_Workflow; a null selection clears the
            // workflow restriction. The popup is then popped explicitly.
            ViewModel.Workflows = items != null ? items.Select(item => (APP_Workflow)item.Data).ToList() : null;
            Navigation.PopPopupAsyncFixed();
        }

        void SelectWorkflow_Popped(object sender, EventArgs e)
        {
            // The sender is cast to SelectItemPopupPage so both handlers attached in
            // SelectWorkflow can be removed from it.
            var page = sender as Common.Views.Popups.SelectItemPopupPage;
            page.Popped -= SelectWorkflow_Popped;
            page.ItemsSelected -= SelectWorkflow_ItemsSelected;
        }

        void ChangeSort(TaskSorting sort)
        {
            // Only one sort applies, so both rows' accessories are recomputed after every change.
            ViewModel.Sort = sort;
            sortChangeEntry.CellAccessory = ViewModel.GetSortAccessory(TaskSorting.SortByLastChange);
            sortDeadlineEntry.CellAccessory = ViewModel.GetSortAccessory(TaskSorting.SortByDeadline);
        }

        /// <summary>
        /// The view model is reset first, then every folder checkbox is set back to checked; a
        /// hidden folder section is left untouched.
        /// </summary>
        protected override void Clear()
        {
            ViewModel.Clear();
            if (taskFolderSection.Visible)
            {
                foreach (var entry in taskFolderSection.Children ?? new List<FormEntry>())
                {
                    if (entry is BoolFormEntry bentry)
                        bentry.Value = true;
                }
            }
        }

        protected override void AcceptHandler()
        {
            // Hands the view model's current filter to the listener; the page itself does not
            // close here.
            FilterSelected?.Invoke(this, ViewModel.Filter);
        }
    }
}
