/*
 * Wraps an Editor in a framed popup with Cancel and Accept buttons, and turns every way out into
 * one of two events. Accept sends the editor's current text, while Cancel, a background tap and
 * the back button all raise CancelClicked. The popup never removes itself, so a subscriber must
 * close it after either event or it stays on screen.
 */
using System;
using Common.Controls;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// A popup for writing a longer text. AcceptClicked gives the text and CancelClicked says it
    /// was cancelled (also by a tap beside it or back); the caller closes the popup.
    /// </summary>
    public class TextEditorPopup : ExtendedPopupPage
    {
        private readonly Editor editor;

        public event EventHandler<string> AcceptClicked;
        public event EventHandler CancelClicked;

        public TextEditorPopup(string title, string text, string placeholder, string acceptText, string cancelText, Keyboard keyboard)
        {
            // Background taps must not close the popup on their own; OnBackgroundClicked turns
            // them into CancelClicked instead.
            CloseWhenBackgroundIsClicked = false;
            // A null keyboard falls back to Keyboard.Default.
            editor = new Editor
            {
                StyleId = "Text",
                Text = text,
                Placeholder = placeholder,
                Keyboard = keyboard ?? Keyboard.Default,
                AutoSize = EditorAutoSizeOption.TextChanges,
                HeightRequest = 120
            };
            // The text is read when the button is pressed, not when the popup is built, so the
            // event carries whatever was typed; null accept or cancel texts fall back to
            // translated OK and Cancel.
            var accept = new Button
            {
                Text = acceptText ?? L.T("OK"),
                BackgroundColor = Color.Transparent,
                TextColor = CalbedexUtil.CalbedexGreenColor,
                Command = new ClickCommand(() => AcceptClicked?.Invoke(this, editor.Text))
            };
            var cancel = new Button
            {
                Text = cancelText ?? L.T("Cancel"),
                BackgroundColor = Color.Transparent,
                TextColor = Color.Gray,
                Command = new ClickCommand(() => CancelClicked?.Invoke(this, EventArgs.Empty))
            };

            // Cancel comes first in the end-aligned row, so Accept sits rightmost.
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
                        new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                        editor,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancel, accept } }
                    }
                }
            };
        }

        protected override bool OnBackgroundClicked()
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
            // Returning true marks the back press as handled, so the system does not pop the page;
            // each press raises CancelClicked again until the caller closes the popup.
            return true;
        }
    }
}
