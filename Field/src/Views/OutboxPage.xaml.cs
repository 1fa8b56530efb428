/*
 * Hosts the outbox list with an OutboxViewModel as its binding context, passing search text, row
 * taps and the row "more" button on to that view model. For a tapped row the view model returns
 * either a page, which is pushed modally inside a navigation page, or a title and message, which
 * are shown as an alert. Every time the page reappears after the first, it clears the row
 * selection and refreshes the view model. On every appearance it also clears the outbox
 * notification. When opened as a modal, an OK toolbar item closes it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Timers;
using Common;
using Common.Caching;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Caching;
using Field.Models;
using Field.Services;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    public partial class OutboxPage : ExtendedContentPage
    {
        OutboxViewModel ViewModel;
        readonly bool IsOutboxModal;
        /// <summary>
        /// Set to false at the end of the first OnAppearing, so that the first appearance does not
        /// call Update on the view model that was just built in the constructor.
        /// </summary>
        bool justCreated = true;

        public OutboxPage(bool isOutboxModal = false)
        {
            IsOutboxModal = isOutboxModal;
            ViewModel = new OutboxViewModel();
            BindingContext = ViewModel;

            InitializeComponent();
            SetupToolbarItems();
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Returns when the selection is cleared (SelectedItem is null) or the sender is not a
            // ListView holding an OutboxItem.
            if (!((sender as ListView)?.SelectedItem is OutboxViewModel.OutboxItem selectedItem))
            {
                return;
            }

            (Page page, string title, string message) = ViewModel.GetPage(selectedItem);
            if (page != null)
            {
                Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
            }
            else
            {
                // On the alert path the selection is cleared here, so the same row can be tapped
                // again. After a pushed page closes, OnAppearing clears it.
                if (OutboxView != null)
                    OutboxView.SelectedItem = null;
                DisplayAlert(title, message, L.T("OK"));
            }
        }

        void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (OutboxView != null)
                OutboxView.SelectedItem = null;

            // Update runs only when the page comes back into view, for example after the modal
            // opened from a row is closed.
            if (!justCreated)
            {
                ViewModel?.Update();
            }
            
            justCreated = false;

            // Runs on every appearance, including the first.
            FieldPushNotifications.ClearScheduledOrDeliveredOutboxNotification();
        }

        public override void DisposePage()
        {
            StatusBar?.Dispose();
        }

        void SetupToolbarItems()
        {
            // Only a modal instance gets a toolbar item; otherwise no toolbar items are set here.
            if (IsOutboxModal)
            {
                var toolbarItems = new List<ExtendedToolbarItem>();

                toolbarItems.Add(new ExtendedToolbarItem
                {
                    Text = L.T("OK"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Command = new ClickCommand(() =>
                    {
                        Navigation.PopModalAsyncFixed();
                    })
                });

                SetToolbarItems(toolbarItems);
            }
        }

        void OutboxViewCell_OnMoreButtonClicked(object sender, object selectedItem)
        {
            // This is a direct cast, so anything other than an OutboxItem throws an
            // InvalidCastException.
            var selectedOutboxItem = (OutboxViewModel.OutboxItem) selectedItem;

            ViewModel.PerformOutboxAction(selectedOutboxItem);
        }
    }
}
