/*
 * Task type picker page. One "All task types" checkbox sits above a section with a checkbox for
 * each template, and all choices are kept in TaskFilterTypeViewModel. When the page disappears it
 * raises TypesSelected with null if "all" is on, otherwise with the selected templates.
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
    internal class TaskFilterTypePage : TablePage
    {
        public event EventHandler<List<APP_TaskTemplate>> TypesSelected;

        TaskFilterTypeViewModel ViewModel;

        public TaskFilterTypePage(List<APP_TaskTemplate> selectedTemplates)
        {
            ViewModel = new TaskFilterTypeViewModel(selectedTemplates);
            BindingContext = ViewModel;
        }

        protected override List<FormSection> GetListItems()
        {
            FormSection allSection = new FormSection();
            // The "All" row gets only its initial value here; changes reach the view model through
            // AllEntry_ValueChanged.
            BoolFormEntry templateEntry = new BoolFormEntry
            {
                Label = L.T("All task types"),
                Value = ViewModel.IncludeAll
            };
            templateEntry.ValueChanged += AllEntry_ValueChanged;
            allSection.Children.Add(templateEntry);

            // The template section is built with the view model and its ShowList property, unlike
            // the "All" section.
            FormSection section = new FormSection(ViewModel, nameof(ViewModel.ShowList));
            foreach (var item in ViewModel.GetListItems())
            {
                // Blank names show "Unnamed template"; otherwise the label is "(Prefix) Name". RFI
                // templates get the approval icon, and DataObject carries the template for the
                // change handler.
                BoolFormEntry boolEntry = new BoolFormEntry
                {
                    Label = string.IsNullOrWhiteSpace(item.Name) ? L.T("Unnamed template") : $"({item.Prefix}) {item.Name}",
                    Value = ViewModel.ItemIsSelected(item),
                    Image = item.IsRfi ? "ApprovalTemplate.png" : "TaskTemplate.png",
                    DataObject = item
                };
                boolEntry.ValueChanged += TaskTemplateEntry_ValueChanged;

                section.Children.Add(boolEntry);
            }

            return new List<FormSection> { allSection, section };
        }
        void TaskTemplateEntry_ValueChanged(object sender, bool boolValue)
        {
            // The template comes back from DataObject and is added to or removed from the
            // selection according to the new value.
            APP_TaskTemplate item = (sender as FormEntry).DataObject as APP_TaskTemplate;
            ViewModel.Update(item, boolValue);
        }

        void AllEntry_ValueChanged(object sender, bool v)
        {
            ViewModel.IncludeAll = v;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Raised on every disappearance; null stands for no type restriction, which the main
            // filter page stores as null.
            TypesSelected?.Invoke(this, ViewModel.IncludeAll ? null : ViewModel.SelectedItems);
        }
    }
}
