/*
 * Builds a modal search page over one container's files and folders, driven by a
 * FileSearchViewModel. Each text change sets the query and reruns the search. The two buttons
 * switch between this folder and all folders and also rerun it. The results list binds to Results,
 * and each item's Data is a past query string, a folder or a file. Choosing a folder or a file
 * first saves the query to the history; a chosen file goes to the optional filePicked callback if
 * one is given, and otherwise opens its own page.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.ModuleFileStore.ViewModels;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.Views
{
    /// <summary>
    /// Searches the files (and folders) of one container, in this folder or in all folders. While
    /// the query is too short it lists the earlier searches. Shown in a FileSearchNavigationPage.
    /// </summary>
    public class FileSearchPage : ExtendedContentPage
    {
        private readonly FileSearchViewModel ViewModel;
        private readonly Func<APP_FileStoreFile, bool> FilePicked;
        private readonly SearchBar SearchBar;
        private readonly ListView ResultsView;

        /// <summary>
        /// When filePicked is given, it receives chosen files instead of their pages opening, and
        /// it is handed on to each FolderPage opened from the results.
        /// </summary>
        public FileSearchPage(APP_FileStoreFolderTypeEnum folderType, int containerID, string containerName, Func<APP_FileStoreFile, bool> filePicked = null)
        {
            FilePicked = filePicked;
            ViewModel = new FileSearchViewModel(folderType, containerID, containerName) { PageTitle = L.T("Search") };
            SetViewModel(ViewModel);

            SetToolbarItems(new ExtendedToolbarItem
            {
                Text = L.T("Cancel"),
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => Navigation.PopModalAsyncFixed())
            });

            SearchBar = new SearchBar { Placeholder = L.T("Search") };
            SearchBar.TextChanged += SearchBar_TextChanged;
            SearchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;

            // A null or empty container name falls back to the generic "This folder" label.
            var thisFolderButton = new Button { Text = string.IsNullOrEmpty(containerName) ? L.T("This folder") : containerName };
            thisFolderButton.Clicked += (s, e) => SetMode(FileSearchViewModel.FolderMode.ThisFolder);
            var allFoldersButton = new Button { Text = L.T("All folders") };
            allFoldersButton.Clicked += (s, e) => SetMode(FileSearchViewModel.FolderMode.AllFolders);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FileSearchViewModel.IsBusy));
            busyIndicator.SetBinding(IsVisibleProperty, nameof(FileSearchViewModel.IsBusy));

            var footerLabel = new Label();
            footerLabel.SetBinding(Label.TextProperty, nameof(FileSearchViewModel.FooterText));
            var footerDetailLabel = new Label { TextColor = Color.Gray };
            footerDetailLabel.SetBinding(Label.TextProperty, nameof(FileSearchViewModel.FooterDetailText));

            ResultsView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(FileStoreListItem.Text));
                    cell.SetBinding(TextCell.DetailProperty, nameof(FileStoreListItem.Detail));
                    return cell;
                }),
                Footer = new StackLayout { Padding = new Thickness(15, 5), Children = { footerLabel, footerDetailLabel } }
            };
            ResultsView.SetBinding(ListView.ItemsSourceProperty, nameof(FileSearchViewModel.Results));
            ResultsView.ItemSelected += ResultsView_ItemSelected;

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    SearchBar,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { thisFolderButton, allFoldersButton } },
                    busyIndicator,
                    ResultsView
                }
            };
        }

        private void SetMode(FileSearchViewModel.FolderMode mode)
        {
            ViewModel.Mode = mode;
            ViewModel.UpdateSearch();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke updates the search, so pressing the search button is not needed to
            // see results.
            ViewModel.Query = e.NewTextValue;
            ViewModel.UpdateSearch();
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Hides the keyboard, then records the query in the history; the search itself has
            // already run on the text changes.
            SearchBar.Unfocus();
            ViewModel.SaveToSearchHistory();
        }

        private async void ResultsView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is FileStoreListItem item))
            {
                return;
            }

            // The selection is cleared so the same row can be chosen again. Clearing raises
            // ItemSelected with a null item, which the type check above ignores.
            ResultsView.SelectedItem = null;
            switch (item.Data)
            {
                case string historyQuery:
                    // An earlier search runs again.
                    SearchBar.Text = historyQuery;
                    break;
                case APP_FileStoreFolder folder:
                    ViewModel.SaveToSearchHistory();
                    await Navigation.PushAsyncFixed(new FolderPage(folder.FolderType, folder, FilePicked));
                    break;
                case APP_FileStoreFile file:
                    ViewModel.SaveToSearchHistory();
                    if (FilePicked != null)
                    {
                        // The callback's bool result is not used, and this page stays where it is.
                        FilePicked(file);
                    }
                    else
                    {
                        await Navigation.PushAsyncFixed(await file.GetFilePage(false));
                    }
                    break;
            }
        }
    }
}
