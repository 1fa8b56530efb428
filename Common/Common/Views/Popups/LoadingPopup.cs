using Common.Controls;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// A popup with a spinner and a text, shown while something is being done; the caller pops it.
    /// Taps beside it and the back button do not close it.
    /// </summary>
    public class LoadingPopup : ExtendedPopupPage
    {
        public LoadingPopup(string text)
        {
            CloseWhenBackgroundIsClicked = false;
            CloseWhenBackButtonIsClicked = false;
            Content = new PopupFrame
            {
                DynamicSize = true,
                Margin = new Thickness(40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Spacing = 15,
                    Padding = new Thickness(20),
                    Children =
                    {
                        new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center },
                        new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center }
                    }
                }
            };
        }
    }
}
