/*
 * Lets the user pick checklists by type, identified by ChecklistTypeID, from the project's cached
 * checklist folder tree. GetListItems wraps the top-level folders in an unnamed root and walks the
 * tree depth first. It adds one group per folder that directly holds checklists, titled by joining
 * the parent title and folder name with " – ". Only checklists whose template grants write access
 * to existing checklists are listed, but a group is added even if none of its checklists pass.
 */
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using Field.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Field.ViewModels.Popups
{
    internal class OfflineChecklistsViewModel : MultiSelectViewModel<APP_ChecklistFolder, FolderGroup>
    {
        public OfflineChecklistsViewModel(List<APP_ChecklistFolder> selectedChecklists)
        {
            PageTitle = L.T("Checklists");
            SelectedItems = selectedChecklists;
            IncludeAll = false;
        }

        public override string GetID(APP_ChecklistFolder checklist)
        {
            return checklist.ChecklistTypeID.ToString();
        }

        public override List<FolderGroup> GetListItems()
        {
            List<APP_ChecklistFolder> folders = ProjectCache.Instance.ChecklistFolder.ChecklistFolders;
            List<FolderGroup> groups = new List<FolderGroup>();
            APP_ChecklistFolder root = new APP_ChecklistFolder() { Children = folders };
            AddChecklistsRecursively(root, "", groups);

            // The root is visited before any subfolder, so only its group, which holds the
            // top-level checklists, can come first with an empty title.
            FolderGroup first = groups.FirstOrDefault();
            if (first?.Title == "")
            {
                //Move the group without a title to the end:
                groups.Remove(first);
                groups.Add(first);
            }
            return groups;
        }

        private void AddChecklistsRecursively(APP_ChecklistFolder folder, string name, List<FolderGroup> groups)
        {
            // Subfolders are not listed as items; each becomes a group of its own in the loop
            // below.
            List<APP_ChecklistFolder> checklists = folder?.Children?.Where(c => c.Type == APP_ChecklistFolderTypeEnum.Checklist).ToList() ?? new List<APP_ChecklistFolder>();
            if (checklists.Any())
            {
                FolderGroup group = new FolderGroup() { Title = name };
                foreach (APP_ChecklistFolder checklist in checklists)
                {
                    // A missing ChecklistTypeID is looked up as template 0.
                    if (ProjectCache.Instance.ChecklistConfiguration.GetTemplate(checklist.ChecklistTypeID ?? 0).HasWriteAccessToExistingChecklists())
                    {
                        group.Add(new FolderItem(checklist));
                    }
                }
                groups.Add(group);
            }

            foreach (APP_ChecklistFolder sub in folder?.Children ?? new List<APP_ChecklistFolder>())
            {
                string subName = CalbedexUtil.Join(" – ", name, sub.Name);
                AddChecklistsRecursively(sub, subName, groups);
            }
        }
    }
}
