// Stand-in for the MR.Gestures package (not served here): a Xamarin.Forms ContentView with the gesture
// events and commands the app uses; a host delivers a tap through RaiseTap.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class ContentView : Xamarin.Forms.ContentView, IGestureAwareControl
    {
        public static readonly BindableProperty DownCommandProperty = GestureEvents.DownCommandProperty;
        public static readonly BindableProperty UpCommandProperty = GestureEvents.UpCommandProperty;
        public static readonly BindableProperty TappingCommandProperty = GestureEvents.TappingCommandProperty;
        public static readonly BindableProperty TappedCommandProperty = GestureEvents.TappedCommandProperty;

        private readonly GestureEvents gestures = new GestureEvents();

        /// <summary>
        /// Only these eight events exist in this stub. MR.Gestures also has DoubleTapped,
        /// LongPressing, LongPressed, Pinched, Rotating and Rotated, each with a command property.
        /// Here Panning, Panned, Pinching and Swiped have no command property.
        /// </summary>
        public event EventHandler<DownUpEventArgs> Down { add => gestures.Down += value; remove => gestures.Down -= value; }
        public event EventHandler<DownUpEventArgs> Up { add => gestures.Up += value; remove => gestures.Up -= value; }
        public event EventHandler<TapEventArgs> Tapping { add => gestures.Tapping += value; remove => gestures.Tapping -= value; }
        public event EventHandler<TapEventArgs> Tapped { add => gestures.Tapped += value; remove => gestures.Tapped -= value; }
        public event EventHandler<PanEventArgs> Panning { add => gestures.Panning += value; remove => gestures.Panning -= value; }
        public event EventHandler<PanEventArgs> Panned { add => gestures.Panned += value; remove => gestures.Panned -= value; }
        public event EventHandler<PinchEventArgs> Pinching { add => gestures.Pinching += value; remove => gestures.Pinching -= value; }
        public event EventHandler<SwipeEventArgs> Swiped { add => gestures.Swiped += value; remove => gestures.Swiped -= value; }

        public ICommand DownCommand
        {
            get => (ICommand)GetValue(DownCommandProperty);
            set => SetValue(DownCommandProperty, value);
        }

        public ICommand UpCommand
        {
            get => (ICommand)GetValue(UpCommandProperty);
            set => SetValue(UpCommandProperty, value);
        }

        public ICommand TappingCommand
        {
            get => (ICommand)GetValue(TappingCommandProperty);
            set => SetValue(TappingCommandProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public bool HasTapHandlers => gestures.HasTapHandlers(this);

        public void RaiseTap(Point? position = null)
        {
            gestures.RaiseTap(this, Bounds, position);
        }

        /// <summary>
        /// A one-finger drag on the view from one position to another; held runs while the finger
        /// rests before it moves.
        /// </summary>
        public void RaisePan(Point from, Point to, Action held = null)
        {
            gestures.RaisePan(this, Bounds, from, to, held);
        }
    }
}
