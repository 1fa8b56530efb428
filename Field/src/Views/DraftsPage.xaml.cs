/*
 * Shows a searchable list of drafts held by DraftsViewModel and lets the user open, download for
 * offline use, or delete them. The constructor starts a non-awaited view-model update in the
 * background before building the XAML. Selecting a draft first checks TaskUtilities.CanEdit for
 * its type, then opens a modal ComposeTaskPage. When the outbox holds a copy of the draft, that
 * copy is opened instead of the list entry.
 */
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    public partial class DraftsPage : ExtendedContentPage
    {
        public DraftsViewModel ViewModel;
        private bool justCreated = true;

        public DraftsPage()
        {
            ViewModel = new DraftsViewModel();
            this.SetViewModel(ViewModel);
            // Update runs on a thread-pool task so the page can build while data loads; only a
            // faulted task reaches CalbedexUtil.ReportError.
            Task.Run(() => ViewModel.Update(true)).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
            InitializeComponent();
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Returns early on null, which includes the selection events raised when SelectedItem
            // is cleared below and in OnAppearing.
            if (!(DraftView.SelectedItem is DraftsViewModel.CompactItem draft)) return;

            var localDraft = Outbox<TaskAction>.Instance.GetDraft(draft.Draft.DraftGuid);

            var (canEdit, title, message) = TaskUtilities.CanEdit(draft.Draft.TypeID);
            if (!canEdit)
            {
                await DisplayAlert(title, message, L.T("OK"));
                // Clearing the selection lets the same draft be tapped again later.
                DraftView.SelectedItem = null;
                return;
            }

            Page page;
            // The outbox lookup uses DraftGuid; a non-null result means locally stored data, which
            // is used in place of the list item.
            if(localDraft != null)
                page = new ComposeTaskPage(localDraft.Data);
            else
                page = new ComposeTaskPage(draft.Draft);

            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
        }

        private async void Download_OnClicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Registration", "Download", "DraftsPage");

            var vm = new ActivityPopupPage(ViewModel.GetOfflineDownloadViewModel());
            vm.Closed += OfflineDownloadClosed;
            await Navigation.PushPopupAsyncFixed(vm, true);
        }

        private void OfflineDownloadClosed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            // Popup navigation is queued on the main thread, and the handler detaches itself so it
            // runs once per popup.
            Device.BeginInvokeOnMainThread(() =>
            {
                (sender as ActivityPopupPage).Closed -= OfflineDownloadClosed;
                Navigation.PopAllPopupAsyncFixed();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            justCreated = false;
            // Clears the highlight each time the page appears again, such as after closing
            // ComposeTaskPage.
            DraftView.SelectedItem = null;
        }

        private async void TaskViewCell_OnMoreButtonClicked(object sender, object selectedItem)
        {
            DraftsViewModel.CompactItem item = (DraftsViewModel.CompactItem)selectedItem;

            ActionSheetItem deleteDraft = new ActionSheetItem(L.T("Delete draft"), FileImageSource.FromFile("Trash.png"));
            // The result is compared by reference with deleteDraft, so cancelling or any other
            // result skips deletion.
            if ((await ActionSheet.Show(new List<ActionSheetItem>() { deleteDraft }, item.Title)) == deleteDraft)
            {
                // The loading popup stays up while DeleteItem is awaited and is popped when it
                // completes.
                await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Deleting draft...")), true);
                await ViewModel.DeleteItem(item);
                await Navigation.PopPopupAsyncFixed(true);
            }
        }
    }
}
