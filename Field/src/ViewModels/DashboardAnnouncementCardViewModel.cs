/*
 * Feeds the dashboard's announcements card from a shared project cache, in the same way as the
 * activities card. The constructor takes the cache and subscribes to its change and status events.
 * Update requests a refresh, and the handlers map cached announcements into card rows, a badge
 * count, the busy flag and the empty-state text. Unlike the activities card, this card is shown
 * for every project. DisposeViewModel unsubscribes before the base class does.
 */
using System.Linq;
using Field.Caching;
using Field.Service;
using Common.Utilities;

namespace Field.ViewModels
{
    public class DashboardAnnouncementCardViewModel : DashboardCardViewModelBase<DashboardAnnouncementItem>
    {
        #region Private Properties

        private DashboardAnnouncementCardCache Cache;

        #endregion

        #region Public Properties

        public override bool ShowCard => true;

        #endregion

        #region Public Overrides

        public override System.DateTime? LastUpdated => Cache.LastUpdated;

        #endregion

        #region Constructor

        public DashboardAnnouncementCardViewModel(ProjectItem currentProject) : base(currentProject)
        {
            Cache = ProjectCache.Instance.GetDashboardAnnouncementCardCache();
            Cache.CacheChanged += CacheOnCacheChanged;
            Cache.StatusChanged += CacheOnStatusChanged;
        }
        private void CacheOnStatusChanged(object sender, bool failed)
        {
            // The status callback sets the empty-state text first, with "No connection" or "An
            // error occurred" taking precedence over the card's own message, then mirrors the
            // cache's updating flag.
            NoDataText = GetNoDataText(failed, L.T("No announcements"));
            IsBusy = Cache.Updating;
        }

        #endregion

        #region Callback Methods

        private void CacheOnCacheChanged(object sender, System.EventArgs e)
        {
            // Each row's detail is the difference between now and the creation date, with the date
            // converted to local time before it is formatted.
            Items = Cache.CardData?.Announcements.Select(anno => new DashboardAnnouncementItem
            {
                AnnouncementID = anno.ID,
                Title = anno.Title,
                Detail = Common.Utilities.Utilities.FormatDateDifference(anno.CreatedDate.ToLocalTime())
            });
            // A missing CardData yields a badge of 0 rather than leaving the previous value in
            // place.
            BadgeValue = Cache.CardData?.BadgeCount ?? 0;
        }

        #endregion

        #region Public Methods

        public override void Update(bool loadFromCache)
        {
            // IsBusy is set before the cache call so the dashboard footer and Loading react
            // immediately; CacheOnStatusChanged clears it once the cache stops updating.
            IsBusy = true;
            Cache.Update(loadFromCache, true, true);
        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= CacheOnCacheChanged;
            Cache.StatusChanged -= CacheOnStatusChanged;
            base.DisposeViewModel();
        }

        #endregion
    }
}
