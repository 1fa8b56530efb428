/*
 * Shows a help text in a popup: the decoded text goes into a scrollable label that turns URLs into
 * links. If a help document is supplied, a hairline and a button labelled with the document's file
 * name are added below the text. Tapping that button first closes this popup and only then invokes
 * the callback given to the constructor, so the caller acts after the popup is gone. Tapping
 * outside the frame also closes the popup.
 */
#nullable enable
using System;
using System.Net;

using Xamarin.Forms;

using Common.Controls;
using Common.Extensions;
using Common.Utilities;

using Field.Utilities;

namespace Field.Views.Popups
{
    public class HelpTextPopupPage : ExtendedPopupPage
    {
        private string HelpText;
        private HelpDocument HelpFile;
        private Action OpenHelpDocumentClicked;

        public HelpTextPopupPage(string helpText, HelpDocument helpDocument, Action openHelpDocumentClicked)
        {
            // The text is HTML-decoded before display, so entities such as &amp; show as plain
            // characters and the URL parsing sees real characters.
            HelpText = WebUtility.HtmlDecode(helpText);
            HelpFile = helpDocument;
            OpenHelpDocumentClicked = openHelpDocumentClicked;
            // Lets a tap on the dimmed background dismiss the popup, so the document button is not
            // the only way out.
            CloseWhenBackgroundIsClicked = true;

            SetupUI();
        }

        void SetupUI()
        {
            var frame = new PopupFrame
            {
                MaxHeight = 300,
                PercentHeight = 40,
                Content = GetContent()
            };

            Content = frame;
        }

        View GetContent()
        {
            // The label is built from the decoded text, so links are found in real characters
            // rather than in entity sequences.
            var label = ChecklistUtilities.GetLabelParsedForUrls(HelpText);

            var scrollView = new ExtendedScrollView
            {
                Content = label,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            layout.Children.Add(scrollView);

            // Without a help document, the layout holds only the scroll view, with no separator or
            // button.
            if (HelpFile != null)
            {
                var hairline = new Hairline()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0)
                };

                var button = new Button()
                {
                    Text = HelpFile.FileName,
                    TextColor = CalbedexUtil.CalbedexGreenColor,
                    BackgroundColor = Color.Transparent,
                    Command = new ClickCommand(OpenHelpFile),
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                layout.Children.Add(hairline);
                layout.Children.Add(button);
            }

            return layout;
        }


        /// <summary>
        /// The popup is awaited off the stack before the callback runs, so anything the callback
        /// opens is not stacked under this popup. A null callback is skipped.
        /// </summary>
        private async void OpenHelpFile()
        {
            await Navigation.PopPopupAsyncFixed();

            OpenHelpDocumentClicked?.Invoke();
        }
        
        /// <summary>
        /// Pairs the button label with the document's URL. This page reads only FileName; FileUrl
        /// is left for whoever handles the callback.
        /// </summary>
        public class HelpDocument
        {
            public string FileName;
            public string FileUrl;

            public HelpDocument(string fileName, string fileUrl)
            {
                FileName = fileName;
                FileUrl = fileUrl;
            }
        }
    }
}
