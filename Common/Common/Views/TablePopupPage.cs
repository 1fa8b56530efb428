using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A popup of form sections (GetListItems), built when the popup gets its binding context and
    /// again on SetListItems, with an optional header and footer and a close button. Closed is
    /// raised when the user closes it (the close button, the background or back).
    /// </summary>
    public class TablePopupPage : ExtendedPopupPage
    {
        private readonly StackLayout layout;
        private readonly ContentView header;
        private readonly ContentView footerTemplate;
        private readonly Label footer;
        private bool listSet;

        /// <summary>
        /// Raised after the user has closed the popup.
        /// </summary>
        public event EventHandler Closed;

        public TablePopupPage()
        {
            Table = new FormView { VerticalOptions = LayoutOptions.FillAndExpand };
            header = new ContentView { IsVisible = false };
            footerTemplate = new ContentView { IsVisible = false };
            footer = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, Margin = new Thickness(15, 5), IsVisible = false };
            layout = new StackLayout { Spacing = 0, Children = { header, Table, footerTemplate, footer } };

            MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            MainGrid.Children.Add(layout);

            Content = new PopupFrame
            {
                PercentHeight = 80,
                Padding = 0,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = MainGrid
            };
        }

        /// <summary>
        /// The form the sections are shown in.
        /// </summary>
        public FormView Table { get; }

        /// <summary>
        /// The grid holding the popup's content; views added to it lie over the form.
        /// </summary>
        public Grid MainGrid { get; }

        /// <summary>
        /// A text under the form.
        /// </summary>
        public string TableFooterText
        {
            get => footer.Text;
            set
            {
                footer.Text = value;
                footer.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// The form's sections; null shows none.
        /// </summary>
        protected virtual List<FormSection> GetListItems()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the form from GetListItems.
        /// </summary>
        public void SetListItems()
        {
            listSet = true;
            var items = GetListItems();
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => Table.Items = items);
            }
            else
            {
                Table.Items = items;
            }
        }

        /// <summary>
        /// Shows the template's view above the form.
        /// </summary>
        public void SetHeaderTemplate(DataTemplate template)
        {
            header.Content = template?.CreateContent() as View;
            header.IsVisible = header.Content != null;
        }

        /// <summary>
        /// Shows the template's view under the form.
        /// </summary>
        public void SetFooterTemplate(DataTemplate template)
        {
            footerTemplate.Content = template?.CreateContent() as View;
            footerTemplate.IsVisible = footerTemplate.Content != null;
        }

        /// <summary>
        /// Adds a button under the form that closes the popup; a primary one is drawn in the app's color.
        /// </summary>
        public void AddCloseButton(string text, bool isPrimary)
        {
            var button = new Button
            {
                Text = L.T(text),
                BackgroundColor = Color.Transparent,
                TextColor = isPrimary ? CalbedexUtil.CalbedexGreenColor : Color.Gray,
                FontAttributes = isPrimary ? FontAttributes.Bold : FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = new ClickCommand(Close)
            };
            layout.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray });
            layout.Children.Add(button);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                SetListItems();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!listSet)
            {
                SetListItems();
            }
        }

        protected override bool OnBackgroundClicked()
        {
            var close = base.OnBackgroundClicked();
            if (close)
            {
                Device.BeginInvokeOnMainThread(() => Closed?.Invoke(this, EventArgs.Empty));
            }

            return close;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CloseWhenBackButtonIsClicked)
            {
                Close();
            }

            return true;
        }

        private async void Close()
        {
            await this.RemovePopupFixed();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
