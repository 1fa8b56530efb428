/*
 * Lets a chat message cell open a tapped attachment: documents open in a modal PDF viewer, images
 * and videos in a modal gallery holding just that file, and any other type through the system
 * launcher using the HTTPSified URL. A gallery's Closed event is routed to a handler that detaches
 * itself and pops the modal.
 */
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Service;
using Field.Utilities;
using MR.Gestures;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = MR.Gestures.Grid;
using SourceProvider = Common.Extensions.SourceProvider;

namespace Field.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingChatMessageCell : Xamarin.Forms.ViewCell
    {
        public OutgoingChatMessageCell()
        {
            InitializeComponent();
        }

        private async void Grid_OnTapped(object sender, TapEventArgs e)
        {
            // Taps on anything other than a grid bound to an APP_ActivityFile are ignored.
            if (sender is Grid grid && grid.BindingContext is APP_ActivityFile file)
            {
                var fileName = file.URL;
                var fileType = FileUtilities.GetFileTypeFromExtension(file.Extension);

                switch (fileType)
                {
                    case FileType.Document:
                        await CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(PDFViewerPage.GetPage(fileName, file.FileName, true)));
                        break;
                    case FileType.Video:
                    case FileType.Image:
                        // The file's URL serves both as the gallery's starting item and as the
                        // single entry's source.
                        var galleryPage = new GalleryPage(fileName, new System.Collections.Generic.List<GalleryItem> { new GalleryItem(fileName, file.FileName) }, null);
                        // Subscribed once per gallery page and removed again in
                        // GalleryPage_CloseHandler.
                        galleryPage.Closed += GalleryPage_CloseHandler;
                        await CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(galleryPage);
                        break;
                    // Reached for every file type other than Document, Video and Image.
                    default:
                        await Launcher.OpenAsync(new Uri(Common.Utilities.Utilities.HTTPSify(fileName)));
                        break;
                }
            }
        }

        private void GalleryPage_CloseHandler(object sender, EventArgs e)
        {
            var galleryPage = (GalleryPage)sender;
            // Detaching first drops the page's event reference back to this cell before the page
            // is dismissed.
            galleryPage.Closed -= GalleryPage_CloseHandler;
            // The returned task is not awaited, so the handler returns without waiting for the pop
            // to finish.
            galleryPage.Navigation.PopModalAsyncFixed();
        }
    }

}
