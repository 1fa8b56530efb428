/*
 * Shows a titled popup preview of one image or video loaded from a URL, sized as a square that
 * fits the shorter screen side. The constructor normalizes the URL and picks which of the two
 * views to fill by file class; sources of any other class fill neither. A tap or swipe on the grid
 * closes the popup. When the popup disappears, it releases the cached images under its public tag.
 */
using System;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Field.Controls;
using Field.Utilities;
using Field.Views.Popups;
using MR.Gestures;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace Field.ModuleFreeBIM.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeDetailPopupPage : PopupPage
    {
        public static readonly string  DisposeUpgradeImage = "dispose_upgrade_image_tag";

        public UpgradeDetailPopupPage(string source, string title)
        {
            InitializeComponent();

            var screenSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions();
            // The square side comes from the shorter screen edge. For example, a 1080x1920 screen
            // gives 1080, and a tablet then scales it to 864.
            var maxDimension = Math.Min(screenSize.Width, screenSize.Height);
            if (Device.Idiom == TargetIdiom.Tablet) maxDimension *= 0.8;

            this.TitleLabel.Text = title;
            this.Video.WidthRequest = maxDimension;
            this.Video.HeightRequest = maxDimension;

            this.Image.WidthRequest = maxDimension;
            this.Image.HeightRequest = maxDimension;

            // Spaces are percent-encoded before the HTTPS conversion and file-class detection, so
            // the string can be passed to VideoSource.FromUri as a URI.
            source = source.Replace(" ", "%20");
            source = Common.Utilities.Utilities.HTTPSify(source);
            var sourceType = FileUtilities.GetFileClass(source);

            switch (sourceType)
            {
                case FileClass.Image:
                    this.Image.SourceUrl = source;
                    this.Image.IsVisible = true;
                    break;
                case FileClass.Video:
                    this.Video.Source = VideoSource.FromUri(source);
                    this.Video.IsVisible = true;
                    break;
            }
        }


        private void Grid_OnTapped(object sender, TapEventArgs e)
        {
            this.Navigation.PopPopupAsyncFixed(true);
        }

        private void Grid_OnSwiped(object sender, SwipeEventArgs e)
        {
            this.Navigation.PopPopupAsyncFixed(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs after the base handler and frees every cached image registered under
            // DisposeUpgradeImage.
            CachedImage.DisposeImagesWithTag(DisposeUpgradeImage);
        }
    }
}
