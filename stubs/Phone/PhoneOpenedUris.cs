// Stand-in for the phone's other apps: what the app handed to them (Device.OpenUri, Launcher) is
// recorded here, in order, instead of opening a browser, mail or dialer.
using System;
using System.Collections.Generic;

namespace Stubs.Phone
{
    public static class PhoneOpenedUris
    {
        private static readonly object Sync = new object();
        private static readonly List<Uri> Opened = new List<Uri>();

        /// <summary>Every URI opened so far, oldest first (a copy).</summary>
        public static IReadOnlyList<Uri> All
        {
            get
            {
                lock (Sync)
                {
                    return Opened.ToArray();
                }
            }
        }

        public static void Record(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            lock (Sync)
            {
                Opened.Add(uri);
            }
        }

        public static void Clear()
        {
            lock (Sync)
            {
                Opened.Clear();
            }
        }
    }
}
