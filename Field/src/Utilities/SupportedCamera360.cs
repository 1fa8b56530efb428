using System.Collections.Generic;

namespace Field.Utilities
{
    /// <summary>
    /// A 360 camera the app can take photos with over the camera's own Wi-Fi, through the Open
    /// Spherical Camera commands at BaseUrl.
    /// </summary>
    public class SupportedCamera360
    {
        public string DisplayName { get; }
        public string BaseUrl { get; }

        public SupportedCamera360(string displayName, string baseUrl)
        {
            DisplayName = displayName;
            BaseUrl = baseUrl;
        }

        public static List<SupportedCamera360> GetSupportedCameras()
        {
            return new List<SupportedCamera360>
            {
                new SupportedCamera360("Ricoh Theta V", "http://192.168.1.1"),
                new SupportedCamera360("Ricoh Theta Z1", "http://192.168.1.1"),
                new SupportedCamera360("Insta360 ONE X2", "http://192.168.42.1")
            };
        }
    }
}
