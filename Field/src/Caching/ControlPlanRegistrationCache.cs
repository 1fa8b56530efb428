/*
 * Holds control plan registrations in a SQLite table keyed by reflected checklist ID. It also
 * keeps lists of compact checklist items filtered by checklist type IDs.
 * ControlPlanRegistrationCache loads one registration for ReflectedChecklistID through the
 * program-cache base, and it also offers direct batch fetch, save, get and delete by ID.
 * ControlPlanRegistrationListCache keeps Registrations for the current type filter. Changing the
 * filter discards the loaded list and resets the base. Before returning matches, GetRegistrations
 * recolors each item by send state and status.
 */
using Common.Utilities;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Common.Caching.Synchronization;
using Field.Caching.Synchronization;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.Caching
{
    class ControlPlanRegistrationCache : AsyncProgramCacheBase
    {
        /// <summary>
        /// Must be set before loading, because both the remote fetch and the cached read use it as
        /// the key.
        /// </summary>
        public int ReflectedChecklistID { get; set; }
        public APP_ControlPlanRegistration Registration { get; private set; }

        public ControlPlanRegistrationCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<RegistrationEntry>();
            ExpirationTime = null;
        }

        protected override async Task LoadRemoteData()
        {
            Registration = (await Services.WS.Field.GetControlPlanRegistrationAsync(ReflectedChecklistID)).Value;
        }

        protected override Task SaveToCache()
        {
            // The single Registration is wrapped in a list and goes through the same replace-by-ID
            // path as batch saves.
            return SaveRegistration(Registration.LYield());
        }

        protected override Task<bool> LoadFromCache()
        {
            var registration = Get(ReflectedChecklistID);
            Registration = registration;
            // A missing row gives a null Registration and reports a cache miss.
            return Task.FromResult(registration != null);
        }

        public APP_ControlPlanRegistration Get(int reflectedChecklistID)
        {
            return Database.Execute(db => db.Table<RegistrationEntry>()
                .FirstOrDefault(x => x.ReflectedChecklistID == reflectedChecklistID)?
                .Data);
        }

        public async Task<APP_ControlPlanRegistration> LoadAsync(int reflectedChecklistID)
        {
            // Returns null when the service returns no registration for the ID.
            return (await LoadAsync(reflectedChecklistID.LYield())).FirstOrDefault();
        }

        public async Task<List<APP_ControlPlanRegistration>> LoadAsync(List<int> reflectedChecklistIDs)
        {
            var registrations = (await Services.WS.Field.GetControlPlanRegistrationsAsync(reflectedChecklistIDs)).Value;

            // The save is not awaited, so the registrations are returned before the write
            // finishes. A Get or GetModifiedDate call right after may still see the previous row.
            _ = SaveRegistration(registrations);

            return registrations;
        }

        public async Task SaveRegistration(List<APP_ControlPlanRegistration> registrations)
        {
            await Database.ExecuteAsync(db =>
            {
                var entries = registrations.Select(x =>
                {
                    var entry = new ControlPlanRegistrationCache.RegistrationEntry
                    {
                        Data = x,
                        ReflectedChecklistID = x.PostData.ID,
                        Modified = x.Modified
                    };

                    return entry;
                }).ToList();

                var entryIDs = entries.Select(x => x.ReflectedChecklistID).ToArray();

                // Rows for the same checklist IDs are removed first, so each saved ID ends with
                // only the newly inserted row.
                db.Table<RegistrationEntry>().Delete(x => entryIDs.Contains(x.ReflectedChecklistID));

                // The second argument runs the inserts in one transaction.
                db.InsertAll(entries, true);
            });
        }

        public void Delete(int id)
        {
            Database.Execute(db => db.Table<RegistrationEntry>().Delete(x => x.ReflectedChecklistID == id));
        }

        public DateTime? GetModifiedDate(int id)
        {
            // Null when no row exists for the ID.
            return Database.Execute(db => db.Table<RegistrationEntry>().FirstOrDefault(x => x.ReflectedChecklistID == id)?.Modified);
        }

        public override void Reset()
        {
            base.Reset();

            Registration = null;
        }

        public override void Clear()
        {
            Database.Execute(db => db
                .Table<RegistrationEntry>()
                .Delete(x => true));

            Reset();
        }

        private class RegistrationEntry : CacheEntry<APP_ControlPlanRegistration>
        {
            public int ReflectedChecklistID { get; set; }
            public DateTime Modified { get; set; }
        }
    }

    public class ControlPlanRegistrationListCache : ProgramCacheBase
    {
        public int? ReflectedChecklistTypeID
        {
            // Exposes the first ID of the list. For example, [5, 9] gives 5, an empty list gives 0
            // and a null list gives null. The setter replaces the whole list with a one-element
            // list, or with null.
            get => ReflectedChecklistTypeIDs?.FirstOrDefault();
            set => ReflectedChecklistTypeIDs = value != null ? new List<int>() { value.Value } : null;
        }
        public List<int> ReflectedChecklistTypeIDs
        {
            get => _ReflectedChecklistTypeIDs;
            set
            {
                // The comparison is by reference: assigning a different list with the same
                // contents still clears Registrations and resets the base.
                if (value == _ReflectedChecklistTypeIDs)
                {
                    return;
                }

                _ReflectedChecklistTypeIDs = value;
                Registrations = null; ;

                base.Reset();
            }
        }

        public List<ChecklistCompactItem> Registrations
        {
            // The lock covers only reading or replacing the list reference. UpdateColors changes
            // items in place without holding it.
            get { lock(registrationLock) { return _Registrations; } }
            private set { lock (registrationLock) { _Registrations = value; } }
        }

        private object registrationLock = new object();
        private List<int> _ReflectedChecklistTypeIDs;
        private List<ChecklistCompactItem> _Registrations;

        public ControlPlanRegistrationListCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<ControlPlanRegistrationItemEntry>();
        }

        public IEnumerable<ChecklistCompactItem> GetRegistrations(int controlPlanItemID, ChecklistStatusEnum status)
        {
            // Colors are recomputed on every call, so an item removed from the outbox changes
            // color the next time it is read.
            UpdateColors();

            // Returns null when nothing is loaded. The Where is lazy, so it filters whatever list
            // Registrations holds when the result is enumerated.
            return Registrations?.Where(c => c.Status == status && (c.ControlPlanItemIDs?.Contains(controlPlanItemID) ?? false));
        }

        private void UpdateColors()
        {
            // if any items are unsent, colour them differently
            foreach (var item in Registrations ?? new List<ChecklistCompactItem>())
            {
                item.StatusColor = GetColor(item);
            }
        }

        protected override bool LoadFromCache()
        {
            Database.Execute(db =>
            {
                var registrations = new List<ChecklistCompactItem>();

                // With no filter, Registrations becomes an empty list and the method reports a
                // miss.
                if(ReflectedChecklistTypeIDs != null)
                {
                    foreach (var typeID in ReflectedChecklistTypeIDs)
                    {
                        var rs = db.Table<ControlPlanRegistrationItemEntry>()
                            .Where(x => x.ReflectedChecklistTypeID == typeID)
                            .ToList()
                            .Select(x => x.Data);

                        registrations.AddRange(rs);
                    }
                }

                Registrations = registrations;
            });

            // An empty stored result counts as a miss, the same as no rows.
            return Registrations?.Any() ?? false;
        }

        protected override void LoadRemoteData()
        {
            if(ReflectedChecklistTypeIDs == null)
            {
                // With no filter, the remote call is skipped and an empty list is treated as a
                // successful update.
                Registrations = new List<ChecklistCompactItem>();
                FinishedUpdating(true);
                return;
            }

            FieldSlowCall.BeginGetChecklistCompactItems3(ReflectedChecklistTypeIDs, LoadRemoteFailed, r =>
            {
                Registrations = r.Value;
                FinishedUpdating(true);
            });
        }

        protected override void SaveToCache()
        {
            Database.Execute(db =>
            {
                if (ReflectedChecklistTypeIDs != null)
                {
                    foreach (var typeID in ReflectedChecklistTypeIDs)
                    {
                        // Only the rows for the current type IDs are replaced. Rows for other
                        // types stay in the table.
                        db.Table<ControlPlanRegistrationItemEntry>().Delete(x => x.ReflectedChecklistTypeID == typeID);
                    }
                }

                // Each row takes its ID and type ID from the item itself. The inserts run in one
                // transaction.
                db.InsertAll(Registrations.Select(x => new ControlPlanRegistrationItemEntry(x)), true);
            });
        }

        public override void Reset()
        {
            base.Reset();

            // If the filter was not already null, this setter also clears Registrations and calls
            // base.Reset a second time.
            ReflectedChecklistTypeIDs = null;
            Registrations = null;
        }

        public override void Clear()
        {
            Database.Execute(db => db.Table<ControlPlanRegistrationItemEntry>().Delete(x => true));
            Reset();
        }

        public ChecklistCompactItem Get(int reflectedChecklistID)
        {
            // Reads straight from the table by checklist ID, regardless of the current type filter
            // or what is loaded.
            return Database.Execute(db => db.Table<ControlPlanRegistrationItemEntry>()
                .FirstOrDefault(x => x.ReflectedChecklistID == reflectedChecklistID)?
                .Data);
        }

        private class ControlPlanRegistrationItemEntry : CacheEntry<ChecklistCompactItem>
        {
            public int ReflectedChecklistID { get; set; }
            public int ReflectedChecklistTypeID { get; set; }

            /// <summary>
            /// The parameterless constructor lets the SQLite library create rows when it reads the
            /// table.
            /// </summary>
            public ControlPlanRegistrationItemEntry()
            {
            }

            public ControlPlanRegistrationItemEntry(ChecklistCompactItem item)
            {
                ReflectedChecklistID = item.ID;
                ReflectedChecklistTypeID = item.TypeID;
                Data = item;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. ID 0 (not yet on the server) and an ID
        /// with a pending outbox action are both shown as unsent. Planned is shown as draft. Any
        /// other status uses the completed color.
        /// </summary>
        private static uint GetColor(ChecklistCompactItem registration)
        {
            // Unsent
            if (registration.ID == 0)
            {
                return FieldUtilities.UnsentColor;
            }

            if (Outbox<ControlPlanRegistrationAction>.Instance.ContainsAction(registration.ID))
            {
                return FieldUtilities.UnsentColor;
            }

            if (registration.Status == ChecklistStatusEnum.Planned)
            {
                return FieldUtilities.DraftColor;
            }
            
            return FieldUtilities.CompletedChecklistColor;
        }
    }
}
