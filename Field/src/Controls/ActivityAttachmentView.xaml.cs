/*
 * Shows one activity file as a 100-unit tappable tile with a thumbnail, a loading spinner, and a
 * file-type icon and name for recognised file types. Whenever ActivityFile is assigned, SetUpUI
 * rebuilds the tile from it. The thumbnail's ImageLoading flag drives the spinner and hides the
 * label and icon while loading. A tap opens the file in a viewer chosen by its type.
 */
using Common.Controls;
using Common.Extensions;

using Field.Service;

using MR.Gestures;

using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityAttachmentView : Xamarin.Forms.ContentView
    {
        #region Properties

        public APP_ActivityFile ActivityFile
        {
            get { return (APP_ActivityFile)GetValue(ActivityFileProperty); }
            set { SetValue(ActivityFileProperty, value); }
        }

        public static readonly BindableProperty ActivityFileProperty = BindableProperty.Create("ActivityFile", typeof(APP_ActivityFile), typeof(Controls.Report.AttachmentView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        #endregion

        /// <summary>
        /// The UI stays empty until ActivityFile is assigned, for example by a binding;
        /// OnPropertyChanged then runs SetUpUI.
        /// </summary>
        public ActivityAttachmentView()
        {
            InitializeComponent();
            HeightRequest = WidthRequest = 100;
        }

        /// <summary>
        /// Adds a 10-unit bottom margin so tiles stacked vertically do not touch.
        /// </summary>
        public ActivityAttachmentView(APP_ActivityFile file)
        {
            InitializeComponent();
            ActivityFile = file;
            SetUpUI();
            Margin = new Thickness(0, 0, 0, 10);
            HeightRequest = WidthRequest = 100;
        }

        private void SetUpUI()
        {
            // The file type is taken from the URL rather than the file name. Both label and icon
            // setup are skipped when the class is Unknown.
            var type = Common.Utilities.FileUtilities.GetFileType(ActivityFile.URL);
            var @class = Common.Utilities.FileUtilities.GetFileClass(type);

            thumbnail.SourceUrl = ActivityFile.ThumbnailURL;
            thumbnail.DownsampleHeight = 100d;
            thumbnail.DownsampleToViewSize = true;

            // The name is shown only for a recognised class with a non-blank file name; otherwise
            // the label keeps whatever it had.
            if (@class != Common.Utilities.FileClass.Unknown && !string.IsNullOrWhiteSpace(ActivityFile.FileName))
            {
                label.Text = ActivityFile.FileName;

                // The label's visibility is bound to the thumbnail, not to this view's context, so
                // it reappears once loading finishes.
                label.SetBinding(IsVisibleProperty, "ImageLoading", BindingMode.Default, new Common.Converters.NegateBooleanConverter());
                label.BindingContext = thumbnail;
            }

            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "ImageLoading");
            indicator.BindingContext = thumbnail;

            if (@class != Common.Utilities.FileClass.Unknown)
            {
                fileTypeIcon.Source = Common.Utilities.FileUtilities.GetFileIcon(type);
                fileTypeIcon.SetBinding(IsVisibleProperty, "ImageLoading", BindingMode.Default, new Common.Converters.NegateBooleanConverter());
                fileTypeIcon.BindingContext = thumbnail;
                fileTypeIcon.IsVisible = true;
            }

            // The down and up commands give press feedback by dimming the grid to 0.6 opacity and
            // restoring it to 1.
            grid.DownCommand = new Common.Utilities.ClickCommand(() => grid.Opacity = 0.6);
            grid.UpCommand = new Common.Utilities.ClickCommand(() => grid.Opacity = 1);
            // The type is fixed when setup runs, but the URL is read again from ActivityFile on
            // each tap.
            grid.TappingCommand = new Common.Utilities.ClickCommand(async () =>
            {
                var url = ActivityFile.URL;
                switch (type)
                {
                    // Any type other than PDF, IMG or GIF is handed to the system launcher, with
                    // the URL first passed through HTTPSify.
                    default:
                        await Launcher.TryOpenAsync(new Uri(Common.Utilities.Utilities.HTTPSify(url)));
                        break;

                    case Common.Utilities.FileType.PDF:
                        await Navigation.PushModalAsyncFixed(new Common.Controls.ExtendedNavigationPage(Common.Views.PDFViewerPage.GetPage(url, ActivityFile.FileName)));
                        break;

                    case Common.Utilities.FileType.IMG:
                    case Common.Utilities.FileType.GIF:
                        // The gallery opens on a single item keyed by the same URL.
                        var page = new Common.Views.GalleryPage(url, new List<Common.ViewModels.GalleryItem>() { new Common.ViewModels.GalleryItem(url, ActivityFile.FileName) });
                        page.Closed += GalleryPage_CloseHandler;
                        await Navigation.PushModalAsyncFixed(page);
                        break;
                }
            });
        }

        /// <summary>
        /// The handler detaches itself before closing the modal, so the closed page no longer
        /// refers back to this view.
        /// </summary>
        private void GalleryPage_CloseHandler(object sender, EventArgs e)
        {
            var page = (Common.Views.GalleryPage)sender;
            page.Closed -= GalleryPage_CloseHandler;
            page.Navigation.PopModalAsyncFixed();
        }

        /// <summary>
        /// Runs on every change of the ActivityFile property, including changes made by bindings.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(ActivityFile):
                    SetUpUI();
                    break;
            }
        }
    }
}
