// Stand-in for the MR.Gestures package (not served here): a Xamarin.Forms ViewCell with the gesture
// events the app uses. A tap on the row (Cell.OnTapped, as a list or table view sends it, or
// RaiseTap from a host) raises both the cell's own Tapped and this one.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class ViewCell : Xamarin.Forms.ViewCell, IGestureAwareControl
    {
        private readonly GestureEvents gestures = new GestureEvents();
        private Point? tapPosition;

        public new event EventHandler<TapEventArgs> Tapped { add => gestures.Tapped += value; remove => gestures.Tapped -= value; }
        public event EventHandler<LongPressEventArgs> LongPressing { add => gestures.LongPressing += value; remove => gestures.LongPressing -= value; }

        public bool HasTapHandlers => gestures.HasTapHandlers(this);

        public void RaiseTap(Point? position = null)
        {
            tapPosition = position;
            OnTapped();
        }

        /// <summary>
        /// Delivers a long press on the row (a host calls it).
        /// </summary>
        public void RaiseLongPress()
        {
            gestures.RaiseLongPress(this, View?.Bounds ?? Rectangle.Zero);
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            var position = tapPosition;
            tapPosition = null;
            gestures.RaiseTap(this, View?.Bounds ?? Rectangle.Zero, position);
        }
    }
}
