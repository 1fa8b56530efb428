/*
 * Provides a list cell with an optional icon, a truncating title and an optional "more" button,
 * laid out in a three-column grid. SetupUI builds the child views once in the constructor. After
 * that, changes to the four bindable properties reach the children only through OnPropertyChanged,
 * which matches them by property name. Tapping the more button raises MoreClicked with the cell's
 * binding context.
 */
using System;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;
using Field.ViewModels.Popups;

namespace Field.Controls
{
    public class QuickFieldCell : ViewCell
    {
        #region Fields

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof (string), typeof (QuickFieldCell));

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create("Icon", typeof (ImageSource), typeof (QuickFieldCell));

        /// <summary>
        /// Defaults to black; it is only pushed to the icon when the property actually changes.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create("TintColor", typeof (Xamarin.Forms.Color), typeof (QuickFieldCell),
                Xamarin.Forms.Color.Black);

        /// <summary>
        /// Defaults to false, so the more button stays hidden unless a binding or caller sets it to
        /// true.
        /// </summary>
        public static readonly BindableProperty HasMoreButtonProperty =
            BindableProperty.Create("HasMoreButton", typeof (Boolean), typeof (QuickFieldCell), false);

        private Grid MainGrid;
        private Image IconImage;
        private Label TitleLabel;
        private ImageButton MoreImage;
        #endregion

        #region Events

        /// <summary>
        /// Carries the cell's BindingContext; the argument is null when that context is not a
        /// QuickFieldItem, because of the "as" cast.
        /// </summary>
        public event EventHandler<QuickFieldItem> MoreClicked;

        #endregion

        #region Properties

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource) GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        
        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }
        
        public bool HasMoreButton
        {
            get { return (bool)GetValue(HasMoreButtonProperty); }
            set { SetValue(HasMoreButtonProperty, value); }
        }

        #endregion


        public QuickFieldCell()
        {
            SetupUI();
        }

        private void SetupUI()
        {
            // The zero width lets the Auto icon column collapse while no Icon is set, so the title
            // starts at the left margin.
            IconImage = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 0,
                Margin = new Thickness(15, 0, 0, 0)
            };

            TitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 12)
            };

            MoreImage = new ImageButton()
            {
                Source = "More.png",
                BackgroundColor = Color.Transparent,
                IsVisible = HasMoreButton,
                Padding = new Thickness(8, 0, 16, 0),
                Command = new ClickCommand(() => MoreClicked?.Invoke(this, this.BindingContext as QuickFieldItem))
            };

            // The more button keeps this fixed tint; TintColor only recolours the icon.
            MoreImage.SetTintColor(Color.DarkGray);

            MainGrid = new Grid();

            // The first and third columns size to the icon and the more button, and the star-sized
            // middle column gives the title all remaining width.
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            MainGrid.AddChild(IconImage, row: 0, column: 0);
            MainGrid.AddChild(TitleLabel, row: 0, column: 1);
            MainGrid.AddChild(MoreImage, row: 0, column: 2);

            View = MainGrid;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The case labels must match the names passed to BindableProperty.Create; a property
            // whose name matches no case leaves the child views unchanged.
            switch (propertyName)
            {
                case "Title":
                    TitleLabel.Text = this.Title;
                    break;
                case "Icon":
                    IconImage.Source = this.Icon;
                    // A non-null icon gets a 22 by 22 box; clearing it sets 0 again, so the column
                    // collapses back.
                    IconImage.WidthRequest = (Icon == null) ? 0 : 22;
                    IconImage.HeightRequest = (Icon == null) ? 0 : 22;
                    break;
                case "TintColor":
                    IconImage.SetTintColor(TintColor);
                    break;
                case "HasMoreButton":
                    MoreImage.IsVisible = HasMoreButton;
                    break;
            }
        }
    }
}
