/*
 * Previews one 360 photo with the local time it was taken. The user can keep it, take it again
 * through the Photo360Manager, or close the modal. The photo field holds the one shown and changes
 * on each successful retake, so Use photo reports the latest photo together with the object given
 * at construction. Cancel pops the modal itself, while the confirm path leaves closing to the
 * caller.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Field.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// Shows a 360 photo just taken, to keep it (ConfirmClicked), take it again, or cancel. The
    /// caller closes the page after ConfirmClicked.
    /// </summary>
    public class Photo360PreviewPage : ExtendedContentPage
    {
        private readonly Photo360Manager manager;
        private readonly object dataObject;
        private readonly Image image;
        private readonly Label taken;
        private Photo360 photo;

        public event EventHandler<Photo360PreviewPageResult> ConfirmClicked;

        public Photo360PreviewPage(Photo360Manager manager, Photo360 photo, object dataObject)
        {
            this.manager = manager;
            this.dataObject = dataObject;
            Title = L.T("360 photo");
            image = new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };
            taken = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray };
            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    image,
                    taken,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Button { Text = L.T("Cancel"), Command = new ClickCommand(() => Navigation.PopModalAsyncFixed()) },
                            new Button { Text = L.T("Retake"), Command = new ClickCommand(Retake) },
                            new Button { Text = L.T("Use photo"), Command = new ClickCommand(() => ConfirmClicked?.Invoke(this, new Photo360PreviewPageResult(this.photo, this.dataObject))) }
                        }
                    }
                }
            };
            Show(photo);
        }

        private async void Retake()
        {
            // A null result leaves the shown photo unchanged.
            var retaken = await manager.TakePicture();
            if (retaken != null)
            {
                Show(retaken);
            }
        }

        private void Show(Photo360 shown)
        {
            photo = shown;
            // A null photo clears both the image and the date; a photo without an image path
            // clears only the image.
            image.Source = shown?.ImageFilePath == null ? null : ImageSource.FromFile(shown.ImageFilePath);
            // CreatedUTC is converted to the device's local time before formatting.
            taken.Text = shown == null ? null : CalbedexUtil.FormatDate(shown.CreatedUTC.ToLocalTime(), true);
        }
    }
}
