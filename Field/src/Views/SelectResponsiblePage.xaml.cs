/*
 * Turns a generic item-picking page into a picker for a responsible subordinate. Picks from the
 * base page are unwrapped from their list row and raised again as the subordinate, while a
 * dropdown tap on a row offers an action sheet that can open a details page.
 */
using System;
using System.Collections.Generic;
using Field.ViewModels;
using Xamarin.Forms;
using Field.Caching;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Field.Service;

namespace Field.Views
{
    public class SelectResponsiblePage : SelectItemPage
    {
        public event EventHandler<APP_Subordinate> ItemSelected;

        /// <summary>
        /// The cast cannot yield null here, because the constructor always hands the base a
        /// SelectResponsibleViewModel.
        /// </summary>
        private SelectResponsibleViewModel ViewModel => base.ViewModel as SelectResponsibleViewModel;

        public SelectResponsiblePage(List<APP_Subordinate> subordinates, int currentResponsibleRoleID, int? currentWorkDescriptionID)
            : base(new SelectResponsibleViewModel(subordinates, currentResponsibleRoleID, currentWorkDescriptionID))
        {
            // The base event carries a ListItem. This page's own ItemSelected, which hides the
            // base member of that name, carries the subordinate instead.
            base.ItemSelected += OnItemSelected;
            ViewModel.Dropdown_Clicked += OnDropdownClicked;
        }

        private void OnItemSelected(object sender, ListItem listItem)
        {
            // Passes null to listeners when the picked row is not a ResponsibleItem.
            var subordinate = ((listItem as ResponsibleItem)?.Subordinate);

            ItemSelected?.Invoke(this, subordinate);
        }

        private async void OnDropdownClicked(object sender, ResponsibleItem responsibleItem)
        {
            // The choice is compared with the translated label, so both sides must use the same
            // L.T key.
            var choice = await DisplayActionSheet(null, L.T("Cancel"), null, L.T("Show details"));

            if (choice == L.T("Show details"))
            {
                var detailsPage = new ResponsibleDetailsPage(responsibleItem);

                await Navigation.PushAsyncFixed(detailsPage, true);
            }
        }
    }
}
