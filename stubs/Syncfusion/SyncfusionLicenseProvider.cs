// Stand-in for Syncfusion.Licensing (not served here): licence registration. The key is only
// recorded; nothing checks it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// The key last registered; null before any.
        /// </summary>
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
