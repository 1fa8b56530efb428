/*
 * Drives the task folder list from the project-wide folder cache. The constructor subscribes to
 * the cache's change and status events and to the task outbox, and DisposeViewModel removes the
 * same three handlers. Folder changes reach the view as ItemsChanged, after which it reads
 * GetFolderItems. Footer text goes out through FooterChanged, and the draft count through
 * DraftNumber. Update starts a background refresh of all project caches and refreshes the folder
 * cache directly. UpdateBusy recomputes the no-data state and footer after each change, status
 * event, refresh or folder read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.Views;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class TaskFoldersViewModel : ViewModelBase
    {
        public const string DRAFT_ENTRY = "DraftEntry";
        public const string CUSTOM_FILTERS_ENTRY = "CustomFiltersEntry";

        private string _FooterText;

        public event EventHandler ItemsChanged;
        public event EventHandler<string> FooterChanged;

        /// <summary>
        /// This is evaluated on every access, so each subscription, unsubscription and read goes
        /// through ProjectCache.Instance at that moment.
        /// </summary>
        private TaskFolderCache Cache => ProjectCache.Instance.TaskFolder;

        public bool ShowDrafts => Cache.HasDrafts;

        public bool ShowCustomFilters => Cache.CustomFilterFolders?.Any() ?? false;

        public int DraftCount
        {
            get
            {
                // Any exception from the cache's draft count is swallowed and shown as zero
                // drafts.
                try
                {
                    return Cache.DraftCount;
                }
                catch (Exception)
                {
                }

                return 0;
            }
        }

        /// <summary>
        /// Shows "0" until UpdateDraftNumber runs at the end of the constructor.
        /// </summary>
        private string _DraftNumber = "0";

        public string DraftNumber
        {
            get { return _DraftNumber; }
            set
            {
                _DraftNumber = value;
                OnPropertyChanged(nameof(DraftNumber));
            }
        }

        public string FooterText
        {
            get { return _FooterText; }
            set
            {
                _FooterText = value;
                OnPropertyChanged(nameof(FooterText));
            }
        }

        public TaskFoldersViewModel()
        {
            PageTitle = ModulesUtilities.TabName(ModulesTabbedPage.FieldTab.Tasks, true);

            PullToRefreshCommand = new ClickCommand(PullToRefresh);
            RefreshCommand = new ClickCommand(() =>
            {
                Update();
            });

            Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;

            Cache.CacheChanged += FolderChanged;
            Cache.StatusChanged += FolderStatusChanged;

            UpdateDraftNumber();
        }

        public override void DisposeViewModel()
        {
            Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;

            Cache.CacheChanged -= FolderChanged;
            Cache.StatusChanged -= FolderStatusChanged;
        }

        private void PullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        public void Update(bool loadFromCache = false)
        {
            // The project-wide refresh runs on the thread pool and is not awaited. The folder
            // cache update below and UpdateBusy run immediately on the caller's thread.
            Task.Run(() =>
            {
                ProjectCache.Instance.UpdateCaches(loadFromCache, false);
            });

            Cache.Update(loadFromCache);

            UpdateBusy();
        }

        public List<FolderItem> GetFolderItems()
        {
            UpdateBusy();

            // A null folder collection yields an empty list rather than null, so callers can
            // iterate without checks.
            return Cache.Folders?.Select(x => new FolderItem(x)).ToList() ?? new List<FolderItem>();
        }

        private void FolderChanged(object sender, object e)
        {
            // Listeners get null event args here and EventArgs.Empty from the outbox handler, so
            // handlers must not rely on the args.
            ItemsChanged?.Invoke(this, null);
            DraftNumber = DraftCount.ToString();
            UpdateBusy();
        }

        private void FolderStatusChanged(object sender, bool failed)
        {
            UpdateBusy();
        }

        private void UpdateBusy()
        {
            // NoData is true both when Folders is null and when it is empty.
            NoData = !(Cache.Folders?.Any() ?? false);

            UpdateNoData(Cache, false, L.T("No folders"));

            // The footer text is built from the cache's Updating flag and LastUpdated time.
            FooterChanged?.Invoke(this, CalbedexUtil.GetUpdatedText(Cache.Updating, Cache.LastUpdated));
        }

        private void TaskOutbox_Changed(object sender, TaskAction e)
        {
            UpdateDraftNumber();
            // Any change to the task outbox recounts drafts and then asks the folder cache to
            // update with its default argument.
            Cache.Update();

            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateDraftNumber()
            => DraftNumber = DraftCount.ToString();

    }
}
