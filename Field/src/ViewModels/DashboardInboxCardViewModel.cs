/*
 * Turns the project's cached inbox tasks into card items and a badge count. Update marks the card
 * busy and asks the cache to refresh. The cache then reports back through two events:
 * StatusChanged sets the empty-text and the busy flag, and CacheChanged rebuilds the items and the
 * badge. Both handlers are attached in the constructor and detached in DisposeViewModel.
 */
using System.Linq;
using Common.Caching.Synchronization;
using Common.Utilities;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Service;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class DashboardInboxCardViewModel : DashboardCardViewModelBase<DashboardTaskItem>
    {
        #region Private Properties

        private DashboardInboxCardCache Cache;

        /// <summary>
        /// A project with tasks always shows the card; otherwise the card shows only when cached
        /// tasks exist.
        /// </summary>
        public override bool ShowCard => CurrentProject.HasTasks ? true : Cache.CardData?.Tasks?.Any()==true;

        #endregion

        #region Public Overrides

        public override System.DateTime? LastUpdated => Cache.LastUpdated;

        #endregion

        #region Constructor

        public DashboardInboxCardViewModel(ProjectItem currentProject) : base(currentProject)
        {
            Cache = ProjectCache.Instance.GetDashboardInboxCardCache();
            Cache.CacheChanged += CacheOnCacheChanged;
            Cache.StatusChanged += CacheOnStatusChanged;
        }
        private void CacheOnStatusChanged(object sender, bool failed)
        {
            NoDataText = GetNoDataText(failed, L.UT("Inbox is empty"));
            // Busy follows the cache's own Updating flag, so the true set in Update is cleared
            // here once the cache reports.
            IsBusy = Cache.Updating;
        }

        #endregion

        #region Callback Methods

        private void CacheOnCacheChanged(object sender, System.EventArgs e)
        {
            // Read once per cache change, so items are recoloured on the next cache change rather
            // than when the outbox alters.
            var outboxTaskIDs = Outbox<TaskAction>.Instance.GetAllActionIDs();
            // Null card data leaves Items null, so Loading stays true while busy. The colour
            // forces full alpha and uses the unsent colour for tasks still waiting in the outbox.
            Items = Cache.CardData?.Tasks.Select(task => new DashboardTaskItem
            {
                Title = task.IdentificationField,
                Detail = task.TaskTitle,
                TaskColor = Color.FromUint(0xFF000000 | (uint)(outboxTaskIDs.Contains(task.TaskID) ? Utilities.FieldUtilities.UnsentColor : task.StatusColor)),
                ModifiedString = Common.Utilities.Utilities.FormatDateDifference(task.ModifiedDate.ToLocalTime()),
                Task = task
            });
            // With no card data the count is zero, which adds nothing to the dashboard's summed
            // tab badge.
            BadgeValue = Cache.CardData?.BadgeCount ?? 0;
        }

        #endregion

        #region Public Methods

        public override void Update(bool loadFromCache)
        {
            IsBusy = true;
            // Pull-to-refresh and the toolbar refresh both route here through
            // DashboardViewModel.Update.
            Cache.Update(loadFromCache, true, true);
        }

        public override void DisposeViewModel()
        {
            // The cache comes from the shared ProjectCache and outlives this card, so these
            // handlers must be removed.
            Cache.CacheChanged -= CacheOnCacheChanged;
            Cache.StatusChanged -= CacheOnStatusChanged;
            base.DisposeViewModel();
        }

        #endregion
    }
}
