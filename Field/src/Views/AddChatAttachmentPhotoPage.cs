/*
 * Uses the shared photo page to pick chat attachments. The delegate given to the constructor
 * receives the finished photo list, and then the modal closes. Cancelling closes the modal without
 * calling the delegate.
 */
using System;
using System.Collections.Generic;
using Common.Extensions;
using Common.Models;
using Common.Views;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.Views
{
    public class AddChatAttachmentPhotoPage : AddPhotoPage
    {
        private readonly System.Action<List<PhotoFile>> PhotoTakenAction;

        public AddChatAttachmentPhotoPage(System.Action<List<PhotoFile>> action) : base((PhotoFile) null, 0)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            PhotoTakenAction = action;
            Finished += AddPhotoPage_Finished;
            Cancelled += AddPhotoPage_Cancelled;
        }

        private void AddPhotoPage_Cancelled(object sender, EventArgs e)
        {
            DetachEventHandlers();
            Navigation.PopModalAsyncFixed();
        }

        private void AddPhotoPage_Finished(object sender, List<PhotoFile> photos)
        {
            // The constructor's action must not be null, because it is invoked here without a
            // check; it runs before the modal is popped.
            PhotoTakenAction.Invoke(photos);
            DetachEventHandlers();
            Navigation.PopModalAsyncFixed();
        }

        /// <summary>
        /// Unsubscribing both events stops a second Finished or Cancelled from invoking the
        /// delegate again or popping the modal twice.
        /// </summary>
        private void DetachEventHandlers()
        {
            Finished -= AddPhotoPage_Finished;
            Cancelled -= AddPhotoPage_Cancelled;
        }
    }
}
