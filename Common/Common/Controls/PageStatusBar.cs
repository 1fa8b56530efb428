/*
 * Shows one centred label at the top of a page, chosen from the connection state, the Message text
 * and IsEnabled. Every input feeds into Update, which works out text, colours and visibility from
 * scratch. Those inputs are the three bindable properties, IsEnabled and the platform connectivity
 * event. The connectivity subscription is made in the constructor on a static event, so the bar
 * stays reachable from that event until Dispose is called.
 */
using System;
using Common.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A bar across the top of a page. While enabled it says when the device is offline, else it
    /// shows Message when one is set; disabled or with nothing to say it is hidden.
    /// </summary>
    public class PageStatusBar : ContentView, IDisposable
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(PageStatusBar), null, propertyChanged: OnChanged);

        public static readonly BindableProperty MessageColorProperty =
            BindableProperty.Create(nameof(MessageColor), typeof(Color), typeof(PageStatusBar), Color.White, propertyChanged: OnChanged);

        public static readonly BindableProperty MessageBackgroundColorProperty =
            BindableProperty.Create(nameof(MessageBackgroundColor), typeof(Color), typeof(PageStatusBar), Color.Gray, propertyChanged: OnChanged);

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public Color MessageColor
        {
            get => (Color)GetValue(MessageColorProperty);
            set => SetValue(MessageColorProperty, value);
        }

        public Color MessageBackgroundColor
        {
            get => (Color)GetValue(MessageBackgroundColorProperty);
            set => SetValue(MessageBackgroundColorProperty, value);
        }

        readonly Label MessageLabel;
        bool disposed;

        public PageStatusBar()
        {
            MessageLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Padding = new Thickness(10, 6),
                IsVisible = false
            };
            Content = MessageLabel;
            // Subscribed once here and released only by Dispose.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            Update();
        }

        /// <summary>
        /// Stops following the connection.
        /// </summary>
        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (disposed)
                return;
            disposed = true;
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled is not one of this control's own properties, so its change is caught here
            // rather than through a property callback.
            if (propertyName == IsEnabledProperty.PropertyName)
                Update();
        }

        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PageStatusBar)bindable).Update();
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The event may arrive off the UI thread, and in that case the label update is posted
            // to the main thread.
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(Update);
            else
                Update();
        }

        void Update()
        {
            // Calls that arrive before the constructor has assigned MessageLabel do nothing.
            if (MessageLabel == null)
                return;

            string text = null;
            var textColor = MessageColor;
            var background = MessageBackgroundColor;
            // Being offline outranks Message: without internet the fixed white-on-dim-gray notice
            // replaces any message and ignores MessageColor and MessageBackgroundColor.
            if (IsEnabled && Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                text = L.T("No internet connection");
                textColor = Color.White;
                background = Color.DimGray;
            }
            else if (IsEnabled && !string.IsNullOrWhiteSpace(Message))
            {
                // A null, empty or whitespace-only Message leaves text null, which hides the bar.
                text = Message;
            }

            MessageLabel.Text = text;
            MessageLabel.TextColor = textColor;
            MessageLabel.BackgroundColor = background;
            // Visibility follows text alone, so a disabled bar is always hidden.
            MessageLabel.IsVisible = text != null;
        }
    }
}
