/*
 * Abstract cache that keeps subclass data in a Realm database and refreshes it from a remote
 * source. Subclasses supply LoadRemoteData, SaveToCache and LoadFromCache. Poke loads the local
 * copy once (or again when forced) and then calls Update if the data is expired or still missing.
 * Update sets Updating and starts LoadRemoteData only when internet is available; FinishedUpdating
 * or LoadRemoteFailed then ends the update and raises the events. The time of the last update is
 * stored as a serialized key-value entry in the same realm, under the cache's type name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Utilities;
using Calbedex.Shared.Xml;
using Field.Utilities;
using Realms;
using Self = Common.Caching.RealmCacheBase;

namespace Common.Caching
{
    public abstract partial class RealmCacheBase : ICache

    {
        /// <summary>
        /// All three events below share this one manager, and each Dispatch method raises its event
        /// by name.
        /// </summary>
        private readonly Common.Utilities.WeakEventManager.WeakEventManager CacheWeakEventManager = new Common.Utilities.WeakEventManager.WeakEventManager();

        protected string RealmPath;

        /// <summary>
        /// The default is 30 minutes. Setting it to null turns off expiry, so Expired is always
        /// false.
        /// </summary>
        protected TimeSpan? ExpirationTime { get; set; } = TimeSpan.FromMinutes(30);

        protected RealmCacheBase(string realmPath)
        {
            this.RealmPath = realmPath;
        }

        protected abstract void LoadRemoteData();

        protected abstract void SaveToCache();

        protected abstract bool LoadFromCache();

        public event EventHandler CacheChanged
        {
            add => this.CacheWeakEventManager.AddEventHandler(value);
            remove => this.CacheWeakEventManager.RemoveEventHandler(value);
        }

        public event EventHandler StatusChanged
        {
            add => this.CacheWeakEventManager.AddEventHandler(value);
            remove => this.CacheWeakEventManager.RemoveEventHandler(value);
        }

        public event EventHandler Failed
        {
            add => this.CacheWeakEventManager.AddEventHandler(value);
            remove => this.CacheWeakEventManager.RemoveEventHandler(value);
        }

        public DateTime? LastUpdated { get; protected set; }

        public virtual void Clear()
        {
        }

        /// <summary>
        /// Key-value entries are scoped by the runtime type name, so each subclass reads and writes
        /// only its own entries.
        /// </summary>
        private string CacheName => this.GetType().Name;

        protected Realm GetRealm()
        {
            var configuration = new RealmConfiguration(RealmPath)
            {
                SchemaVersion = FieldUtilities.RealmVersion
            };
            return Realm.GetInstance(configuration);
        }

        /// <summary>
        /// True when nothing has been updated yet (LastUpdated is null). Example: last updated
        /// 10:00, now 10:31, so 31 minutes elapsed is more than 30 and it returns true; at 10:20 it
        /// returns false.
        /// </summary>
        private bool Expired
        {
            get
            {
                if (!ExpirationTime.HasValue)
                {
                    return false;
                }

                if (LastUpdated != null)
                {
                    var elapsed = DateTime.Now - LastUpdated;

                    if (!elapsed.HasValue || !ExpirationTime.HasValue)
                    {
                        return false;
                    }

                    return elapsed.Value > ExpirationTime.Value;
                }

                return true;
            }
        }

        public bool DataLoaded { get; private set; }

        /// <param name="loadFromCache">Load current data before checking for updates. Notifications will be submitted about cache status, if data is present</param>
        /// <param name="stopIfUpdating">If running another update request, it is stopped</param>
        public void Update(bool loadFromCache = false, bool stopIfUpdating = true)
        {
            // Poke(false) loads local data without calling Update itself, so the checks below
            // alone decide whether to go remote.
            if (loadFromCache)
            {
                Poke(false);
            }

            // Skips starting a second LoadRemoteData while one is running, unless the caller
            // passes false.
            if (stopIfUpdating && Updating)
            {
                return;
            }

            // Assume it is not available, stop all updates
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                // Offline: clears Updating and notifies listeners so they stop showing progress.
                // Nothing retries from here.
                this.Updating = false;
                DispatchStatusChanged();
                return;
            }

            this.Updating = true;
            DispatchStatusChanged();

            LoadRemoteData();
        }

        public void Poke(bool canUpdate = true, bool forceCacheLoad = false)
        {
            // The local load runs only until data has loaded once, unless forceCacheLoad is set.
            if (!DataLoaded || forceCacheLoad)
            {
                LoadingLocalData = true;
                DispatchStatusChanged();

                var loaded = false;
                
                try
                {
                    loaded = LoadFromCache();
                    LastUpdated = LoadValue<DateTime?>("LastUpdated");
                }
                catch (Serializer.ArgumentMissingException ex)
                {
                    // A missing-argument error during deserialization is reported, and the data
                    // counts as not loaded.
                    Common.Utilities.CalbedexUtil.ReportError(ex);
                }

                LoadingLocalData = false;
                DispatchStatusChanged();

                // DataLoaded becomes true only when the subclass reports success, so a failed
                // local load makes the check below call Update.
                if (loaded)
                {
                    DataLoaded = true;
                    DispatchCacheChanged();
                }
            }

            if (canUpdate)
            {
                // With fresh local data this returns without any network request.
                if (Expired || !DataLoaded)
                {
                    Update();
                }
            }
        }

        protected void DispatchCacheChanged()
        {
            this.CacheWeakEventManager.RaiseEvent(this, EventArgs.Empty, nameof(CacheChanged));
        }

        protected void DispatchFailed()
        {
            this.CacheWeakEventManager.RaiseEvent(this, EventArgs.Empty, nameof(Failed));
        }

        protected void DispatchStatusChanged()
        {
            this.CacheWeakEventManager.RaiseEvent(this, EventArgs.Empty, nameof(StatusChanged));
        }

        /// <summary>
        /// Subclass data is saved first. The timestamp is then set and persisted, so the next
        /// Expired check measures from this completion.
        /// </summary>
        protected void FinishedUpdating()
        {
            Updating = false;
            UpdateFailed = false;

            SaveToCache();
            DataLoaded = true;

            LastUpdated = DateTime.Now;
            DispatchCacheChanged();
            DispatchStatusChanged();

            SaveValue("LastUpdated", LastUpdated);
        }

        /// <summary>
        /// Raises Failed and then StatusChanged. LastUpdated and DataLoaded are left as they were,
        /// so an expired cache stays expired.
        /// </summary>
        protected void LoadRemoteFailed(Exception e, XElement x)
        {
            Updating = false;
            UpdateFailed = true;
            DispatchFailed();
            DispatchStatusChanged();
        }

        /// <summary>
        /// After a reset, the next Poke reloads local data, and because LastUpdated is null,
        /// Expired is true, so it also updates.
        /// </summary>
        public virtual void Reset()
        {
            DataLoaded = false;
            LastUpdated = null;
            Updating = false;
        }

        /// <summary>
        /// Replaces the value: the matching entries are removed in one write and the new entry is
        /// added in another. Any exception is reported and swallowed.
        /// </summary>
        public void SaveValue<T>(string key, T value) where T : new()
        {
            try
            {
                var realm = GetRealm();
                
                var removed = realm.All<KeyValueEntry>().Where(x => x.Cache == CacheName && x.Key == key);
                realm.TryWrite(() => realm.RemoveRange(removed));

                realm.TryWrite(() => realm.Add(KeyValueEntry.Create(CacheName, key, value), false));
            }
            catch (Exception e)
            {
                Common.Utilities.CalbedexUtil.ReportError(e);
            }
        }

        /// <summary>
        /// Returns default when the entry is missing, its Value is empty, or anything throws. For
        /// DateTime? that default is null, which makes the cache count as expired.
        /// </summary>
        public T LoadValue<T>(string key) where T : new()
        {
            try
            {
                var realm = GetRealm();
                var values = realm.All<KeyValueEntry>();

                var value = values.FirstOrDefault(x => x.Cache == CacheName && x.Key == key);
                if (value == null)
                {
                    return default;
                }

                return value.GetValue<T>();
            }
            catch (Exception e)
            {
                Common.Utilities.CalbedexUtil.ReportError(e);
            }

            return default;
        }

        /// <summary>
        /// One row per cache-and-key pair. Value holds the XML text written by Serializer and is
        /// parsed back in GetValue.
        /// </summary>
        [Preserve(AllMembers = true)]
        internal class KeyValueEntry : RealmObject
        {
            [Preserve]
            public string Cache { get; set; }

            [Preserve]
            public string Key { get; set; }

            [Preserve]
            public string Value { get; set; }

            public T GetValue<T>() where T : new()
            {
                if (string.IsNullOrEmpty(Value))
                {
                    return default;
                }

                return new Serializer().Deserialize<T>(XElement.Parse(Value));
            }

            public static KeyValueEntry Create<T>(string cache, string key, T value) where T : new()
            {
                var serializedValue = new Serializer().Serialize(value).ToString();

                return new KeyValueEntry { Cache = cache, Key = key, Value = serializedValue };
            }

            /// <summary>
            /// Realm needs a public parameterless constructor to build instances when reading.
            /// </summary>
            [Preserve]
            public KeyValueEntry()
            {
            }
        }
    }
}
