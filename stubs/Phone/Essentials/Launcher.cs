// Stand-in for Xamarin.Essentials.Launcher (the served netstandard build only throws): what the app
// asks another app to open is recorded in Stubs.Phone.PhoneOpenedUris instead.
using System;
using System.Threading.Tasks;
using Stubs.Phone;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            PhoneOpenedUris.Record(uri);
            return Task.CompletedTask;
        }

        /// <summary>Records the URI; true, as the phone has an app for every URI.</summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            PhoneOpenedUris.Record(uri);
            return Task.FromResult(true);
        }
    }
}
