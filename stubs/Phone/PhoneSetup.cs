// Stand-in for what Xamarin.Forms.Forms.Init does on Android (not served for netstandard): installs the
// phone's platform services, device info, idiom, flags and system resources so that Xamarin.Forms
// pages and an Application work without a phone.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    public static class PhoneSetup
    {
        private static readonly object Sync = new object();
        private static bool installed;

        /// <summary>
        /// Installs the phone, once; a later call only makes the calling thread the main thread again.
        /// The calling thread becomes the main thread (the one that pumps PhoneMainThread).
        /// </summary>
        public static void Install()
        {
            PhoneMainThread.ClaimCurrentThread();
            lock (Sync)
            {
                if (installed)
                {
                    return;
                }

                Device.PlatformServices = new PhonePlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                if (Device.Flags == null)
                {
                    Device.SetFlags(Array.Empty<string>());
                }

                DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
                PhoneNetwork.Install();
                installed = true;
            }
        }
    }
}
