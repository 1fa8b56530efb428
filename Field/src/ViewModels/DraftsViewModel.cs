/*
 * Keeps a list of drafts that merges drafts from the cache with unsent drafts waiting in the
 * outbox, and groups them into personal and colleagues' groups. The constructor subscribes to
 * cache and outbox events, and each event rebuilds the list through SetList. DisposeViewModel
 * removes those handlers and resets the cache. Deleting a draft first drops its outbox actions,
 * then, only when online, deletes it on the service and in the cache.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.ViewModels.Popups;
using Field.Caching.Synchronization;
using Field.Service;
using static Field.Services.WS;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Field.Caching;

namespace Field.ViewModels
{
    public class DraftsViewModel : ViewModelSearchable<DraftsViewModel.CompactItem>
    {
        private DraftListCache Cache => ProjectCache.Instance.DraftList;

        public DraftsViewModel()
        {
            PageTitle = L.T("Drafts");

            // These handlers are removed only in DisposeViewModel; until it runs, the cache and
            // the outbox singleton hold this instance and keep calling SetList.
            Cache.CacheChanged += CacheChanged;
            Cache.StatusChanged += CacheStatusChanged;
            Outbox<TaskAction>.Instance.Changed += Outbox_Changed;

            RefreshCommand = new ClickCommand(() => { Update(); });
            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);

            // Newest first, using the draft's Modified date from GetOrderByDate.
            OrderBy = SortType.DateDescending;
            OrderDirection = SortDirection.Descending;

            // Builds the list from what the cache already holds; the constructor starts no cache
            // update.
            SetList();
            UpdateStatus();
        }

        private void Outbox_Changed(object sender, TaskAction e)
        {
            SetList();
        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= CacheChanged;
            Cache.StatusChanged -= CacheStatusChanged;
            Outbox<TaskAction>.Instance.Changed -= Outbox_Changed;
            Cache.Reset();
        }

        public void Update(bool loadFromCache = false)
        {
            // While busy, the call returns without touching the cache.
            if (IsBusy)
                return;

            Cache.Update(loadFromCache);

            UpdateStatus();
        }

        private void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        private void CacheChanged(object sender, EventArgs e)
        {
            SetList();
        }

        private void CacheStatusChanged(object sender, bool failed)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            UpdateNoDataWithDefaultBehaviour(Cache, L.T("No drafts"));
        }

        internal async Task DeleteItem(CompactItem item)
        {
            if (item == null)
                return;

            // Outbox actions for this draft are removed before any connectivity check, so they are
            // gone even if the service deletion below fails or is skipped.
            Outbox<TaskAction>.Instance.DeleteAction(x => x.DraftGuid == item.Draft.DraftGuid);

            // A DraftID of 0 marks a draft known only from the outbox, since
            // CompactItem(TaskAction) leaves DraftID unset; such an item only needs removing from
            // the list.
            if (item.Draft.DraftID == 0)
            {
                RemoveItem(item);
                return;
            }

            if (string.IsNullOrEmpty(item.Draft.DraftGuid))
                return;

            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                try
                {
                    // If either call throws, the item stays in the list and an alert is shown;
                    // Update runs whether or not deletion succeeded.
                    await Field.Services.WS.Field.DeleteDraftAsync(item.Draft.DraftGuid);
                    await Cache.DeleteDraft(item.Draft.DraftGuid);
                    RemoveItem(item);
                }
                catch
                {
                    await Navigation.DisplayAlert(L.T("Error"), L.T("Could not delete draft."), L.T("OK"));
                }

                Update();
            }
            else
                await Navigation.DisplayAlert(L.T("No connection"), L.T("You must be online to delete drafts."), L.T("OK"));
        }

        public void SetList()
        {
            List<TaskAction> actions = Outbox<TaskAction>.Instance.GetAllActions();

            // This query is lazy and is run again for every Contains call below, so n cached
            // drafts and m actions cost about n×m comparisons.
            IEnumerable<string> actionGuids = actions.Select(x => x.Data.DraftGuid);
            IEnumerable<TaskAction> newDrafts = actions.Where(x => x.Data.SaveAsDraft);

            var drafts = Cache.Drafts?.Select(d => new CompactItem(d)).ToList();

            if (drafts == null)
                drafts = new List<CompactItem>();

            // Cached drafts with a pending outbox action are replaced by the outbox version.
            // Example: cache holds A and B, the outbox has B (SaveAsDraft) and C (not a draft); A
            // stays, cached B is dropped, and an outbox item for B is added, while C adds nothing.
            var l = drafts.Where(x => !actionGuids.Contains(x.Draft.DraftGuid)).ToList();
            l?.AddRange(newDrafts.Select(newDraft => new CompactItem(newDraft)));

            // Items built from outbox actions are always personal, so unsent drafts land in this
            // group.
            var ownDrafts = new ItemGroup(l?.Where(d => d.Draft.IsPersonal)) { Name = L.T("Personal drafts") };
            var colleaguesDrafts = new ItemGroup(l?.Where(d => !d.Draft.IsPersonal)) { Name = L.T("Colleagues' drafts") };

            var groups = new List<ItemGroup>() { ownDrafts, colleaguesDrafts };

            //Removing empty groups except on Android
            if (Device.RuntimePlatform != "Android")
                groups.RemoveAll(group => !group.Any());

            SetCollectionFromList(groups);

            UpdateStatus();
        }

        public ActivityPopupViewModelBase GetOfflineDownloadViewModel()
        {
            // Takes items from the searched groups, so only drafts that pass the current search
            // are handed to the download popup.
            List<APP_Draft> draftsList = SearchedGroupedItems?.SelectMany(group => group)?.Select(item => item.Draft)?.ToList();

            return new DrawingOfflineDownloadViewModel() { Drafts = draftsList };
        }

        protected override DateTime? GetOrderByDate(CompactItem item)
        {
            return item.Draft.Modified;
        }

        protected override bool IncludeItem(string searchString, CompactItem item)
        {
            // Matches against Title, so untitled drafts are found by the fallback text.
            return CalbedexUtil.ContainsWords(searchString, item.Title, item.Detail);
        }

        public class CompactItem
        {
            public string Title
            {
                get
                {
                    if (!string.IsNullOrEmpty(Draft.Title))
                        return Draft.Title;

                    return L.T("Untitled draft");
                }
            }

            public string Detail => Draft.Detail;

            public APP_Draft Draft { get; set; }

            public Color StatusColor
            {
                get
                {
                    // Colours come from translation keys whose values use a "0x" prefix, swapped
                    // for "#" so Color.FromHex can parse them; non-zero DraftID means the draft is
                    // stored on the service.
                    if (Draft.DraftID != 0)
                        return Color.FromHex(L.T("#draft").Replace("0x", "#"));
                    else
                        return Color.FromHex(L.T("#RegistrationUnsent").Replace("0x", "#"));
                }
            }

            public Color NameColor
            {
                get
                {
                    if (!string.IsNullOrEmpty(Draft.Title))
                        return Color.Black;
                    else
                        return Color.Gray;
                }
            }

            public CompactItem(APP_Draft draft)
            {
                Draft = draft;
            }

            /// <summary>
            /// Builds a stand-alone draft from an unsent action: marked "Not saved", always
            /// personal, and dated by the action's creation time so it sorts among cached drafts.
            /// </summary>
            public CompactItem(TaskAction action)
            {
                Draft = new APP_Draft
                {
                    Title = action.Title,
                    Detail = L.T("Not saved"),
                    DraftGuid = action.DraftGuid,
                    TaskID = action.Data.TaskID,
                    Location = action.Location,
                    IsPersonal = true,
                    Modified = action.Created,
                    TypeID = action.TypeID
                };
            }
        }
    }
}
