/*
 * Builds a picture viewer over a GalleryViewModel. The view model owns the list and the shown
 * item, and the page binds its position label, subtitle and Previous and Next buttons to it.
 * Whenever the view model reports a new CurrentItem, ShowCurrent reloads the image and chooses a
 * web or file source from the path. A close or back toolbar item and the hardware back button both
 * raise Closed; extra toolbar items follow it with the page as their parameter. The modal style
 * draws light text on black.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// Shows pictures one at a time, with their position and subtitle, and steps between them.
    /// The close (or back) button raises Closed; the caller takes the page away. The toolbar items
    /// given get the page as their command parameter.
    /// </summary>
    public class GalleryPage : ExtendedContentPage
    {
        private readonly GalleryViewModel viewModel;
        private readonly Image image;

        /// <summary>
        /// Raised when the user closes the gallery.
        /// </summary>
        public event EventHandler Closed;

        public GalleryPage(string currentFilePath, List<GalleryItem> items, List<ToolbarItem> toolbarItems = null, PageStyle pageStyle = PageStyle.Default, CloseStyle closeStyle = CloseStyle.Close)
        {
            viewModel = new GalleryViewModel(currentFilePath, items);
            // Listens for CurrentItem changes, because the image itself isn't bound; this handler
            // is the only thing that reloads the image after construction.
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(GalleryViewModel.CurrentItem))
                {
                    ShowCurrent();
                }
            };
            SetViewModel(viewModel);

            var closeText = closeStyle == CloseStyle.Back ? L.T("Back") : L.T("Close");
            ToolbarItems.Add(new ExtendedToolbarItem { Text = closeText, Priority = -1, Order = ToolbarItemOrder.Primary, Command = new ClickCommand(() => Closed?.Invoke(this, EventArgs.Empty)) });
            // A null list adds nothing; each caller item receives this page as its command
            // parameter, so its command can read CurrentItem or call RemoveItem.
            foreach (var item in toolbarItems ?? new List<ToolbarItem>())
            {
                item.CommandParameter = this;
                ToolbarItems.Add(item);
            }

            var textColor = pageStyle == PageStyle.Modal ? Color.White : Color.Default;
            BackgroundColor = pageStyle == PageStyle.Modal ? Color.Black : Color.White;
            image = new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };
            var position = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = textColor };
            position.SetBinding(Label.TextProperty, nameof(GalleryViewModel.PositionText));
            var subtitle = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = textColor, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            // A path binding through CurrentItem, so the subtitle follows the shown item and is
            // blank when none is shown.
            subtitle.SetBinding(Label.TextProperty, nameof(GalleryViewModel.CurrentItem) + "." + nameof(GalleryItem.SubTitle));
            var previous = new Button { Text = L.T("Previous"), Command = new ClickCommand(viewModel.ShowPrevious) };
            // Enabled states follow CanGoBack and CanGoForward, which the view model announces
            // again on each item change.
            previous.SetBinding(IsEnabledProperty, nameof(GalleryViewModel.CanGoBack));
            var next = new Button { Text = L.T("Next"), Command = new ClickCommand(viewModel.ShowNext) };
            next.SetBinding(IsEnabledProperty, nameof(GalleryViewModel.CanGoForward));

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    image,
                    position,
                    subtitle,
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { previous, next } }
                }
            };
            // Shows the first item directly, because the view model set it in its own constructor,
            // before the PropertyChanged handler was attached.
            ShowCurrent();
        }

        /// <summary>
        /// The picture shown.
        /// </summary>
        public GalleryItem CurrentItem => viewModel.CurrentItem;

        /// <summary>
        /// Takes the picture out of the gallery.
        /// </summary>
        public void RemoveItem(GalleryItem item)
        {
            viewModel.RemoveItem(item);
        }

        protected override bool OnBackButtonPressed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
            // True keeps the platform from navigating back itself; the Closed handler decides what
            // happens.
            return true;
        }

        private void ShowCurrent()
        {
            var path = viewModel.CurrentItem?.FilePath;
            // An empty path clears the image; an absolute http or https path loads from the web;
            // anything else, including other URI schemes, is read as a file.
            if (string.IsNullOrEmpty(path))
            {
                image.Source = null;
            }
            else if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                image.Source = ImageSource.FromUri(uri);
            }
            else
            {
                image.Source = ImageSource.FromFile(path);
            }
        }
    }
}
