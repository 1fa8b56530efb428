/*
 * Shows a popup of buttons at the bottom of the screen and hands the caller's await the item that
 * was tapped. Show builds the sheet, pushes it and awaits a TaskCompletionSource. Each item button
 * and the cancel button finish through Close, while a background tap completes the sheet with null
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A popup listing choices as buttons. Show returns the chosen item, or null when the sheet is
    /// cancelled or its background tapped.
    /// </summary>
    public class ActionSheet : PopupPage
    {
        /// <summary>
        /// Completed with TrySetResult everywhere, so the first of a button or a background tap
        /// decides and later ones are ignored.
        /// </summary>
        readonly TaskCompletionSource<ActionSheetItem> Result = new TaskCompletionSource<ActionSheetItem>();

        ActionSheet(IEnumerable<ActionSheetItem> items, string title, string cancel, string message)
        {
            var stack = new StackLayout { Padding = 15, Spacing = 6, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.End };
            if (!string.IsNullOrWhiteSpace(title))
                stack.Children.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center });
            if (!string.IsNullOrWhiteSpace(message))
                stack.Children.Add(new Label { Text = message, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center });

            foreach (var item in items)
            {
                var chosen = item;
                var button = new Button
                {
                    Text = item.Label,
                    ImageSource = item.ImageUrl,
                    IsEnabled = !item.IsDisabled,
                    Command = new Command(() => Close(chosen))
                };
                stack.Children.Add(button);
            }
            stack.Children.Add(new Button { Text = cancel ?? L.T("Cancel"), Command = new Command(() => Close(null)) });

            Content = stack;
            BackgroundClicked += (s, e) => Result.TrySetResult(null);
        }

        /// <summary>
        /// Null items in the list are left out.
        /// </summary>
        public static async Task<ActionSheetItem> Show(List<ActionSheetItem> items, string title = null, string cancel = null, string message = null)
        {
            // A null list gives a sheet with only the cancel button.
            var sheet = new ActionSheet((items ?? new List<ActionSheetItem>()).Where(x => x != null), title, cancel, message);
            await PopupNavigation.Instance.PushAsync(sheet);
            return await sheet.Result.Task;
        }

        /// <summary>
        /// The page is removed only while it is still on the popup stack. The result is set after
        /// removal, so the awaiting caller resumes once the sheet is gone.
        /// </summary>
        async void Close(ActionSheetItem item)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
            Result.TrySetResult(item);
        }
    }
}
