/*
 * Shows checklist folders, taken either from the children of a given folder or, at the top level,
 * from the cached checklist folder list. Folders that have children each become a named group of
 * their children, and childless folders are gathered into one "Other checklists" group. The
 * constructor subscribes to the cache's change and status events, and DisposeViewModel
 * unsubscribes them. Both refresh paths push the outboxes and then force a cache update. After
 * each change the list, the no-data state and the footer text are recomputed.
 */
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using Field.Utilities;
using Field.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using static Common.ViewModels.ViewModelSearchable<Common.Controls.ListItem>;

namespace Field.ViewModels
{
    internal sealed class ChecklistFoldersViewModel : SelectItemViewModel
    {
        #region Private Properties
        private APP_ChecklistFolder Folder { get; set; }
        /// <summary>
        /// When no folder is given (the top level), the title falls back to the Forms tab name.
        /// </summary>
        public string FolderName => Folder?.Name ?? ModulesUtilities.TabName(ModulesTabbedPage.FieldTab.Forms, true);
        private ChecklistFolderCache Cache => ProjectCache.Instance.ChecklistFolder;
        #endregion

        public ChecklistFoldersViewModel(APP_ChecklistFolder folder)
        {
            // Set up commands
            IsPullToRefreshEnabled = true;
            ShowRefreshButton = true;
            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() => Update());

            // Listen for changes from Cache
            Cache.CacheChanged += FolderChanged;
            Cache.StatusChanged += FolderStatusChanged;

            // Set up the folder if we aren't at the top level
            Folder = folder;

            // Set after Folder is assigned, because FolderName reads Folder.
            PageTitle = FolderName;

            // Set up list items
            SetOrderBy(SortType.Alphabetically);
            SetupListItems();
        }

        public override void DisposeViewModel()
        {
            // Removes the handlers added in the constructor; without this the cache keeps this
            // view model reachable and goes on calling it.
            Cache.CacheChanged -= FolderChanged;
            Cache.StatusChanged -= FolderStatusChanged;
        }

        #region Updates
        /// <summary>
        /// The outboxes get true unless this is a sparse call outside a pull-to-refresh, so
        /// Update(sparse: true) from the refresh button passes false.
        /// </summary>
        public void Update(bool loadFromCache = false, bool sparse = false)
        {
            // Sync Outbox
            RegistrationUtilities.FireAllOutboxes(IsPullingToRefresh || !sparse);

            // Update
            Cache.Update(loadFromCache: loadFromCache,
                         force: true,
                         triggerUpdate: true);

            // Runs after the update is started so that the footer can show the cache's Updating
            // state.
            UpdateBusy();
        }
        #endregion

        #region Helpers

        #region List Items
        private void SetupListItems()
        {
            UpdateBusy();

            var folderItems = GetFolderItems();

            // With no items the method returns early and the current collection is left unchanged.
            if (!folderItems.Any())
            {
                return;
            }

            // For example, A with two children, B with none and C with null children give a group
            // "A" with two items, then "Other checklists" holding B and C.
            var folders = folderItems.Where(f => f.Children != null && f.Children.Any())
                                     .Select(ToItemGroup)
                                     .ToList();

            ItemGroup others = new(
                    folderItems.Where(f => f.Children == null || !f.Children.Any())
                               .Select(ToListItem))
            {
                Name = L.T("Other checklists")
            };

            if (folders.Any())
            {
                if (others.Any())
                {
                    folders.Add(others);
                }

                // The leaf group is added last, and only when it is not empty.
                SetCollectionFromList(folders);
            }
            else if (others.Any())
            {
                // With no parent folders, only the leaf items are set.
                SetCollectionFromList(others);
            }
        }

        private List<APP_ChecklistFolder> GetFolderItems()
        {
            // Set list items
            if (Folder != null)
            {
                return Folder.Children ?? new();
            }

            return Cache.ChecklistFolders ?? new();
        }
        #endregion

        #region Busy
        private void FolderChanged(object sender, EventArgs e)
        {
            // Set list items
            SetupListItems();
            UpdateBusy();
        }

        private void FolderStatusChanged(object sender, bool failed)
        {
            UpdateBusy();
        }

        private void UpdateBusy()
        {
            // The check uses the cache's top-level folders, even when a subfolder is shown.
            bool anyChecklists = Cache.ChecklistFolders?.Any() ?? false;

            NoData = !anyChecklists;

            UpdateNoData((Common.Caching.ICache)Cache, false, L.T("No checklists"), updateBusy: true);

            // Footer text
            TableFooterText = CalbedexUtil.GetUpdatedText(((Common.Caching.ICache)Cache).Updating, Cache.LastUpdated);
        }
        #endregion

        #region Pull to Refresh
        private void PullToRefresh() // Called externally
        {
            // Set before Update so that the outboxes are fired in full whatever the sparse flag
            // is.
            IsPullingToRefresh = true;
            Update();
        }
        #endregion

        #endregion

        #region Conversions
        private ItemGroup ToItemGroup(APP_ChecklistFolder folder)
        {
            // Only called for folders already filtered to have children.
            return new(folder.Children?.Select(ToListItem))
            {
                Name = folder.Name
            };
        }

        private static ListItem ToListItem(APP_ChecklistFolder checklistFolder)
        {
            // A null ChecklistTypeID becomes the default value of its type.
            return new()
            {
                ID = checklistFolder.ChecklistTypeID ?? default,
                Data = checklistFolder,
                Name = checklistFolder.Name,
                Detail = checklistFolder.GetDetails(),
                Navigate = true
            };
        }
        #endregion
    }
}
