/*
 * Work package picker page with the same shape as the task type picker. An "All work packages"
 * checkbox sits above one checkbox per work package, and the choices live in
 * TaskFilterWorkPackageViewModel. On disappearing it raises WorkPackagesSelected with null when
 * "all" is on, otherwise with the selected packages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Controls;
using Common.Controls.Form;
using Common.Utilities;
using Common.Views;
using Field.Service;
using Field.ViewModels.Popups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    internal class TaskFilterWorkPackagePage : TablePage
    {
        public event EventHandler<List<APP_WorkPackage>> WorkPackagesSelected;

        TaskFilterWorkPackageViewModel ViewModel;

        public TaskFilterWorkPackagePage(List<APP_WorkPackage> selectedWorkPackages)
        {
            ViewModel = new TaskFilterWorkPackageViewModel(selectedWorkPackages);
            BindingContext = ViewModel;
        }

        protected override List<FormSection> GetListItems()
        {
            FormSection allSection = new FormSection();
            // Unlike the type picker, this "All" entry is built with the view model and
            // IncludeAll, and is also wired through ValueChanged.
            BoolFormEntry workPackageEntry = new BoolFormEntry(ViewModel, nameof(ViewModel.IncludeAll))
            {
                Label = L.T("All work packages"),
                Value = ViewModel.IncludeAll
            };
            workPackageEntry.ValueChanged += AllEntry_ValueChanged;
            allSection.Children.Add(workPackageEntry);

            FormSection section = new FormSection(ViewModel, nameof(ViewModel.ShowList));
            // A null item list from the view model yields an empty section instead of an
            // exception.
            foreach (var item in ViewModel.GetListItems() ?? new List<APP_WorkPackage>())
            {
                BoolFormEntry boolEntry = new BoolFormEntry
                {
                    Label = item.Name,
                    Value = ViewModel.ItemIsSelected(item),
                    DataObject = item,
                };
                boolEntry.ValueChanged += WorkPackageEntry_ValueChanged;

                section.Children.Add(boolEntry);
            }

            return new List<FormSection> { allSection, section };
        }

        void WorkPackageEntry_ValueChanged(object sender, bool boolValue)
        {
            // DataObject carries the package, so the view model can add or remove it according to
            // the checkbox value.
            APP_WorkPackage item = (sender as FormEntry).DataObject as APP_WorkPackage;
            ViewModel.Update(item, boolValue);
        }

        void AllEntry_ValueChanged(object sender, bool v)
        {
            ViewModel.IncludeAll = v;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Raised on every disappearance; null means no work package restriction.
            WorkPackagesSelected?.Invoke(this, ViewModel.IncludeAll ? null : ViewModel.SelectedItems);
        }
    }
}
