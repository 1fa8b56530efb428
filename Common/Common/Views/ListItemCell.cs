/*
 * Builds a list row whose labels, checkmark and more button all bind to the ListItem set as the
 * cell's binding context, so a reused cell shows whatever item it is given. The name's font
 * follows FontAttribute. The checkmark and the more button appear only when Checked and
 * ShowMoreButton are true. The more button calls the item's MoreButtonClicked callback with that
 * item.
 */
using Common.Controls;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A row of a list of list items (SelectItemPage): the name (bold when unread), the details
    /// under it, a checkmark when the item is checked and a more button when it has one.
    /// </summary>
    public class ListItemCell : ViewCell
    {
        public ListItemCell()
        {
            var name = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            name.SetBinding(Label.TextProperty, nameof(ListItem.Name));
            name.SetBinding(Label.FontAttributesProperty, nameof(ListItem.FontAttribute));
            var detail = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
            detail.SetBinding(Label.TextProperty, nameof(ListItem.Detail));
            var verticalDetail = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
            verticalDetail.SetBinding(Label.TextProperty, nameof(ListItem.VerticalDetail));
            var check = new Label { Text = "✓", TextColor = CalbedexUtil.CalbedexGreenColor, VerticalOptions = LayoutOptions.Center };
            check.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItem.Checked));
            var more = new Button { Text = "⋯", BackgroundColor = Color.Transparent, TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center };
            more.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItem.ShowMoreButton));
            more.Clicked += (sender, e) =>
            {
                // Reads the binding context at click time, so a reused cell reports its current
                // item; a null callback or a context that isn't a ListItem does nothing.
                if (BindingContext is ListItem item)
                    item.MoreButtonClicked?.Invoke(item);
            };

            // The text column fills the width, which pushes the checkmark and the more button to
            // the right edge.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 8),
                Children =
                {
                    new StackLayout { Spacing = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { name, detail, verticalDetail } },
                    check,
                    more
                }
            };
        }
    }
}
