/*
 * Builds the whole popup once in its constructor and keeps no state: a framed stack holds a bold
 * heading, three numbered steps and an OK button whose command removes the popup through
 * RemovePopupFixed.
 */
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>
    /// Tells how to get a 360 camera ready for taking 360 photos; OK closes it.
    /// </summary>
    public class Setup360CameraPopupPage : ExtendedPopupPage
    {
        public Setup360CameraPopupPage()
        {
            // The step numbers are joined outside L.T, so each text looked up for translation
            // holds only its sentence, and reordering the steps means editing both the prefix and
            // the text.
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
                        new Label { Text = L.T("Set up the 360 camera"), FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) },
                        new Label { Text = "1. " + L.T("Turn on the camera and its wireless connection.") },
                        new Label { Text = "2. " + L.T("Connect this device to the camera's network.") },
                        new Label { Text = "3. " + L.T("Come back to the app and take the 360 photo.") },
                        new Button { Text = L.T("OK"), BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor, Command = new ClickCommand(() => this.RemovePopupFixed()) }
                    }
                }
            };
        }
    }
}
