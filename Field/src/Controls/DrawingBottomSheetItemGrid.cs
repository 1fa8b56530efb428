/*
 * Lays out one bottom-sheet row as a five-column, three-row grid driven by plain properties rather
 * than bindings: each setter stores its value in a backing field and pushes it straight into a
 * child control. Values that depend on each other, the icon against the thumbnail and the four
 * counts, are recomputed from the backing fields on every set, so properties may be assigned in
 * any order. The whole row carries one tap recognizer whose command is ItemClickCommand, while the
 * extra button keeps its own command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common.Controls;
using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// One row of a drawing's bottom sheet: a colour mark, an icon or thumbnail, title and detail,
    /// the linked item counts of a room or zone, and an optional extra button.
    /// </summary>
    public class DrawingBottomSheetItemGrid : Grid
    {
        /// <summary>
        /// The DisposeTag of every thumbnail in these rows, so the sheet can free them together.
        /// </summary>
        public static readonly string DisposeCalloutImages = "dispose_callout_images_tag";

        /// <summary>
        /// Four units wide even when clear, so its column keeps its width and rows without a tint
        /// still line up with tinted ones.
        /// </summary>
        private readonly BoxView ColorMark = new BoxView { WidthRequest = 4, VerticalOptions = LayoutOptions.Fill, Color = Color.Transparent };
        private readonly Image IconImage = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        private readonly CachedImage ThumbnailImage = new CachedImage { WidthRequest = 48, HeightRequest = 48, VerticalOptions = LayoutOptions.Center, IsVisible = false, DisposeTag = DisposeCalloutImages };
        private readonly Label TitleLabel = new Label { FontSize = 16, LineBreakMode = LineBreakMode.TailTruncation, TextColor = Color.Black };
        private readonly Label DetailLabel = new Label { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation, TextColor = Color.Gray, IsVisible = false };
        private readonly Label CountsLabel = new Label { FontSize = 13, TextColor = Color.Gray, IsVisible = false };
        private readonly Image DetailIconImage = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        private readonly Button MoreButton = new Button { WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        private readonly TapGestureRecognizer Tap = new TapGestureRecognizer();

        /// <summary>
        /// The backing fields hold the last values set; UpdateImages and UpdateCounts read them
        /// whenever a related property changes.
        /// </summary>
        private string _Title;
        private string _Detail;
        private string _Icon;
        private string _Thumbnail;
        private string _DetailIcon;
        private string _MoreButtonIcon;
        private Color _TintColor = Color.Default;
        private Color _MoreButtonIconTintColor = Color.Default;
        private ICommand _MoreButtonCommand;
        private int? _TasksCount;
        private int? _FormsCount;
        private int? _FilesCount;
        private int? _RoomPropertiesCount;

        public string Title { get => _Title; set { _Title = value; TitleLabel.Text = value; } }
        /// <summary>
        /// An empty or null detail hides its label, so the row shows only the title and the counts.
        /// </summary>
        public string Detail { get => _Detail; set { _Detail = value; DetailLabel.Text = value; DetailLabel.IsVisible = !string.IsNullOrEmpty(value); } }
        /// <summary>
        /// Icon and Thumbnail both call UpdateImages, so whichever is set last, the visibility
        /// reflects both values.
        /// </summary>
        public string Icon { get => _Icon; set { _Icon = value; IconImage.Source = value; UpdateImages(); } }
        public string Thumbnail { get => _Thumbnail; set { _Thumbnail = value; ThumbnailImage.SourceUrl = value; UpdateImages(); } }
        public string DetailIcon { get => _DetailIcon; set { _DetailIcon = value; DetailIconImage.Source = value; DetailIconImage.IsVisible = !string.IsNullOrEmpty(value); } }
        /// <summary>
        /// Color.Default means no tint and is shown as a transparent mark, so the strip keeps its
        /// place without drawing.
        /// </summary>
        public Color TintColor { get => _TintColor; set { _TintColor = value; ColorMark.Color = value == Color.Default ? Color.Transparent : value; } }

        /// <summary>
        /// There is no backing field: the command lives on the row's tap recognizer, so getting it
        /// reads back what the recognizer holds.
        /// </summary>
        public ICommand ItemClickCommand { get => Tap.Command; set => Tap.Command = value; }

        public string MoreButtonIcon { get => _MoreButtonIcon; set { _MoreButtonIcon = value; MoreButton.ImageSource = value; } }
        public Color MoreButtonIconTintColor { get => _MoreButtonIconTintColor; set { _MoreButtonIconTintColor = value; MoreButton.TextColor = value; } }
        /// <summary>
        /// The extra button is shown only while it has a command.
        /// </summary>
        public ICommand MoreButtonCommand { get => _MoreButtonCommand; set { _MoreButtonCommand = value; MoreButton.Command = value; MoreButton.IsVisible = value != null; } }

        /// <summary>
        /// The counts stay hidden until the server has answered for this row.
        /// </summary>
        public int? TasksCount { get => _TasksCount; set { _TasksCount = value; UpdateCounts(); } }
        public int? FormsCount { get => _FormsCount; set { _FormsCount = value; UpdateCounts(); } }
        public int? FilesCount { get => _FilesCount; set { _FilesCount = value; UpdateCounts(); } }
        public int? RoomPropertiesCount { get => _RoomPropertiesCount; set { _RoomPropertiesCount = value; UpdateCounts(); } }

        public DrawingBottomSheetItemGrid()
        {
            Padding = new Thickness(12, 8, 4, 8);
            ColumnSpacing = 10;
            RowSpacing = 2;
            BackgroundColor = Color.White;
            // The columns are colour mark, icon or thumbnail, text, detail icon and extra button;
            // text is the only Star column and takes the spare width.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The rows are title, detail and counts; the side elements span all three.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Children.Add(ColorMark, 0, 0);
            SetRowSpan(ColorMark, 3);
            // Icon and thumbnail share one inner grid cell, stacked, and UpdateImages keeps at
            // most one of them visible.
            var images = new Grid { Children = { IconImage, ThumbnailImage } };
            Children.Add(images, 1, 0);
            SetRowSpan(images, 3);
            Children.Add(TitleLabel, 2, 0);
            Children.Add(DetailLabel, 2, 1);
            Children.Add(CountsLabel, 2, 2);
            Children.Add(DetailIconImage, 3, 0);
            SetRowSpan(DetailIconImage, 3);
            Children.Add(MoreButton, 4, 0);
            SetRowSpan(MoreButton, 3);

            // The recognizer is on the whole grid, so a tap anywhere on the row runs
            // ItemClickCommand.
            GestureRecognizers.Add(Tap);
        }

        /// <summary>
        /// A thumbnail, when there is one, takes the icon's place.
        /// </summary>
        private void UpdateImages()
        {
            ThumbnailImage.IsVisible = !string.IsNullOrEmpty(_Thumbnail);
            // With both Icon and Thumbnail set, only the thumbnail shows; with neither, both are
            // hidden and the image column shows nothing.
            IconImage.IsVisible = !ThumbnailImage.IsVisible && !string.IsNullOrEmpty(_Icon);
        }

        private void UpdateCounts()
        {
            // Builds the counts line from the four nullable counts in a fixed order: tasks,
            // checklists, files, properties.
            var parts = new List<string>();
            // Only null leaves a count out; a count of 0 still adds its text.
            if (_TasksCount.HasValue)
                parts.Add(Common.Utilities.Language.TranslateNumber(_TasksCount.Value, "1 task", "{0} tasks"));
            if (_FormsCount.HasValue)
                parts.Add(Common.Utilities.Language.TranslateNumber(_FormsCount.Value, "1 checklist", "{0} checklists"));
            if (_FilesCount.HasValue)
                parts.Add(Common.Utilities.Language.TranslateNumber(_FilesCount.Value, "1 file", "{0} files"));
            if (_RoomPropertiesCount.HasValue)
                parts.Add(Common.Utilities.Language.TranslateNumber(_RoomPropertiesCount.Value, "1 property", "{0} properties"));

            // Parts are joined by a middle dot. With TasksCount 1, FilesCount 3 and the other two
            // null, the label holds the text for 1 task, then the text for 3 files, separated by '
            // · '.
            CountsLabel.Text = string.Join(" · ", parts);
            // With all four counts null, the text is empty and the label is hidden.
            CountsLabel.IsVisible = parts.Count > 0;
        }
    }
}
