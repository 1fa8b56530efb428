using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Controls;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// The bubble shown over the 3D view for a tapped element: its name with an info icon, a
    /// folder mark when the element has files, and a row with the primary button and the small
    /// buttons added through Add. It starts where it is put and ComputeSize places it by the tap.
    /// </summary>
    public class DrawingCallout : ContentView
    {
        /// <summary>
        /// The room kept around the frame; callers may shift it before the callout is placed.
        /// </summary>
        public Thickness FrameMargin = new Thickness(10);

        /// <summary>
        /// When set, the title row keeps its height while the title is still empty, so the bubble
        /// does not grow once the name arrives.
        /// </summary>
        public bool UsePhantomLabel { get => _UsePhantomLabel; set { _UsePhantomLabel = value; UpdateTitle(); } }

        public string PrimaryButtonText { get => PrimaryButton.Title; set => PrimaryButton.Title = value; }
        public string PrimaryButtonIcon { get => PrimaryButtonIconName; set { PrimaryButtonIconName = value; PrimaryButton.Image = value; } }
        public ICommand PrimaryButtonCommand { get => PrimaryButton.ButtonCommand; set => PrimaryButton.ButtonCommand = value; }
        public bool ShowPrimaryButton { get => PrimaryButton.IsVisible; set => PrimaryButton.IsVisible = value; }

        public string TitleText { get => TitleLabel.Text; set { TitleLabel.Text = value; UpdateTitle(); } }
        public string TitleIcon { get => TitleIconName; set { TitleIconName = value; TitleIconImage.Source = value; TitleIconImage.IsVisible = !string.IsNullOrEmpty(value); } }
        public ICommand TitleCommand { get => TitleTap.Command; set => TitleTap.Command = value; }
        public ICommand TitleIconCommand { get => TitleIconTap.Command; set => TitleIconTap.Command = value; }
        public bool FolderImageIsVisible { get => FolderImage.IsVisible; set => FolderImage.IsVisible = value; }

        private readonly Frame CalloutFrame;
        private readonly Label TitleLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center };
        private readonly Image TitleIconImage = new Image { WidthRequest = 22, HeightRequest = 22, IsVisible = false, VerticalOptions = LayoutOptions.Center };
        private readonly Image FolderImage = new Image { Source = "FileStoreFolder.png", WidthRequest = 22, HeightRequest = 22, IsVisible = false, VerticalOptions = LayoutOptions.Center };
        private readonly StackLayout TitleRow;
        private readonly Grid ButtonGrid = new Grid { ColumnSpacing = 8 };
        private readonly PrimaryFrameButton PrimaryButton = new PrimaryFrameButton { HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false };
        private readonly TapGestureRecognizer TitleTap = new TapGestureRecognizer();
        private readonly TapGestureRecognizer TitleIconTap = new TapGestureRecognizer();
        private readonly List<DrawingCalloutButton> Buttons = new List<DrawingCalloutButton>();
        private string PrimaryButtonIconName;
        private string TitleIconName;
        private bool _UsePhantomLabel;

        public DrawingCallout()
        {
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;

            TitleLabel.GestureRecognizers.Add(TitleTap);
            TitleIconImage.GestureRecognizers.Add(TitleIconTap);
            TitleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 6,
                Children = { TitleLabel, TitleIconImage, FolderImage }
            };

            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ButtonGrid.Children.Add(PrimaryButton, 0, 0);

            CalloutFrame = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 8,
                HasShadow = true,
                Padding = new Thickness(12, 10),
                Content = new StackLayout { Spacing = 10, Children = { TitleRow, ButtonGrid } }
            };
            Content = CalloutFrame;
            UpdateTitle();
        }

        /// <summary>
        /// Adds a small button to the right of the primary button; Command wins over Click.
        /// </summary>
        public void Add(DrawingCalloutButton button)
        {
            Buttons.Add(button);
            var view = new SecondaryFrameButton
            {
                Image = button.Image,
                ButtonCommand = button.Command ?? new ClickCommand(() => button.Click?.Invoke()),
                VerticalOptions = LayoutOptions.Center
            };
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ButtonGrid.Children.Add(view, ButtonGrid.ColumnDefinitions.Count - 1, 0);
        }

        /// <summary>
        /// Sizes the bubble for a container of width by height and places it over the point
        /// (x, y): above it when there is room, otherwise below, and always inside FrameMargin.
        /// </summary>
        public void ComputeSize(int width, int height, int x, int y, bool animate)
        {
            var calloutWidth = Math.Max(0, Math.Min(320, width - FrameMargin.HorizontalThickness));
            WidthRequest = calloutWidth;
            var calloutHeight = Measure(calloutWidth, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;

            var left = Math.Max(FrameMargin.Left, Math.Min(x - calloutWidth / 2, width - FrameMargin.Right - calloutWidth));
            const int spotGap = 16;
            var top = y - spotGap - calloutHeight;
            if (top < FrameMargin.Top)
                top = Math.Min(y + spotGap, height - FrameMargin.Bottom - calloutHeight);

            TranslationX = left;
            TranslationY = Math.Max(FrameMargin.Top, top);

            IsVisible = true;
            if (animate)
            {
                Opacity = 0;
                this.FadeTo(1, 150);
            }
        }

        /// <summary>
        /// Hides the callout and lets go of its buttons' handlers.
        /// </summary>
        public void Close()
        {
            IsVisible = false;
            Buttons.Clear();
            PrimaryButton.ButtonCommand = null;
            TitleTap.Command = null;
            TitleIconTap.Command = null;
        }

        private void UpdateTitle()
        {
            var hasTitle = !string.IsNullOrEmpty(TitleLabel.Text);
            TitleLabel.IsVisible = hasTitle || UsePhantomLabel;
            TitleLabel.MinimumHeightRequest = UsePhantomLabel ? 22 : -1;
        }
    }
}
