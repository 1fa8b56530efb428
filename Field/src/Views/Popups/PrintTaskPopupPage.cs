/*
 * Collects two PDF options for a task into one PrintTaskSettings object and hands it to
 * PrintSettingsSelected when Download is tapped. There is no view model or binding: each switch's
 * Toggled handler writes straight into the settings captured by the constructor's lambdas, and
 * every Download tap sends those settings. Cancel pops the popup, while Download leaves closing to
 * the caller.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    /// <summary>
    /// Asks what a task's PDF report holds (attachments, extra large images) and raises
    /// PrintSettingsSelected with the choice; the caller closes the popup.
    /// </summary>
    public class PrintTaskPopupPage : ExtendedPopupPage
    {
        public event EventHandler<PrintTaskSettings> PrintSettingsSelected;

        public PrintTaskPopupPage()
        {
            // Shared by both switches and the Download handler; the switches start off and change
            // the settings only when toggled.
            var settings = new PrintTaskSettings();
            Title = L.T("Download PDF");

            var attachmentsSwitch = new Switch();
            attachmentsSwitch.Toggled += (s, e) => settings.IncludeAttachments = e.Value;
            var largeImagesSwitch = new Switch();
            largeImagesSwitch.Toggled += (s, e) => settings.ExtraLargeImages = e.Value;

            var downloadButton = new Button { Text = L.T("Download PDF") };
            // Nothing disables the button or closes the popup here, so each further tap raises the
            // event again.
            downloadButton.Clicked += (s, e) => PrintSettingsSelected?.Invoke(this, settings);
            var cancelButton = new Button { Text = L.T("Cancel") };
            cancelButton.Clicked += (s, e) => Navigation.PopPopupAsyncFixed();

            Content = new Frame
            {
                Margin = new Thickness(20),
                Padding = new Thickness(15),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = Title, FontAttributes = FontAttributes.Bold },
                        SwitchRow(L.T("Include attachments"), attachmentsSwitch),
                        SwitchRow(L.T("Extra large images"), largeImagesSwitch),
                        downloadButton,
                        cancelButton
                    }
                }
            };
        }

        /// <summary>
        /// Takes an already built switch because its Toggled handler was attached in the
        /// constructor.
        /// </summary>
        private static View SwitchRow(string text, Switch toggle)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand },
                    toggle
                }
            };
        }
    }
}
