/*
 * Lets the user pick task folders for offline use, in one section with an icon and tint for each
 * folder type. A folder that TaskFolderTypeUtilities counts as too large can't be selected: an
 * alert is shown and the toggle is turned back off. When the page disappears, TasksSelected
 * reports null when the view model's IncludeAll is set, otherwise the selected folders.
 */
using System.Collections.Generic;

using Common.Controls.Form;
using Common.Utilities;
using Common.Views;

using Field.Service;
using Field.Utilities;
using Field.ViewModels.Popups;

namespace Field.Views.Popups
{
    class OfflineTasksPage : TablePage
    {
        OfflineTasksViewModel ViewModel;

        public OfflineTasksPage(List<APP_TaskFolder> folders)
        {
            ViewModel = new OfflineTasksViewModel(folders);
            BindingContext = ViewModel;
        }

        protected override List<FormSection> GetListItems()
        {
            var taskFolder = new FormSection();

            foreach (var folder in ViewModel.GetListItems())
            {
                var entry = new BoolFormEntry()
                {
                    Label = folder.Name,
                    Value = ViewModel.ItemIsSelected(folder.TaskFolder),
                    Image = RegistrationUtilities.FolderToImage(folder.TaskFolderType),
                    ImageTintColor = RegistrationUtilities.IconColor(folder.TaskFolderType),
                    DataObject = folder
                };

                entry.ValueChanged += Entry_ValueChanged;

                taskFolder.Children.Add(entry);
            }

            return new List<FormSection>() { taskFolder };
        }

        void Entry_ValueChanged(object sender, bool selected)
        {
            var entry = (BoolFormEntry)sender;
            var folder = (FolderItem)entry.DataObject;

            Selection_Changed(entry, selected, folder);
        }

        /// <summary>
        /// The alert is awaited before the toggle is reset, so it reverts only after the user
        /// dismisses the alert. For a rejected folder, the view model is not updated with true.
        /// </summary>
        async void Selection_Changed(BoolFormEntry entry, bool isSelected, FolderItem folder)
        {
            // Only a new selection is checked; deselecting a folder always goes straight to the
            // view model.
            if (isSelected && TaskFolderTypeUtilities.IsFatFolder(folder.TaskFolder.FolderType, folder.TaskFolder.Count))
            {
                await DisplayAlert(L.T("Too many tasks"), L.T("This folder cannot be downloaded to offline because it contains too many tasks."), L.T("OK"));
                entry.Value = false;
                
                return;
            }

            ViewModel.Update(folder.TaskFolder, isSelected);
        }

        public event System.EventHandler<List<APP_TaskFolder>> TasksSelected;
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Null stands for IncludeAll; the main page stores it as null.
            TasksSelected?.Invoke(this, ViewModel.IncludeAll ? null : ViewModel.SelectedItems);
        }
    }
}
