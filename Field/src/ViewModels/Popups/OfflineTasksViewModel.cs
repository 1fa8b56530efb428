/*
 * Supplies the task-folder list for the offline popup's multi-select. The items are the cached
 * task folders without the All folder, each labelled with its task count. Folders are identified
 * by the name of their FolderType.
 */
using Common.Utilities;
using Field.Caching;
using Field.Service;
using Field.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Field.ViewModels.Popups
{
    class OfflineTasksViewModel : MultiSelectViewModel<APP_TaskFolder, FolderItem>
    {
        public OfflineTasksViewModel(List<APP_TaskFolder> selectedItems)
        {
            PageTitle = L.T("Tasks");
            this.SelectedItems = selectedItems;
        }

        public override List<FolderItem> GetListItems()
        {
            if (ProjectCache.Instance.TaskFolder.Folders == null)
            {
                // An empty list is returned when the folder cache is null.
                return new List<FolderItem>();
            }

            var items = ProjectCache.Instance.TaskFolder.Folders.Where(folder => folder.FolderType != APP_TaskFolderTypeEnum.All).Select(x => new FolderItem(x)).ToList();
            foreach (var item in items)
            {
                // A folder named Inbox with Count 12 is listed as "Inbox (12)".
                item.Name += $" ({item.TaskFolder.Count})";
            }
            return items;
        }

        /// <summary>
        /// Using the type name as the ID lets folder objects from different loads match as the same
        /// selection.
        /// </summary>
        public override string GetID(APP_TaskFolder item)
        {
            return item.FolderType.ToString();
        }
    }
}
