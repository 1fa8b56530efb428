/*
 * Keeps the ten most recently used task templates in a Realm database. Add looks for an entry that
 * matches on type, title, responsible role, description and inspection plan item; if one exists it
 * only refreshes its LastUsed time, otherwise it inserts a new entry, and then Clean removes
 * everything past the ten newest. GetEntries returns entries newest first, and UpdateItem copies a
 * chosen entry's fields back onto a PostTask. The remote and save hooks throw
 * NotSupportedException, so entries come only from Add.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Utilities;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Field.Caching
{
    class LatestTasksCache : RealmCacheBase
    {
        public LatestTasksCache(string realmPath) : base(realmPath)
        {
            ExpirationTime = null;
        }

        protected override void LoadRemoteData() { throw new NotSupportedException(); }
        protected override void SaveToCache() { throw new NotSupportedException(); }
        public void Add(PostTask data)
        {
            try
            {
                var realm = GetRealm();
                var existing = realm.All<LatestTaskEntry>().FirstOrDefault(x => x.TypeID == data.TypeID
                    && x.Title == data.Title
                    && x.ResponsibleRoleID == data.ResponsibleRoleID
                    && x.Description == data.Description
                    && x.InspectionPlanItemID == data.InspectionPlanItemID);

                if (existing != null)
                {
                    RealmUtilities.TryWrite(realm, () => { existing.LastUsed = DateTime.Now; });
                }
                else
                {
                    var entry = LatestTaskEntry.Create(data);
                    RealmUtilities.TryWrite(realm, () => { realm.Add(entry); });
                }

                Clean();
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so a failed Add does not reach the caller.
                ex.ReportError();
            }
        }

        public List<LatestTaskEntry> GetEntries()
        {
            var realm = GetRealm();
            var entries = realm.All<LatestTaskEntry>().OrderByDescending(x => x.LastUsed);
            return entries?.ToList();
        }

        /// <summary>
        /// Returns true without reading, since GetEntries reads straight from Realm.
        /// </summary>
        protected override bool LoadFromCache() { return true; }

        public void UpdateItem(LatestTaskEntry template, PostTask task)
        {
            task.TypeID = template.TypeID;
            task.Title = template.Title;
            task.ResponsibleRoleID = template.ResponsibleRoleID;
            task.Description = template.Description;
            task.InspectionPlanItemID = template.InspectionPlanItemID;
        }

        void Clean()
        {
            // E.g. with 11 entries, the one with the oldest LastUsed is 11th in the ordering and
            // is removed.
            var max = 10;
            var realm = GetRealm();
            var entries = realm.All<LatestTaskEntry>().OrderByDescending(x => x.LastUsed);
            var count = 0;

            foreach (var entry in entries)
            {
                count++;
                if (count > max)
                {
                    RealmUtilities.TryWrite(realm, () =>
                    {
                        realm.Remove(entry);
                    });
                }
            }
        }

        public override void Clear()
        {
            var realm = GetRealm();

            // Each entry is removed in its own write call rather than in one batch.
            realm.All<LatestTaskEntry>()
                 .OrderByDescending(x => x.LastUsed)
                .ForEach(entry =>
                {
                    RealmUtilities.TryWrite(realm, () => { realm.Remove(entry); });
                });
        }
    }
}
