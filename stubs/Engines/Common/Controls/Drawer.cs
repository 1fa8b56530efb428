// Stand-in for the AR view's element drawer (a sliding panel over the camera view; part of the AR
// stand-in): shows the picked element's name with its buttons — title, info, hide (peel), the
// primary action and an optional asset button — and slides out of view when hidden.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class Drawer : ContentView
    {
        /// <summary>
        /// How far down the drawer sits while hidden.
        /// </summary>
        const double HiddenOffset = 100000;

        readonly Button titleButton = new Button();
        readonly Button infoButton = new Button { Text = "Info" };
        readonly Button peelButton = new Button { Text = "Hide element" };
        readonly Button primaryButton = new Button();
        readonly Button assetButton = new Button { IsVisible = false };
        readonly Image folderImage = new Image { Source = "Folder.png", IsVisible = false, WidthRequest = 24, HeightRequest = 24 };
        readonly StackLayout layout;
        string assetButtonImage;

        /// <summary>
        /// Raised when the drawer is hidden.
        /// </summary>
        public event EventHandler Hidden;

        public Drawer()
        {
            layout = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { titleButton, folderImage, infoButton } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { peelButton, assetButton, primaryButton } }
                }
            };
            Content = layout;
            IsVisible = false;
        }

        public ICommand PrimaryButtonCommand { get => primaryButton.Command; set => primaryButton.Command = value; }
        public ICommand PeelButtonCommand { get => peelButton.Command; set => peelButton.Command = value; }
        public ICommand TitleButtonCommand { get => titleButton.Command; set => titleButton.Command = value; }
        public ICommand InfoButtonCommand { get => infoButton.Command; set => infoButton.Command = value; }
        public bool PrimaryButtonEnabled { get => primaryButton.IsEnabled; set => primaryButton.IsEnabled = value; }
        public string PrimaryButtonTitle { get => primaryButton.Text; set => primaryButton.Text = value; }
        public string AssetButtonImage { get => assetButtonImage; set { assetButtonImage = value; assetButton.ImageSource = value; } }
        public bool AssetButtonVisible { get => assetButton.IsVisible; set => assetButton.IsVisible = value; }
        public bool FolderImageIsVisible { get => folderImage.IsVisible; set => folderImage.IsVisible = value; }

        /// <summary>
        /// The element's name, shown on the title button.
        /// </summary>
        public string Title { get => titleButton.Text; set => titleButton.Text = value; }

        /// <summary>
        /// Room kept free below the buttons, such as the screen's safe area.
        /// </summary>
        public double BottomPadding
        {
            get => layout.Padding.Bottom;
            set => layout.Padding = new Thickness(layout.Padding.Left, layout.Padding.Top, layout.Padding.Right, 10 + value);
        }

        public void Show(string title)
        {
            Title = title;
            TranslationY = 0;
            IsVisible = true;
        }

        public void Hide()
        {
            if (!IsVisible)
                return;
            IsVisible = false;
            TranslationY = HiddenOffset;
            Hidden?.Invoke(this, EventArgs.Empty);
        }
    }
}
