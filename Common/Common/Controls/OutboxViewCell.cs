using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// An outbox row: the item's name, its state and the error of its last send, with a more
    /// button that hands the row's item to MoreButtonClicked.
    /// </summary>
    public class OutboxViewCell : ViewCell
    {
        public event EventHandler<object> MoreButtonClicked;

        public OutboxViewCell()
        {
            var name = new Label();
            name.SetBinding(Label.TextProperty, "Name");
            var status = new Label { FontSize = 12 };
            status.SetBinding(Label.TextProperty, "Status");
            var error = new Label { FontSize = 12, TextColor = Color.Red };
            error.SetBinding(Label.TextProperty, "Error");
            var more = new Button { Text = "⋯", HorizontalOptions = LayoutOptions.End };
            more.Clicked += (s, e) => MoreButtonClicked?.Invoke(this, BindingContext);
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 6),
                Children =
                {
                    new StackLayout { Spacing = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { name, status, error } },
                    more
                }
            };
        }
    }
}
