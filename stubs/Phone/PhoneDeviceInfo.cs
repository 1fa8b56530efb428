// Stand-in for the Android device info of Xamarin.Forms: a portrait phone screen of 1080 x 1920
// pixels at a scaling factor of 3 (360 x 640 device-independent units).
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}
