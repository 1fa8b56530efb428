/*
 * Popup that lists element properties grouped into titled sections. It is built either from an
 * element info request (info type, BIM selection and optional directory name) or from a ready list
 * of property groups. The page waits for the view model's first InfoChanged, then unsubscribes and
 * rebuilds the list through SetListItems. GetListItems turns each property group into one section
 * of key/value rows. Tapping a row opens an action sheet to copy the pair or, when the value forms
 * a valid URL, to open it in the browser.
 */
using Common.Caching;
using Common.Controls;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Utilities;
using Common.Views;
using Field.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views.Popups
{
    internal class ElementInfoPage : TablePopupPage
    {
        private readonly ElementInfoViewModel ViewModel;

        public ElementInfoPage(ElementInfoType elementInfoType, Field.Models.BimSelection selection, string elementsDirName = null)
        {
            ViewModel = new ElementInfoViewModel(elementInfoType, selection, elementsDirName);
            ViewModel.InfoChanged += ViewModel_InfoChanged;
            BindingContext = ViewModel;

            AddCloseButton("OK", true);
        }

        public ElementInfoPage(List<Field.Service.APP_PropertyGroup> properties)
        {
            ViewModel = new ElementInfoViewModel(properties);
            ViewModel.InfoChanged += ViewModel_InfoChanged;
            BindingContext = ViewModel;

            AddCloseButton("OK", true);
        }

        /// <summary>
        /// Only the first InfoChanged rebuilds the list; the handler removes itself, so later
        /// notifications leave the rows unchanged.
        /// </summary>
        private void ViewModel_InfoChanged(object sender, EventArgs e)
        {
            ViewModel.InfoChanged -= ViewModel_InfoChanged;
            SetListItems();
        }

        protected override List<FormSection> GetListItems()
        {
            List<FormSection> list = new List<FormSection>();

            // A null PropertyGroups yields an empty section list instead of throwing.
            foreach (ElementInfoViewModel.PropertyGroup propertyGroup in ViewModel.PropertyGroups ?? new List<ElementInfoViewModel.PropertyGroup>())
            {
                // Tablets lay each row out horizontally and other idioms use HorizontalFill; rows
                // show no accessory and open the options sheet when tapped.
                IEnumerable<FormEntry> children = propertyGroup.Properties.Select(x => new NavigateFormEntry(x.Key, x.Value)
                {
                    Orientation = Device.Idiom == TargetIdiom.Tablet ? NavigateFormEntry.CellOrientation.Horizontal : NavigateFormEntry.CellOrientation.HorizontalFill,
                    CellAccessory = Common.Extensions.AccessoryType.None,
                    Clicked = () => Entry_Clicked(x)
                });

                list.Add(new FormSection()
                {
                    Title = propertyGroup.Name,
                    Children = (children).ToList()
                });
            }

            return list;
        }

        private void Entry_Clicked(KeyValuePair<string, string> kv)
        {
            ShowInfoOptions(kv);
        }

        private async void ShowInfoOptions(KeyValuePair<string, string> kv)
        {
            var key = kv.Key;
            var value = kv.Value;

            ActionSheetItem copyText = new ActionSheetItem(L.T("Copy text"), "FileStoreDocument.png");
            ActionSheetItem openUrlText = new ActionSheetItem(L.T("Open in browser"), "OpenInBrowser.png");

            List<ActionSheetItem> options = new List<ActionSheetItem>
            {
                copyText
            };

            var urlValue = value.StartsWith("www.") ? "https://" + value : value;

            if (Common.Utilities.Utilities.IsValidUrl(urlValue))
            {
                options.Add(openUrlText);
            }

            // The chosen item is compared by reference with the two items created above; any other
            // result matches neither branch and does nothing.
            ActionSheetItem action = await ActionSheet.Show(options, key, null, value);

            if (action == copyText)
            {
                // The key and value are copied together, separated by a tab.
                DependencyServiceFactory.AppUtils.CopyToClipboard(key + "\t" + value);
            }
            else if (action == openUrlText)
            {
                Device.OpenUri(new Uri(urlValue));
            }
        }
    }
}
