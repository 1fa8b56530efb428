/*
 * Lists all distribution lists from the shared DistributionListCache in ProjectCache. The
 * constructor subscribes to the cache's CacheChanged and Failed events, starts a background
 * refresh, and fills the list immediately if data is already loaded. Each APP_DistributionList
 * becomes a gray-tinted list item that carries the list object in Data, and the footer shows the
 * list count or an updating text. DisposeViewModel detaches both handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Extensions;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    public class DistributionListsFolderViewModel : FolderViewModelBase
    {
        private int distributionListCount;

        public override APP_FileStoreFolderTypeEnum FolderType
            => APP_FileStoreFolderTypeEnum.DistributionList;

        public override string Description
            => "DistributionList";

        /// <summary>
        /// Looked up from ProjectCache on every access rather than stored, so subscribing and
        /// unsubscribing each use the instance ProjectCache returns at that moment.
        /// </summary>
        private DistributionListCache Cache
            => ProjectCache.Instance.FileStoreDistributionLists;

        public DistributionListsFolderViewModel()
        {
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;
            PageTitle = Common.Utilities.L.T("Distribution lists");
            Update(true);
            if (Cache.DataLoaded)
                SetListData();
            UpdateBusy();
        }

        private void SetListData()
        {
            // A null DistributionsLists yields a null list and a count of 0.
            var list = Cache.DistributionsLists?.Select(ToListItem).ToList();
            distributionListCount = list?.Count ?? 0;
            SetCollectionFromList(list);
            UpdateBusy();
        }

        private void UpdateBusy()
        {
            NoData = !(Cache?.DistributionsLists?.Any() == true);

            UpdateNoData(Cache, true, Common.Utilities.L.T("No distribution lists"), updatingText: true);
            FooterDetailText = null;
            FooterText = null;

            if (Cache?.Updating ?? false)
            {
                FooterText = Common.Utilities.L.T("Updating") + "...";
            }
            else
            {
                // With zero lists the footer stays empty instead of showing a count, e.g. 4 lists
                // give "4 distribution lists".
                FooterText = distributionListCount > 0
                    ? Common.Utilities.Language.TranslateNumber(distributionListCount, "1 distribution list", "{0} distribution lists")
                    : null;
            }
        }

        public override void Update(bool loadFromCache, bool resetOffline = false)
        {
            if (IsBusy)
                return;

            Task.Run(() =>
            {
                Cache.Update(loadFromCache);

                Device.BeginInvokeOnMainThread(UpdateBusy);
            });
        }

        private void Cache_CacheChanged(object sender, EventArgs eventArgs)
        {
            SetListData();
        }

        /// <summary>
        /// A failed refresh only updates the busy and no-data state; the lists already shown are
        /// kept.
        /// </summary>
        private void Cache_Failed(object sender, EventArgs eventArgs)
        {
            UpdateBusy();
        }

        private FileStoreListItem ToListItem(APP_DistributionList list)
        {
            // Data holds the distribution list itself, so whoever handles the item receives the
            // full object rather than just its name.
            return new FileStoreListItem()
            {
                Text = list.Name,
                Description = list.Description,
                Icon = "FileStoreDistributionList.png",
                Data = list,
                FolderType = APP_FileStoreFolderTypeEnum.DistributionList,
                IconTintColor = Color.Gray
            };
        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
        }
    }
}
