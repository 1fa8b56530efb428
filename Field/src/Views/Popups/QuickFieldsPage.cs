/*
 * Lets the user pick a task subject, either by typing it or by choosing a saved phrase from a
 * grouped list bound to a view model made from the responsible and the starting title. Every way
 * out goes through ItemSelected: pressing return or the UseThis row sends the trimmed typed text,
 * a phrase row sends its own title, and Cancel sends null. The Save row stores the typed text as a
 * phrase instead of choosing it. The context menu's Delete asks for confirmation before removing a
 * personal phrase.
 */
using System;
using Common.Controls;
using Common.Utilities;
using Field.Service;
using Field.ViewModels.Popups;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    /// <summary>
    /// Picks a task subject: the typed text, or one of the saved phrases (personal ones and those
    /// of the responsible's work package). Raises ItemSelected with the subject, or null when
    /// cancelled; the caller closes the popup.
    /// </summary>
    public class QuickFieldsPage : ExtendedPopupPage
    {
        private readonly QuickFieldsViewModel ViewModel;

        public event EventHandler<string> ItemSelected;

        public QuickFieldsPage(APP_Subordinate responsible, string title)
        {
            ViewModel = new QuickFieldsViewModel(responsible, title) { PageTitle = L.T("Subject") };
            SetViewModel(ViewModel);
            Title = ViewModel.PageTitle;

            var titleEntry = new Entry { Placeholder = L.T("Subject"), HorizontalOptions = LayoutOptions.FillAndExpand };
            titleEntry.SetBinding(Entry.TextProperty, nameof(QuickFieldsViewModel.Title));
            // The view model drives the entry's background as well as its text.
            titleEntry.SetBinding(BackgroundColorProperty, nameof(QuickFieldsViewModel.EntryBackgroundColor));
            // Return sends the view model's trimmed text straight away, skipping the list.
            titleEntry.Completed += (s, e) => ItemSelected?.Invoke(this, ViewModel.TrimmedTitle);

            var clearButton = new Button { Text = L.T("Clear") };
            clearButton.SetBinding(Button.CommandProperty, nameof(QuickFieldsViewModel.ClearCommand));
            clearButton.SetBinding(IsVisibleProperty, nameof(QuickFieldsViewModel.IsClearButtonVisible));

            var list = new ListView
            {
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding(nameof(QuickFieldItemGroup.Name)),
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new ImageCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(QuickFieldItem.Title));
                    cell.SetBinding(ImageCell.ImageSourceProperty, nameof(QuickFieldItem.Icon));
                    var delete = new MenuItem { Text = L.T("Delete"), IsDestructive = true };
                    // The dot path binds the menu item to the row's own item, which Delete_Clicked
                    // reads back as its CommandParameter.
                    delete.SetBinding(MenuItem.CommandParameterProperty, ".");
                    // Attached inside the template, so every cell the list creates gets its own
                    // subscription.
                    delete.Clicked += Delete_Clicked;
                    cell.ContextActions.Add(delete);
                    return cell;
                })
            };
            list.SetBinding(ListView.ItemsSourceProperty, nameof(QuickFieldsViewModel.Groups));
            list.ItemSelected += List_ItemSelected;

            var cancelButton = new Button { Text = L.T("Cancel") };
            // Cancel reports null rather than closing the popup, so callers can tell it apart from
            // a chosen subject.
            cancelButton.Clicked += (s, e) => ItemSelected?.Invoke(this, null);

            Content = new Frame
            {
                Margin = new Thickness(20, 40),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout { Orientation = StackOrientation.Horizontal, Children = { titleEntry, clearButton } },
                        list,
                        cancelButton
                    }
                }
            };
        }

        private void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, and this
            // check ends that second call at once.
            if (!(e.SelectedItem is QuickFieldItem item))
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
            // Clearing the selection first lets the same row be tapped again. Rows are told apart
            // by Type: the UseThis and Save rows act on the typed text, and any other row is a
            // saved phrase whose title is the answer.
            switch (item.Type)
            {
                case QuickFieldItem.QuickFieldItemType.UseThis:
                    ItemSelected?.Invoke(this, ViewModel.TrimmedTitle);
                    break;
                case QuickFieldItem.QuickFieldItemType.Save:
                    // Saved as a personal phrase, which then shows in the list.
                    ViewModel.AddQuickField(ViewModel.TrimmedTitle);
                    break;
                default:
                    ItemSelected?.Invoke(this, item.Title);
                    break;
            }
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            // Only personal phrases (those with the more button) can be deleted.
            if (!((sender as MenuItem)?.CommandParameter is QuickFieldItem item) || !item.HasMoreButton)
            {
                return;
            }

            // DisplayAlert returns true only for the accept button, which is the second Delete.
            if (await DisplayAlert(L.T("Delete"), item.Title, L.T("Delete"), L.T("Cancel")))
            {
                ViewModel.RemoveQuickField(item);
            }
        }
    }
}
