/*
 * Builds, in code, a details page for one file store file, bound to a FileInfoViewModel. It shows
 * a thumbnail, the file type, a button to open the download URL, a button to toggle offline
 * availability, and a list of name/value property rows. The view model's ShowData,
 * ShowActivityIndicator and ShowNoData flags switch between the details, a busy indicator and a
 * no-data message; the no-data message has a retry button bound to RefreshCommand. The property
 * rows are not bound. ShowProperties rebuilds them once at construction and again on every
 * InfoChanged event, marshalled to the main thread, and DisposePage ends that subscription.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.ModuleFileStore.ViewModels;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.Views
{
    /// <summary>
    /// The details of a file store file: thumbnail, properties (status, size, upload time,
    /// version, path, ...), opening it in the browser and keeping it on the device.
    /// </summary>
    public class FileInfoPage : ExtendedContentPage
    {
        private readonly FileInfoViewModel ViewModel;
        private readonly StackLayout PropertyRows;

        /// <summary> A known file; a modal page gets a close button. </summary>
        public FileInfoPage(APP_FileStoreFile file, bool modal = true) : this(new FileInfoViewModel(file), modal)
        {
        }

        /// <summary> A file known only by its upload ID, shown modally. </summary>
        public FileInfoPage(int uploadID) : this(new FileInfoViewModel(uploadID), true)
        {
        }

        /// <summary>
        /// Both public constructors end here. The view model's InfoChanged event holds a reference
        /// to this page until DisposePage removes the handler.
        /// </summary>
        private FileInfoPage(FileInfoViewModel viewModel, bool modal)
        {
            ViewModel = viewModel;
            SetViewModel(ViewModel);
            ViewModel.InfoChanged += ViewModel_InfoChanged;

            if (modal)
            {
                SetToolbarItems(new ExtendedToolbarItem
                {
                    Text = L.T("Close"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() => Navigation.PopModalAsyncFixed())
                });
            }

            var thumbnail = new Image { HeightRequest = 150, Aspect = Aspect.AspectFit };
            thumbnail.SetBinding(Image.SourceProperty, nameof(FileInfoViewModel.ThumbnailImageSource));

            var fileTypeLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            fileTypeLabel.SetBinding(Label.TextProperty, nameof(FileInfoViewModel.FileTypeName));
            fileTypeLabel.SetBinding(IsVisibleProperty, nameof(FileInfoViewModel.ShowFileTypeName));

            var updateLabel = new Label { TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center };
            updateLabel.SetBinding(Label.TextProperty, nameof(FileInfoViewModel.FilePropertyUpdateLabel));

            var openUrlButton = new Button();
            openUrlButton.SetBinding(Button.TextProperty, nameof(FileInfoViewModel.OpenUrlButtonText));
            openUrlButton.SetBinding(Button.ImageSourceProperty, nameof(FileInfoViewModel.OpenUrlButtonImage));
            openUrlButton.Clicked += OpenUrlButton_Clicked;

            var offlineButton = new Button();
            offlineButton.SetBinding(Button.TextProperty, nameof(FileInfoViewModel.OfflineButtonText));
            offlineButton.SetBinding(Button.ImageSourceProperty, nameof(FileInfoViewModel.OfflineButtonImage));
            offlineButton.SetBinding(IsEnabledProperty, nameof(FileInfoViewModel.OfflineButtonEnabled));
            // This only triggers the toggle. The button's text, image and enabled state then
            // follow the view model's bound properties.
            offlineButton.Clicked += (s, e) => ViewModel.ChangeAvailableForOffline();

            PropertyRows = new StackLayout { Spacing = 8 };

            var details = new StackLayout
            {
                Padding = new Thickness(15),
                Children = { thumbnail, fileTypeLabel, openUrlButton, offlineButton, updateLabel, PropertyRows }
            };
            // Only the details block is hidden while loading or when there is no data. The busy
            // indicator, no-data label and retry button sit above it in the same stack and show
            // instead.
            details.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowData));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ViewModelBase.ShowActivityIndicator));
            busyIndicator.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowActivityIndicator));

            var noDataLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            noDataLabel.SetBinding(Label.TextProperty, nameof(ViewModelBase.NoDataText));
            noDataLabel.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            var retryButton = new Button { Text = L.T("Try again") };
            retryButton.SetBinding(Button.CommandProperty, nameof(ViewModelBase.RefreshCommand));
            retryButton.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            Content = new ScrollView
            {
                Content = new StackLayout { Children = { busyIndicator, noDataLabel, retryButton, details } }
            };

            // Shows whatever the view model can already report. If GetProperties returns null, the
            // rows stay empty until the next InfoChanged.
            ShowProperties();
        }

        private void ViewModel_InfoChanged(object sender, EventArgs e)
        {
            // Raised after a load or an offline change, which may come from another thread.
            Device.BeginInvokeOnMainThread(ShowProperties);
        }

        private void ShowProperties()
        {
            // The rows are cleared first so each call replaces them rather than adding to them,
            // and a null result leaves the section empty.
            PropertyRows.Children.Clear();
            var properties = ViewModel.GetProperties();
            if (properties == null)
            {
                return;
            }

            foreach (var property in properties)
            {
                // Each value line holds an optional 16x16 icon, then a running spinner while the
                // property is marked busy, then the value text.
                var value = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
                if (property.ValueIcon != null)
                {
                    value.Children.Add(new Image { Source = property.ValueIcon, HeightRequest = 16, WidthRequest = 16 });
                }

                if (property.IsBusy)
                {
                    value.Children.Add(new ActivityIndicator { IsRunning = true, HeightRequest = 16, WidthRequest = 16 });
                }

                value.Children.Add(new Label { Text = property.Value });

                // Each property shows its name in gray directly above its value, with no spacing
                // between the two.
                PropertyRows.Children.Add(new StackLayout
                {
                    Spacing = 0,
                    Children = { new Label { Text = property.Name, TextColor = Color.Gray }, value }
                });
            }
        }

        private void OpenUrlButton_Clicked(object sender, EventArgs e)
        {
            // Nothing happens when the view model has no file or when the file's download URL is
            // blank.
            var url = ViewModel.File?.DownloadURL2;
            if (!string.IsNullOrWhiteSpace(url))
            {
                Device.OpenUri(new Uri(url));
            }
        }

        public override void DisposePage()
        {
            // The handler is removed before the base cleanup, so a later InfoChanged cannot
            // rebuild rows on a disposed page.
            ViewModel.InfoChanged -= ViewModel_InfoChanged;
            base.DisposePage();
        }
    }
}
