/*
 * Collects photo files for a caller. The user types a path into an entry, and each Take photo
 * press adds that file to a list, if it exists, in the order taken. The list may start with one
 * photo passed in and is capped by maxPhotos when that is above zero. Done hands a copy of the
 * list to Finished, or raises Cancelled when nothing was taken; Cancel and the hardware back
 * button also raise Cancelled. A count label and a red message label report progress and rejected
 * attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Controls;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// Takes photos with the camera. Done raises Finished with the photos taken; Cancel raises
    /// Cancelled. The caller takes the page away. The camera here is the picture file named in
    /// the photo field.
    /// </summary>
    public class AddPhotoPage : ExtendedContentPage
    {
        private readonly List<PhotoFile> photos = new List<PhotoFile>();
        private readonly int maxPhotos;
        private readonly Entry file;
        private readonly Label count;
        private readonly Label message;

        public event EventHandler<List<PhotoFile>> Finished;
        public event EventHandler Cancelled;

        /// <summary>
        /// Starts with no photo and no limit.
        /// </summary>
        public AddPhotoPage() : this(null, 0)
        {
        }

        /// <param name="photo">A photo already taken, kept as the first one.</param>
        /// <param name="maxPhotos">The most photos to take; 0 for no limit.</param>
        public AddPhotoPage(PhotoFile photo, int maxPhotos)
        {
            this.maxPhotos = maxPhotos;
            if (photo != null)
            {
                photos.Add(photo);
            }

            Title = L.T("Take photo");
            file = new Entry { Placeholder = L.T("Photo file"), AutomationId = "PhotoFile" };
            count = new Label { HorizontalTextAlignment = TextAlignment.Center };
            message = new Label { TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15,
                Children =
                {
                    file,
                    new Button { Text = L.T("Take photo"), Command = new ClickCommand(TakePhoto) },
                    count,
                    message,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Button { Text = L.T("Cancel"), Command = new ClickCommand(() => Cancelled?.Invoke(this, EventArgs.Empty)) },
                            new Button { Text = L.T("Done"), Command = new ClickCommand(Done) }
                        }
                    }
                }
            };
            UpdateCount();
        }

        protected override bool OnBackButtonPressed()
        {
            Cancelled?.Invoke(this, EventArgs.Empty);
            // Returning true stops the platform's own back navigation, leaving the page to the
            // Cancelled handler.
            return true;
        }

        private void TakePhoto()
        {
            var path = file.Text?.Trim();
            // A blank path, or one that names no existing file, is rejected before the limit is
            // checked.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                ShowMessage(L.T("No picture was taken."));
                return;
            }

            // Example: with maxPhotos 3 and three photos held, a fourth is refused; the photo
            // passed to the constructor counts toward the limit.
            if (maxPhotos > 0 && photos.Count >= maxPhotos)
            {
                ShowMessage(string.Format(L.T("You can take at most {0} photos."), maxPhotos));
                return;
            }

            // Stores the full path so that a relative entry still names the same file later; the
            // entry and the message are then cleared for the next photo.
            photos.Add(new PhotoFile(Path.GetFullPath(path)));
            file.Text = null;
            message.IsVisible = false;
            UpdateCount();
        }

        private void Done()
        {
            // An empty Done acts as Cancel, so Finished never receives an empty list.
            if (photos.Count == 0)
            {
                Cancelled?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Hands over a copy, so later changes to the page's list don't reach the handler.
            Finished?.Invoke(this, new List<PhotoFile>(photos));
        }

        private void UpdateCount()
        {
            // Picks the singular or plural text by the number of photos.
            count.Text = Language.TranslateNumber(photos.Count, "1 photo", "{0} photos");
        }

        private void ShowMessage(string text)
        {
            message.Text = text;
            message.IsVisible = true;
        }
    }
}
