/*
 * Fetches the dashboard announcement card from the Field web service into CardData, pairing the
 * card type with AnnouncementEntry as the row type of the DashboardCardCache base.
 */
using Common.Caching;
using Common.DependencyServices;
using static Field.Services.WS;
using System.Threading.Tasks;

namespace Field.Caching
{
    class AnnouncementEntry : CacheEntry<Field.Service.APP_DashboardAnnouncementCard> { }

    class DashboardAnnouncementCardCache : DashboardCardCache<Field.Service.APP_DashboardAnnouncementCard, AnnouncementEntry>
    {
        public DashboardAnnouncementCardCache(ExtendedSQLiteConnection database) : base(database){ }

        protected override async Task LoadRemoteData()
        {
            var announcementResult = await Services.WS.Field.GetDashboardAnnouncementCardAsync();
            // The result's Value is taken as is, so a null Value leaves CardData null.
            CardData = announcementResult.Value;
        }
    }
}
