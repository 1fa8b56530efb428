/*
 * Shows a signature pad, as a centered popup on tablets or a full-screen modal otherwise, and
 * reports the outcome through the Saved or Cancelled events. The constructor binds a
 * SignatureViewModel and wires Save to the editable image's cropped save. When that image raises
 * PhotosSaved, the temporary edited and thumbnail files are copied over the stored paths and Saved
 * is raised with a SaveResult. The static helpers build, push and pop the page: building and
 * popping depend on the device idiom, while pushing depends on the page's type.
 */
using System;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.Views
{
	public partial class SignaturePage : PopupFrame
    {
        public SignatureViewModel ViewModel;

        public class SaveResult
        {
            public string Name { get; set; }
            public Common.Models.PhotoFile Data { get; set; }
            public bool SignatureChanged{ get;set; }

            /// <summary>
            /// Data holds a clone of the photo. When the signature was not changed, FileBytes is
            /// set to null on that clone, so receivers only get image bytes after the user has
            /// drawn.
            /// </summary>
            public SaveResult(string name, Common.Models.PhotoFile data, bool signatureChanged)
            {
                var dataClone = data.Clone(false);

                // Don't want to send back the bytes if the file hasn't been changed by the user
                if (!signatureChanged)
                {
                    dataClone.FileBytes = null;
                }

                Name = name;
                Data = dataClone;
                SignatureChanged = signatureChanged;
            }
        }

        public event EventHandler<SaveResult> Saved;
        public event EventHandler Cancelled;

        public SignaturePage(string name, string existingSignatureImage, bool isReadOnly)
        {
            ViewModel = new SignatureViewModel(name, existingSignatureImage, isReadOnly);
            BindingContext = ViewModel;
            InitializeComponent();

            // Save does not raise Saved itself. It starts the cropped save, and the PhotosSaved
            // handler wired below finishes the flow.
            SaveButton.ButtonCommand = new ClickCommand(SignEditableImage.OnSaveSignatureCropped);
            CancelButton.ButtonCommand = new ClickCommand(() => Cancelled?.Invoke(this, EventArgs.Empty));
            ClearButton.ButtonCommand = new ClickCommand(Clear);
            SignEditableImage.PhotosSaved += OnPhotosSaved;

            // This runs after InitializeComponent, so the bound controls already exist when the
            // view model refreshes the UI.
            ViewModel.UpdateUI();
            SetupPresentation();
        }

        public static void PopSignaturePage(INavigation navigation)
        {
            // Tablets are shown as popups, so they are closed from the popup stack; all other
            // devices close the modal.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                navigation.PopPopupAsyncFixed();
            }
            else
            {
                navigation.PopModalAsyncFixed();
            }
        }

        public static void PushSignaturePage(INavigation navigation, Page page)
        {
            // Pages of the popup plugin's type go onto the popup stack; any other page is pushed
            // as a modal.
            if (page is Rg.Plugins.Popup.Pages.PopupPage)
            {
                navigation.PushPopupAsyncFixed(page as Rg.Plugins.Popup.Pages.PopupPage);
            }
            else
            {
                navigation.PushModalAsyncFixed(page);
            }
        }

        public static Page GetSignaturePage
            (string name, string existingSignatureImage, bool isReadOnly, Action<SaveResult> saved, Action cancelled)
        {
            // The existing image address is passed through HTTPSify before either page type is
            // built.
            existingSignatureImage = Common.Utilities.Utilities.HTTPSify(existingSignatureImage);
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                return new SignaturePagePopup
                    (name, existingSignatureImage, isReadOnly, saved, cancelled);
            }
            else
            {
                return new SignaturePageModal
                    (name, existingSignatureImage, isReadOnly, saved, cancelled);
            }
        }

        void OnPhotosSaved(object sender, EventArgs e)
        {
            // Reload the full size signature from disk instead of a cached bitmap.
            ViewModel.SignaturePhoto.LoadedBitmap = null;

            // Resetting the signature's edited status.
            ViewModel.SignaturePhoto.IsEdited = false;
            // The copies overwrite the stored edited image and thumbnail with the temporary files.
            // They run before Saved is raised, so receivers see the updated files.
            DependencyServiceFactory.FileSystem.CopyFile(ViewModel.SignaturePhoto.EditedImagePathTemp, ViewModel.SignaturePhoto.EditedImagePath, true);
            DependencyServiceFactory.FileSystem.CopyFile(ViewModel.SignaturePhoto.ThumbnailImagePathTemp, ViewModel.SignaturePhoto.ThumbnailPath, true);

            // SignatureChanged is taken from IsSigning, so a page closed without drawing returns a
            // result with no bytes.
            Saved?.Invoke(this, new SaveResult
                (ViewModel.Name, ViewModel.SignaturePhoto, ViewModel.IsSigning));
        }

        void Clear()
        {
            ViewModel.Clear();
        }

        void SetupPresentation()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                VerticalOptions = HorizontalOptions = LayoutOptions.Center;
                Margin = new Thickness(ViewModel.HorizontalMargin, 0);
                CornerRadius = 5;
            }
            else
            {
                // Signature takes up the full screen so for a more visual
                // effect we hide the border
                VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
                Margin = new Thickness(0, 0);
                CornerRadius = 0;
                BackgroundColor = Color.Transparent;
            }

            // The requested size comes from the view model whatever the idiom. On phones it sits
            // alongside the fill layout options.
            Size viewSize = ViewModel.GetViewSize();

            HeightRequest = viewSize.Height;
            WidthRequest = viewSize.Width;
        }
    }
}
