using System;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// A popup that asks for one line of text. Display shows it; the callback gets the text when
    /// the primary button is tapped, or null when the popup is cancelled.
    /// </summary>
    public class TextAlert : ExtendedPopupPage
    {
        /// <summary>
        /// What the user entered.
        /// </summary>
        public class Result
        {
            public Result(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }

        private readonly Action<Result> callback;
        private readonly Entry entry;
        private readonly Button primary;
        private bool answered;

        public TextAlert(string title, string text, int maxLength, Action<Result> callback)
        {
            this.callback = callback;
            // The title stands as the placeholder while the entry is empty.
            entry = new Entry { Text = text, Placeholder = title, MaxLength = maxLength > 0 ? maxLength : int.MaxValue };
            primary = new Button { Text = L.T("OK"), BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor, Command = new ClickCommand(Accept) };
            var cancel = new Button { Text = L.T("Cancel"), BackgroundColor = Color.Transparent, TextColor = Color.Gray, Command = new ClickCommand(Cancel) };

            Content = new PopupFrame
            {
                DynamicSize = true,
                Margin = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(15),
                    Children =
                    {
                        new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                        entry,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancel, primary } }
                    }
                }
            };
        }

        public string Placeholder
        {
            get => entry.Placeholder;
            set => entry.Placeholder = value;
        }

        /// <summary>
        /// The text of the button that accepts; OK by default.
        /// </summary>
        public string PrimaryButton
        {
            get => primary.Text;
            set => primary.Text = value;
        }

        /// <summary>
        /// Shows the popup over the app.
        /// </summary>
        public void Display()
        {
            answered = false;
            _ = Navigation.PushPopupAsyncFixed(this);
        }

        protected override bool OnBackgroundClicked()
        {
            Cancel();
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            Cancel();
            return true;
        }

        private async void Accept()
        {
            await Answer(new Result(entry.Text ?? string.Empty));
        }

        private async void Cancel()
        {
            await Answer(null);
        }

        private async System.Threading.Tasks.Task Answer(Result result)
        {
            if (answered)
            {
                return;
            }

            answered = true;
            await this.RemovePopupFixed();
            callback?.Invoke(result);
        }
    }
}
