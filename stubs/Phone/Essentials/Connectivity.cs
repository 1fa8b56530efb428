// Stand-in for Xamarin.Essentials.Connectivity (the served netstandard build only throws): the phone's
// network state, Internet over WiFi until the host switches it with SetNetworkAccess, which raises
// ConnectivityChanged on the main thread. Its event args and the two enums share this file.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.Phone;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        private static readonly object Sync = new object();
        private static NetworkAccess access = NetworkAccess.Internet;
        private static ConnectionProfile[] profiles = { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (Sync)
                {
                    return access;
                }
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                lock (Sync)
                {
                    return profiles.ToArray();
                }
            }
        }

        /// <summary>
        /// The host's switch: sets the network state and, when it changed, raises ConnectivityChanged
        /// on the main thread (at once when called there, else queued).
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess, params ConnectionProfile[] connectionProfiles)
        {
            var newProfiles = (connectionProfiles ?? Array.Empty<ConnectionProfile>()).Distinct().ToArray();
            lock (Sync)
            {
                if (access == networkAccess && profiles.SequenceEqual(newProfiles))
                {
                    return;
                }

                access = networkAccess;
                profiles = newProfiles;
            }

            var args = new ConnectivityChangedEventArgs(networkAccess, newProfiles);
            MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, args));
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles?.ToArray() ?? Array.Empty<ConnectionProfile>();
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4,
    }
}
