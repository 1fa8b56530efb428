// Stand-in for the MR.Gestures package (not served here): its global settings. MsUntilTapped is only
// recorded; simulated taps (IGestureAwareControl.RaiseTap) raise Tapped without waiting.
namespace MR.Gestures
{
    public static class Settings
    {
        /// <summary>
        /// How long a tap waits for a second one before it counts as a single tap, in ms.
        /// </summary>
        public static int MsUntilTapped { get; set; } = 250;
    }
}
