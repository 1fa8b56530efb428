/*
 * Cache row type that stores one APP_DashboardInboxCard as its data.
 */
using Common.Caching;
using Field.Service;

namespace Field.Caching
{
    class InboxEntry : CacheEntry<APP_DashboardInboxCard> { }
}
