// Stand-in for the MR.Gestures package (not served here): what every MR.Gestures element of this
// stand-in offers a host that simulates touches on the screen.
using Xamarin.Forms;

namespace MR.Gestures
{
    public interface IGestureAwareControl
    {
        /// <summary>
        /// Whether a tap does anything here: a tap or down/up handler or command is set.
        /// </summary>
        bool HasTapHandlers { get; }

        /// <summary>
        /// Delivers one finger's tap at the given point (default: the element's middle): Down, Up,
        /// Tapping, Tapped, each event followed by its command, which gets the event args as parameter.
        /// </summary>
        void RaiseTap(Point? position = null);
    }
}
