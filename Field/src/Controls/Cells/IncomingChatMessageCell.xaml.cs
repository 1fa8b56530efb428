/*
 * Opens a tapped attachment in an incoming chat message cell, choosing the viewer by file type:
 * PDFs go to a modal PDF viewer, images and videos to a modal gallery, and anything else to the
 * system launcher. The gallery's Closed event is tied to a handler that unsubscribes itself and
 * pops the modal.
 */
using System;
using System.Collections.Generic;
using Field.Controls.Report;
using Field.Service;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MR.Gestures;

namespace Field.Controls.Cells
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class IncomingChatMessageCell : Xamarin.Forms.ViewCell
    {
        public IncomingChatMessageCell()
        {
            InitializeComponent();
        }

        private async void Grid_OnTapped(object sender, TapEventArgs e)
        {
            // Only taps on a grid bound to an APP_ActivityFile do anything; other taps are
            // ignored.
            if ((sender as MR.Gestures.Grid)?.BindingContext is APP_ActivityFile attachment)
            {
                var filePath = attachment.URL;
                var fileType = FileUtilities.GetFileType(attachment.FileName);
                if (fileType == FileType.PDF)
                {
                    await CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(Common.Views.PDFViewerPage.GetPage(filePath, attachment.FileName)));
                }
                else if (fileType == FileType.Image || fileType == FileType.Video)
                {
                    // The gallery holds just the tapped file, which is also its starting item.
                    var page = new Common.Views.GalleryPage(filePath, new List<Common.ViewModels.GalleryItem>()
                    {
                        new Common.ViewModels.GalleryItem(filePath, attachment.FileName)
                    });
                    page.Closed += GalleryPage_CloseHandler;
                    await CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(page);
                }
                else
                {
                    // The fallback opens the URL externally after converting it with HTTPSify.
                    await Launcher.OpenAsync(new Uri(filePath.HTTPSify()));
                }
            }
        }

        private void GalleryPage_CloseHandler(object sender, EventArgs e)
        {
            var page = (Common.Views.GalleryPage)sender;
            // Unsubscribing drops the page's reference to this cell and stops a repeated Closed
            // event from popping twice.
            page.Closed -= GalleryPage_CloseHandler;
            // The pop is not awaited, so the handler returns before the modal is removed.
            page.Navigation.PopModalAsyncFixed();
        }
    }
}
