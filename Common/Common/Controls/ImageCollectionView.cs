/*
 * Lays out a list of image items as a three-column grid of fixed-height tiles inside a vertical
 * scroll view, with a centred footer label under the grid. Setting Items moves the change
 * subscription from the old collection to the new one and rebuilds. Any later change notification
 * from an observable collection rebuilds the whole grid again. Build is the only place tiles are
 * made, so the grid always mirrors the current Items. Dispose detaches from the current collection
 * and empties the grid.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A scrolling grid of image thumbnails with a footer text. A tap on a thumbnail runs
    /// ItemTappedCommand with its ImageCollectionItem.
    /// </summary>
    public class ImageCollectionView : ContentView, IDisposable
    {
        /// <summary>
        /// The callback gets both the old and the new collection so the change subscription can be
        /// moved from one to the other.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(ImageCollectionView), null,
                propertyChanged: (b, o, n) => ((ImageCollectionView)b).OnItemsChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty FooterTextProperty =
            BindableProperty.Create(nameof(FooterText), typeof(string), typeof(ImageCollectionView), null,
                propertyChanged: (b, o, n) => ((ImageCollectionView)b).Footer.Text = (string)n);

        public static readonly BindableProperty ScrollViewPaddingProperty =
            BindableProperty.Create(nameof(ScrollViewPadding), typeof(Thickness), typeof(ImageCollectionView), default(Thickness),
                propertyChanged: (b, o, n) => ((ImageCollectionView)b).Scroller.Padding = (Thickness)n);

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set => SetValue(FooterTextProperty, value);
        }

        public Thickness ScrollViewPadding
        {
            get => (Thickness)GetValue(ScrollViewPaddingProperty);
            set => SetValue(ScrollViewPaddingProperty, value);
        }

        public ICommand ItemTappedCommand { get; set; }
        public ICommand ItemLongPressedCommand { get; set; }

        /// <summary>
        /// Build derives each tile's column and row from this count, and the constructor makes this
        /// many grid columns.
        /// </summary>
        const int Columns = 3;
        readonly Grid ImageGrid = new Grid { ColumnSpacing = 2, RowSpacing = 2 };
        readonly Label Footer = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray, Margin = new Thickness(10) };
        readonly ScrollView Scroller;

        public ImageCollectionView()
        {
            // One star column per position, so the tiles share the width evenly.
            for (int i = 0; i < Columns; i++)
                ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Scroller = new ScrollView { Content = new StackLayout { Spacing = 0, Children = { ImageGrid, Footer } } };
            Content = Scroller;
        }

        /// <summary>
        /// Stops following the items and lets go of the thumbnails.
        /// </summary>
        public void Dispose()
        {
            // Only the collection now in Items is detached here, because OnItemsChanged already
            // detached any earlier one.
            if (Items is INotifyCollectionChanged observable)
                observable.CollectionChanged -= Items_CollectionChanged;
            ImageGrid.Children.Clear();
        }

        void OnItemsChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unsubscribing first means a replaced collection no longer rebuilds this view, and
            // only one handler stays attached.
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= Items_CollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += Items_CollectionChanged;
            Build();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, whether add, remove, move or reset, rebuilds all tiles from
            // scratch.
            Build();
        }

        void Build()
        {
            // Clearing both children and row definitions makes each Build a full replacement, so
            // repeated calls never stack rows.
            ImageGrid.Children.Clear();
            ImageGrid.RowDefinitions.Clear();

            int index = 0;
            // A null Items is iterated as an empty array and leaves an empty grid.
            foreach (var entry in Items ?? new object[0])
            {
                // Entries that are not ImageCollectionItem are skipped without taking a position,
                // so numbering and placement count only image items.
                if (!(entry is ImageCollectionItem item))
                    continue;

                var image = new CachedImage(item.ImageUrl, true) { Aspect = Aspect.AspectFill, HeightRequest = 110 };
                var caption = new Label { Text = $"#{index + 1}", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Color.White, VerticalOptions = LayoutOptions.End, Margin = new Thickness(4) };
                var tile = new Grid { Children = { image, caption } };
                // ItemTappedCommand is read when the tile is tapped, so it may be set after the
                // grid is built, and a null command makes the tap do nothing.
                tile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ItemTappedCommand?.Execute(item)) });

                // A new row starts at index 0, 3, 6 and so on, so five items make two rows.
                if (index % Columns == 0)
                    ImageGrid.RowDefinitions.Add(new RowDefinition { Height = 110 });
                // The column is index modulo three and the row is index divided by three: index 4
                // goes to column 1, row 1, captioned "#5".
                ImageGrid.Children.Add(tile, index % Columns, index / Columns);
                index++;
            }
        }
    }
}
