/*
 * Feeds the dashboard's activities card from a shared project cache. The constructor takes the
 * cache from ProjectCache and subscribes to its change and status events. Update asks that cache
 * to refresh, and the two handlers turn its data into card items, a badge count, the busy flag and
 * the empty-state text. The card is shown only while the current project has planning enabled.
 * DisposeViewModel removes both handlers before the base class removes its own subscription.
 */
using System.Linq;
using Field.Caching;
using Field.Service;
using Common.Utilities;

namespace Field.ViewModels
{
    public class DashboardActivitiesCardViewModel : DashboardCardViewModelBase<DashboardActivityItem>
    {
        #region Private Properties

        private DashboardActivitiesCardCache Cache;

        public override bool ShowCard => CurrentProject.PlanningEnabled;

        #endregion

        #region Public Overrides

        public override System.DateTime? LastUpdated => Cache.LastUpdated;

        #endregion

        #region Constructor

        public DashboardActivitiesCardViewModel(ProjectItem currentProject) : base(currentProject)
        {
            // The cache is kept in a field so that DisposeViewModel unsubscribes from the same
            // object it subscribed to here.
            Cache = ProjectCache.Instance.GetDashboardActivitiesCardCache();
            Cache.CacheChanged += CacheOnCacheChanged;
            Cache.StatusChanged += CacheOnStatusChanged;
        }
        private void CacheOnStatusChanged(object sender, bool failed)
        {
            NoDataText = GetNoDataText(failed, L.UT("No current activities"));
            IsBusy = Cache.Updating;
        }

        #endregion

        #region Callback Methods

        private void CacheOnCacheChanged(object sender, System.EventArgs e)
        {
            // When CardData is null, Items becomes null rather than an empty sequence, so the base
            // Loading stays true while the card is busy and NoData reports true.
            Items = Cache.CardData?.Activities.Select(ac => new DashboardActivityItem
            {
                ActivityID = ac.ID,
                Title = ac.Title,
                Detail = "Stage: " + ac.StageIndex
            });
            // With no card data the badge falls back to 0, which adds nothing to the dashboard tab
            // badge total.
            BadgeValue = Cache.CardData?.BadgeCount ?? 0;
        }

        #endregion

        #region Public Methods

        public override void Update(bool loadFromCache)
        {
            // Marked busy before the cache call so Loading can show at once; the status handler
            // later resets IsBusy from Cache.Updating.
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
