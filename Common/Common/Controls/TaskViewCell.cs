/*
 * Defines a list cell whose two labels and more button are bound to the cell's own Text, Detail
 * and ShowMoreButton properties rather than to the row item. A tap on the more button raises
 * MoreButtonClicked with the cell's BindingContext, so handlers receive the row's item.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A task or draft row: its text and detail, with a more button that hands the row's item to
    /// MoreButtonClicked (shown while ShowMoreButton).
    /// </summary>
    public class TaskViewCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TaskViewCell));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TaskViewCell));
        /// <summary>
        /// Defaults to true, so the button shows unless it is turned off; Text and Detail default
        /// to null.
        /// </summary>
        public static readonly BindableProperty ShowMoreButtonProperty = BindableProperty.Create(nameof(ShowMoreButton), typeof(bool), typeof(TaskViewCell), true);

        public event EventHandler<object> MoreButtonClicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public bool ShowMoreButton
        {
            get => (bool)GetValue(ShowMoreButtonProperty);
            set => SetValue(ShowMoreButtonProperty, value);
        }

        public TaskViewCell()
        {
            var text = new Label();
            // The source is the cell itself, so a list sets or binds Text on the cell and this
            // label follows it; the detail label and the more button's visibility work the same
            // way.
            text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            var detail = new Label { FontSize = 12, TextColor = Color.Gray };
            detail.SetBinding(Label.TextProperty, new Binding(nameof(Detail), source: this));
            var more = new Button { Text = "⋯", BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End };
            more.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShowMoreButton), source: this));
            // BindingContext is read when the button is clicked, so the handler receives whatever
            // item the cell holds at that moment.
            more.Clicked += (s, e) => MoreButtonClicked?.Invoke(this, BindingContext);
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 6),
                Children =
                {
                    new StackLayout { Spacing = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { text, detail } },
                    more
                }
            };
        }
    }
}
