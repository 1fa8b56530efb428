/*
 * Popup that shows the filter sections built by a Filter3DViewModel and re-raises the view model's
 * FilterSelected as this page's own event. The page itself is passed as sender.
 */
using Common.Controls.Form;
using Common.Views;
using Field.ViewModels.Popups;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views.Popups
{
	internal class Filter3DPage : TablePopupPage
    {
        public event EventHandler<BIMProxy.ViewElementFilter> FilterSelected;

		private Filter3DViewModel ViewModel;

        public Filter3DPage(Filter3DViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.FilterSelected += ViewModel_FilterSelected;
            BindingContext = ViewModel;

            AddCloseButton("Cancel", false);
        }

        protected override List<FormSection> GetListItems()
        {
            return ViewModel.GetSections();
        }

        private void ViewModel_FilterSelected(object sender, BIMProxy.ViewElementFilter viewElementFilter)
        {
            // Replaces the view model as sender with this page before forwarding the chosen
            // filter.
            FilterSelected?.Invoke(this, viewElementFilter);
        }
    }
}
