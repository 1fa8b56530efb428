/*
 * Fetches the dashboard inbox card from the Field web service and stores the result's Value in
 * CardData, using InboxEntry as the row type of the DashboardCardCache base.
 */
using Common.DependencyServices;
using Common.Utilities;
using static Field.Services.WS;
using System.Threading.Tasks;

namespace Field.Caching
{
    class DashboardInboxCardCache : DashboardCardCache<Field.Service.APP_DashboardInboxCard, InboxEntry>
    {
        public DashboardInboxCardCache(Common.Caching.ExtendedSQLiteConnection database) : base(database) { }

        protected override async Task LoadRemoteData()
        {
            var inboxCardResult = await Services.WS.Field.GetDashboardInboxCardAsync();
            CardData = inboxCardResult.Value;
        }
    }
}
