/*
 * Fetches the dashboard activities card from the Field web service and stores the result's Value
 * in CardData, pairing the card type with ActivitiesEntry as the row type of the
 * DashboardCardCache base.
 */
using Common.Caching;
using Common.DependencyServices;
using static Field.Services.WS;
using System.Threading.Tasks;

namespace Field.Caching
{
    class ActivitiesEntry : CacheEntry<Field.Service.APP_DashboardActivitiesCard>
    {
    }
    class DashboardActivitiesCardCache : DashboardCardCache<Field.Service.APP_DashboardActivitiesCard, ActivitiesEntry>
    {
        public DashboardActivitiesCardCache(ExtendedSQLiteConnection database) : base(database) { }

        protected override async Task LoadRemoteData()
        {
            var activitiesResult = await Services.WS.Field.GetDashboardActivitiesCardAsync();
            // A null Value replaces any earlier card with null.
            CardData = activitiesResult.Value;
        }
    }
}
