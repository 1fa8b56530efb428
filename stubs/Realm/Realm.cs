// Stand-in for Realm (not served here): a realm file opened by path. GetInstance gives the one
// instance per path; objects are kept in memory and written as JSON to the realm's path on each
// committed Write, and read back from it by the next run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Realms
{
    public sealed class Realm
    {
        private static readonly object InstancesSync = new object();
        private static readonly Dictionary<string, Realm> Instances = new Dictionary<string, Realm>(StringComparer.Ordinal);

        private readonly RealmStore store;

        private Realm(RealmStore store)
        {
            this.store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            Realm realm;
            lock (InstancesSync)
            {
                if (!Instances.TryGetValue(config.DatabasePath, out realm))
                {
                    realm = new Realm(new RealmStore(config.DatabasePath));
                    Instances[config.DatabasePath] = realm;
                }
            }

            realm.store.ForgetIfFileDeleted();
            realm.store.UseSchemaVersion(config.SchemaVersion);
            return realm;
        }

        /// <summary>
        /// All objects of a class. The query is live: each enumeration sees the objects held at that
        /// moment, so it may be enumerated while objects are removed.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new LiveObjects<T>(store).AsQueryable();
        }

        /// <summary>
        /// Runs the action as one write transaction: on success the realm's file is rewritten; if the
        /// action throws, the objects and their values go back to how they were and the exception
        /// passes on.
        /// </summary>
        public void Write(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (store.Sync)
            {
                if (store.InWriteOnCurrentThread)
                {
                    throw new InvalidOperationException("The Realm is already in a write transaction.");
                }

                var before = store.Capture();
                store.WritingThread = Environment.CurrentManagedThreadId;
                try
                {
                    action();
                    store.Save();
                }
                catch
                {
                    store.Restore(before);
                    throw;
                }
                finally
                {
                    store.WritingThread = -1;
                }
            }
        }

        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            EnsureInWrite();
            if (obj.Store == store)
            {
                return obj;
            }

            if (obj.Store != null)
            {
                throw new InvalidOperationException("The object is already managed by another Realm.");
            }

            store.Add(obj);
            return obj;
        }

        public void Remove(RealmObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            EnsureInWrite();
            if (obj.Store != store)
            {
                throw new InvalidOperationException("The object is not managed by this Realm (unmanaged or already removed).");
            }

            store.Remove(obj);
        }

        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            EnsureInWrite();
            foreach (var obj in range.ToList())
            {
                if (obj.Store == store)
                {
                    store.Remove(obj);
                }
            }
        }

        private void EnsureInWrite()
        {
            if (!store.InWriteOnCurrentThread)
            {
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        private sealed class LiveObjects<T> : IEnumerable<T> where T : RealmObject
        {
            private readonly RealmStore store;

            public LiveObjects(RealmStore store)
            {
                this.store = store;
            }

            public IEnumerator<T> GetEnumerator() => store.Snapshot<T>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
