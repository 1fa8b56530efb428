/*
 * Lets the user pick checklist folders for offline use. It builds one section per group from the
 * view model, with one toggle per folder; each toggle starts from the view model's selection and
 * reports changes back to it. When the page disappears it raises ChecklistsSelected with a copy of
 * the selection, which the opening page reads.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Controls.Form;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;

using Field.Caching;
using Field.Service;
using Field.Utilities;
using Field.ViewModels.Popups;

namespace Field.Views.Popups
{
    class OfflineChecklistsPage : TablePage
    {
        OfflineChecklistsViewModel ViewModel;

        public OfflineChecklistsPage(List<APP_ChecklistFolder> selectedItems)
        {
            ViewModel = new OfflineChecklistsViewModel(selectedItems);
            BindingContext = ViewModel;
        }

        protected override List<FormSection> GetListItems()
        {
            var groups = ViewModel.GetListItems();
            var sections = new List<FormSection>();
            foreach (var group in groups)
            {
                // Each section is handed the view model and the property name ShowList, so every
                // group section is tied to the same view model flag.
                var section = new FormSection(ViewModel, "ShowList")
                {
                    Title = group.Title
                };

                foreach (var folder in group)
                {
                    var entry = new BoolFormEntry()
                    {
                        Label = folder.Name,
                        Value = ViewModel.ItemIsSelected(folder.ChecklistFolder),
                        DataObject = folder.ChecklistFolder,
                    };

                    entry.ValueChanged += BoolFormEntry_ValueChanged;

                    section.Children.Add(entry);
                }

                sections.Add(section);
            }

            // The empty message appears only once the checklist folder cache reports its data as
            // loaded. An empty result while loading shows nothing.
            if (ProjectCache.Instance.ChecklistFolder.DataLoaded && !sections.Any())
            {
                ShowNoDataMessage();
            }

            return sections;
        }

        void BoolFormEntry_ValueChanged(object sender, bool boolValue)
        {
            // The entry's stored folder is cast back to a checklist folder, because every entry
            // created above stores one.
            var chkFolder = (APP_ChecklistFolder)((FormEntry)sender).DataObject;

            ViewModel.Update(chkFolder, boolValue);
        }

        void ShowNoDataMessage()
        {
            ViewModel.NoDataText = L.T("No checklists");
            ViewModel.NoData = true;

            // The no-data text and flag are set first, then the view model is told its status
            // changed.
            ViewModel.SetStatusChanged();
        }

        public event System.EventHandler<OfflineChecklistResult> ChecklistsSelected;
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // ToList gives the listener its own list, so later changes to the view model's
            // selection don't reach it. A null selection is passed on as null.
            ChecklistsSelected?.Invoke(this, new OfflineChecklistResult()
            {
                Checklists = ViewModel.SelectedItems?.ToList()
            });
        }
    }

    /// <summary>
    /// Carries the chosen checklist folders back to the page that opened this one.
    /// </summary>
    public class OfflineChecklistResult
    {
        public List<APP_ChecklistFolder> Checklists;
    }
}
