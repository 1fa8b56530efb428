/*
 * Builds a self-contained card for a notifications prompt: a bold heading, the caller's message
 * and two buttons side by side. The buttons' Clicked events become the card's own TurnOnClicked
 * and LaterClicked, sent with the card as sender, and Dispose undoes that wiring. The card never
 * hides or removes itself, so its owner has to react to both events.
 */
using System;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Views
{
    /// <summary>
    /// A card at the top of a list that asks the user to turn on push notifications, with a
    /// "Turn on" and a "Later" button.
    /// </summary>
    public class NotificationPermissionCard : ContentView, IDisposable
    {
        /// <summary>
        /// Both events carry EventArgs.Empty, so the owner learns which choice was made only from
        /// which event fires.
        /// </summary>
        public event EventHandler TurnOnClicked;
        public event EventHandler LaterClicked;

        private readonly Button TurnOnButton;
        private readonly Button LaterButton;

        public NotificationPermissionCard(string message)
        {
            TurnOnButton = new Button
            {
                Text = L.T("Turn on"),
                TextColor = Color.White,
                BackgroundColor = CalbedexUtil.CalbedexGreenColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            LaterButton = new Button
            {
                Text = L.T("Later"),
                TextColor = CalbedexUtil.CalbedexGreenColor,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Named methods are used rather than lambdas so that Dispose can unsubscribe the very
            // same delegates.
            TurnOnButton.Clicked += OnTurnOnClicked;
            LaterButton.Clicked += OnLaterClicked;

            Padding = new Thickness(12, 12, 12, 0);
            // Later comes first and both buttons fill and expand, so each takes about half the
            // row.
            Content = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 8,
                HasShadow = true,
                Padding = new Thickness(16, 12),
                Content = new StackLayout
                {
                    Spacing = 10,
                    Children =
                    {
                        new Label { Text = L.T("Notifications"), FontAttributes = FontAttributes.Bold, FontSize = 17, TextColor = Color.Black },
                        new Label { Text = message, FontSize = 15, TextColor = Color.Gray },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { LaterButton, TurnOnButton }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Re-raised with the card as sender, not the button, so listeners never see the inner
        /// controls.
        /// </summary>
        private void OnTurnOnClicked(object sender, EventArgs e) => TurnOnClicked?.Invoke(this, EventArgs.Empty);

        private void OnLaterClicked(object sender, EventArgs e) => LaterClicked?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Detaches the buttons, so a card that was removed no longer raises its events.
        /// </summary>
        public void Dispose()
        {
            TurnOnButton.Clicked -= OnTurnOnClicked;
            LaterButton.Clicked -= OnLaterClicked;
        }
    }
}
