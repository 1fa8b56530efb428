// Stand-in for the MR.Gestures package (not served here): the arguments of its gesture events, with
// the members the app reads. Positions are relative to the element.
using System;
using System.Linq;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class BaseGestureEventArgs : EventArgs
    {
        /// <summary>
        /// The fingers on the element.
        /// </summary>
        public Point[] Touches { get; set; } = new Point[0];

        public int NumberOfTouches => Touches.Length;

        /// <summary>
        /// The middle of the touches.
        /// </summary>
        public Point Center => Touches.Length == 0 ? Point.Zero
            : new Point(Touches.Average(t => t.X), Touches.Average(t => t.Y));

        /// <summary>
        /// Where the element lies in its parent.
        /// </summary>
        public Rectangle ViewPosition { get; set; }

        /// <summary>
        /// Whether the platform broke the gesture off.
        /// </summary>
        public bool Cancelled { get; set; }
    }

    public class TapEventArgs : BaseGestureEventArgs
    {
    }

    public class DownUpEventArgs : BaseGestureEventArgs
    {
    }

    public class LongPressEventArgs : BaseGestureEventArgs
    {
    }

    public class PanEventArgs : BaseGestureEventArgs
    {
        /// <summary>
        /// How far the touches moved since the previous Panning event.
        /// </summary>
        public Point DeltaDistance { get; set; }
    }

    public class PinchEventArgs : BaseGestureEventArgs
    {
    }

    public class SwipeEventArgs : BaseGestureEventArgs
    {
    }
}
