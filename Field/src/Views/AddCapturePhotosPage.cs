/*
 * Runs the shared photo page as one step of a capture at a given BimSelection. When the base page
 * raises Finished, the photos are converted to capture photo files and a CaptureGalleryPage
 * replaces this page, receiving the stored selection and the sent-result callback. When it raises
 * Cancelled, the modal is popped. In both cases both handlers are detached first.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Models;
using Common.Views;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.Views
{
	public class AddCapturePhotosPage : AddPhotoPage, IComposePage
    {
		private readonly BimSelection Location;
        public System.Action<RegistrationSentResult> RegistrationSentCallback { get; set; }

        public AddCapturePhotosPage(BimSelection selection) : base((PhotoFile) null, 0)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			Location = selection;
			Finished += AddPhotoPage_Finished;
			Cancelled += AddPhotoPage_Cancelled;
        }

		private void AddPhotoPage_Cancelled(object sender, System.EventArgs e)
		{
			DetachEventHandlers();
			Navigation.PopModalAsyncFixed();
		}

        private void AddPhotoPage_Finished(object sender, List<PhotoFile> photos)
		{
			DetachEventHandlers();

			var capturePhotoFiles = photos.Select(CaptureUtilities.ToCapturePhotoFile).ToList();
            // The callback is copied at this moment, so it must be assigned before Finished fires
            // if the gallery is to receive it.
            var nextPage = new CaptureGalleryPage(Location, CaptureTypeEnum.Photo, capturePhotoFiles)
            {
                RegistrationSentCallback = RegistrationSentCallback
            };

			Navigation.ReplacePage(this, nextPage);
        }

		private void DetachEventHandlers()
		{
			Finished -= AddPhotoPage_Finished;
			Cancelled -= AddPhotoPage_Cancelled;
		}
	}
}
