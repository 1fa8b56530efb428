/*
 * Asks the user to confirm before TwinBIM opens, and reports the choice only through the two
 * actions passed to Show. Every exit path goes through Answer: both buttons, a background tap and
 * the back button. Answer lets only the first call through, removes the popup and then runs one
 * action.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// Explains what TwinBIM (the model laid over the camera view) needs before it opens: Continue
    /// runs the given action after the popup closes, Cancel the other.
    /// </summary>
    public class TwinBIMInfoPopup : ExtendedPopupPage
    {
        private readonly Action onContinue;
        private readonly Action onCancel;
        /// <summary>
        /// Set on the first answer and never cleared, so each popup runs at most one of its
        /// actions, once.
        /// </summary>
        private bool answered;

        /// <summary>
        /// Private, so a popup is only made through Show.
        /// </summary>
        private TwinBIMInfoPopup(Action onContinue, Action onCancel)
        {
            this.onContinue = onContinue;
            this.onCancel = onCancel;
            Content = new PopupFrame
            {
                DynamicSize = true,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(15),
                    Children =
                    {
                        new Label { Text = L.T("TwinBIM"), FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                        new Label { Text = L.T("Stand where you are in the 3D model and hold the device upright. The model is placed from the floor below you.") },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                new Button { Text = L.T("Cancel"), BackgroundColor = Color.Transparent, TextColor = Color.Gray, Command = new ClickCommand(() => Answer(false)) },
                                new Button { Text = L.T("Continue"), BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor, Command = new ClickCommand(() => Answer(true)) }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Shows the popup over the app.
        /// </summary>
        public static void Show(Action onContinue, Action onCancel)
        {
            var popup = new TwinBIMInfoPopup(onContinue, onCancel);
            // The push task is discarded, so Show returns before the popup is on screen and
            // callers learn the outcome only from the actions.
            _ = popup.Navigation.PushPopupAsyncFixed(popup);
        }

        protected override bool OnBackgroundClicked()
        {
            Answer(false);
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            Answer(false);
            // Returning true marks the back press as handled, so the system does not close the
            // page; Answer removes it instead.
            return true;
        }

        private async void Answer(bool goOn)
        {
            if (answered)
            {
                return;
            }

            // The flag is set before the await, so a tap or back press arriving while the popup is
            // being removed returns early instead of running a second action.
            answered = true;
            // The chosen action runs only after removal has finished, and a null action is
            // skipped.
            await this.RemovePopupFixed();
            (goOn ? onContinue : onCancel)?.Invoke();
        }
    }
}
