// Stand-in for the MR.Gestures package (not served here): the gesture events and commands an element
// holds, shared by the element classes, and the tap that a host can deliver.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    internal sealed class GestureEvents
    {
        public static readonly BindableProperty DownCommandProperty = Command("DownCommand");
        public static readonly BindableProperty UpCommandProperty = Command("UpCommand");
        public static readonly BindableProperty TappingCommandProperty = Command("TappingCommand");
        public static readonly BindableProperty TappedCommandProperty = Command("TappedCommand");

        public EventHandler<DownUpEventArgs> Down;
        public EventHandler<DownUpEventArgs> Up;
        public EventHandler<TapEventArgs> Tapping;
        public EventHandler<TapEventArgs> Tapped;
        public EventHandler<PanEventArgs> Panning;
        public EventHandler<PanEventArgs> Panned;
        public EventHandler<PinchEventArgs> Pinching;
        public EventHandler<SwipeEventArgs> Swiped;
        public EventHandler<LongPressEventArgs> LongPressing;

        private static BindableProperty Command(string name)
        {
            return BindableProperty.Create(name, typeof(ICommand), typeof(VisualElement));
        }

        public bool HasTapHandlers(BindableObject element)
        {
            return Down != null || Up != null || Tapping != null || Tapped != null
                || element.GetValue(DownCommandProperty) != null || element.GetValue(UpCommandProperty) != null
                || element.GetValue(TappingCommandProperty) != null || element.GetValue(TappedCommandProperty) != null;
        }

        /// <summary>
        /// A one-finger tap on the element: Down, Up, Tapping, Tapped.
        /// </summary>
        public void RaiseTap(BindableObject element, Rectangle bounds, Point? position)
        {
            var touches = new[] { position ?? new Point(Math.Max(bounds.Width, 0) / 2, Math.Max(bounds.Height, 0) / 2) };
            Raise(element, Down, DownCommandProperty, new DownUpEventArgs { Touches = touches, ViewPosition = bounds });
            Raise(element, Up, UpCommandProperty, new DownUpEventArgs { Touches = touches, ViewPosition = bounds });
            Raise(element, Tapping, TappingCommandProperty, new TapEventArgs { Touches = touches, ViewPosition = bounds });
            Raise(element, Tapped, TappedCommandProperty, new TapEventArgs { Touches = touches, ViewPosition = bounds });
        }

        /// <summary>
        /// One finger put down at from, moved to to and lifted: Down, Panning, Panned, Up; held runs
        /// while the finger rests before it moves.
        /// </summary>
        public void RaisePan(BindableObject element, Rectangle bounds, Point from, Point to, Action held)
        {
            var delta = new Point(to.X - from.X, to.Y - from.Y);
            Raise(element, Down, DownCommandProperty, new DownUpEventArgs { Touches = new[] { from }, ViewPosition = bounds });
            held?.Invoke();
            Raise(element, Panning, null, new PanEventArgs { Touches = new[] { to }, DeltaDistance = delta, ViewPosition = bounds });
            Raise(element, Panned, null, new PanEventArgs { Touches = new[] { to }, DeltaDistance = delta, ViewPosition = bounds });
            Raise(element, Up, UpCommandProperty, new DownUpEventArgs { Touches = new[] { to }, ViewPosition = bounds });
        }

        private static void Raise<T>(BindableObject element, EventHandler<T> handler, BindableProperty command, T args)
        {
            handler?.Invoke(element, args);
            var cmd = command == null ? null : (ICommand)element.GetValue(command);
            if (cmd != null && cmd.CanExecute(args))
                cmd.Execute(args);
        }

        /// <summary>
        /// A long press on a cell: LongPressing, which has no command here.
        /// </summary>
        public void RaiseLongPress(BindableObject element, Rectangle bounds)
        {
            var touches = new[] { new Point(Math.Max(bounds.Width, 0) / 2, Math.Max(bounds.Height, 0) / 2) };
            Raise(element, LongPressing, null, new LongPressEventArgs { Touches = touches, ViewPosition = bounds });
        }
    }
}
