/*
 * Builds a fixed square tile from one attachment and, on tap, picks a viewer by the file type of
 * its FileURL. The sibling list is kept only to assemble the gallery, so an image opens among the
 * entry's other images. Every failure while opening is caught and sent to ReportError instead of
 * escaping the async void handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.Controls.Report
{
    /// <summary>
    /// One square tile of a report entry's attachments: the thumbnail with the file's title, and a
    /// mark when a newer version of the file exists. A tap opens the file: images in a gallery of
    /// all the entry's images, PDFs in the viewer, anything else in an outside app.
    /// </summary>
    public class AttachmentView : ContentView
    {
        private readonly ReportAttachment Attachment;
        private readonly List<ReportAttachment> Siblings;

        public AttachmentView(ReportAttachment attachment, List<ReportAttachment> attachments, double imageSize)
        {
            Attachment = attachment;
            // A null list falls back to one holding only this attachment, so the gallery then
            // shows just this image.
            Siblings = attachments ?? new List<ReportAttachment> { attachment };
            // Width and height both take imageSize, keeping the tile square.
            WidthRequest = HeightRequest = imageSize;

            // Without a thumbnail URL the full file is loaded instead. AspectFill crops the image
            // to fill the square, and DownsampleToViewSize keeps the decoded image near tile size.
            var thumbnail = new CachedImage
            {
                SourceUrl = attachment.ThumbnailURL ?? attachment.FileURL,
                DownsampleToViewSize = true,
                DisposeTag = ReportView.ReportViewImages,
                Aspect = Aspect.AspectFill
            };
            // Hidden for null, empty or whitespace titles; otherwise it sits at the bottom on a 60
            // percent opaque black band.
            var title = new Label
            {
                Text = attachment.Title,
                TextColor = Color.White,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.6),
                IsVisible = !string.IsNullOrWhiteSpace(attachment.Title)
            };
            var newVersion = new Label
            {
                Text = L.T("New version"),
                TextColor = Color.White,
                FontSize = 11,
                Padding = new Thickness(4, 2),
                BackgroundColor = CalbedexUtil.CalbedexGreenColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = attachment.NewVersionAvailable
            };

            // Later children draw over earlier ones, so the title and the badge lie on top of the
            // thumbnail, and the grey background shows wherever the image does not cover.
            Content = new Grid
            {
                BackgroundColor = Color.FromHex("#F3F3F7"),
                Children = { thumbnail, title, newVersion }
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Open();
            GestureRecognizers.Add(tap);
        }

        private async void Open()
        {
            try
            {
                var url = Attachment.FileURL;
                switch (FileUtilities.GetFileType(url))
                {
                    case FileType.PDF:
                        await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(PDFViewerPage.GetPage(url, Attachment.Title)));
                        break;

                    case FileType.IMG:
                    case FileType.GIF:
                        // The gallery list holds every sibling whose file type maps to the Image
                        // class, in sibling order, and the gallery is given the tapped file's URL
                        // alongside it.
                        var images = Siblings
                            .Where(a => FileUtilities.GetFileClass(FileUtilities.GetFileType(a.FileURL)) == FileClass.Image)
                            .Select(a => new GalleryItem(a.FileURL, a.Title))
                            .ToList();
                        var page = new GalleryPage(url, images);
                        // The handler closes the gallery itself when the gallery reports Closed.
                        page.Closed += GalleryPage_Closed;
                        await Navigation.PushModalAsyncFixed(page);
                        break;

                    default:
                        // Launcher answers false instead of throwing when no app can open the file.
                        await Launcher.TryOpenAsync(new Uri(Common.Utilities.Utilities.HTTPSify(url)));
                        break;
                }
            }
            catch (Exception e)
            {
                CalbedexUtil.ReportError(e);
            }
        }

        private void GalleryPage_Closed(object sender, EventArgs e)
        {
            var page = (GalleryPage)sender;
            // Unsubscribing first means a second Closed from the same page does not pop another
            // modal page.
            page.Closed -= GalleryPage_Closed;
            page.Navigation.PopModalAsyncFixed();
        }
    }
}
