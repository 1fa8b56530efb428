/*
 * Runs a Realm write transaction so that any exception is reported and turned into a false result
 * instead of reaching the caller.
 */
using Common.Utilities;
using System;
using Realms;

namespace Field.Utilities
{
    public static class RealmUtilities
    {
        public static bool TryWrite(this Realm realm, Action action)
        {
            try
            {
                realm.Write(action);
                return true;
            }
            catch (Exception e)
            {
                CalbedexUtil.ReportError(e);
            }

            return false;
        }
    }
}
