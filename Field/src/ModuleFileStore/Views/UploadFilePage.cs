/*
 * Lets the user name a picked file and choose its destination folder, then uploads it. The form
 * binds to an upload view model that holds the file path, name and folder. Choosing a folder opens
 * a popup tree picker whose selection sets the view model's folder ID. Accepting checks the name,
 * shows a loading popup while the view model uploads, then either refreshes that folder's file
 * cache and closes the modal, or shows the returned error.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using Field.ModuleFileStore.ViewModels;
using Field.Service;
using Field.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Field.ModuleFileStore.Views
{
    class UploadFilePage : TablePage
    {
        UploadFileViewModel ViewModel;
        public UploadFilePage(string filePath, int? folderID = null)
        {
            ViewModel = new UploadFileViewModel(filePath, folderID);
            BindingContext = ViewModel;
            AddOKCancelButtons(L.T("Upload"));
            // Upload stays disabled until the view model's UploadEnabled property becomes true.
            AcceptButton.SetBinding(ExtendedToolbarItem.IsEnabledProperty, "UploadEnabled");
        }
        /// <summary>
        /// The folder row binds to FolderName, so it shows the new folder once the picker sets
        /// FolderID.
        /// </summary>
        protected override List<FormSection> GetListItems()
        {
            var result = new List<FormSection>();
            result.Add(new FormSection
            {
                Title = L.T("File"),
                Children = new List<FormEntry>
                {
                    new TextFormEntry(ViewModel, nameof(UploadFileViewModel.FileName), null)
                    {
                        IsTitle = true,
                        Label = L.T("Name"),
                        AutoCorrect = false
                    }
                }
            });
            result.Add(new FormSection
            {
                Title = L.T("Destination"),
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry
                    {
                        Label = L.T("Project"),
                        Value = ProjectCache.Instance.ProjectConfiguration.ProjectNameWithEndPoint,
                        CellAccessory = AccessoryType.None
                    },
                    new NavigateFormEntry(ViewModel, nameof(UploadFileViewModel.FolderName))
                    {
                        Label = L.T("Folder"),
                        Clicked = ChangeFolder
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Each picker page gets its own pair of handlers, which its Popped handler removes again.
        /// </summary>
        void ChangeFolder()
        {
            var nodes = ViewModel.GetFolderNodes();
            SelectItemTreePage page = new SelectItemTreePage(L.T("Select"), nodes, new SelectItemTreePageConfiguration { PresentationStyle = PresentationStyle.Popup });
            page.ItemsSelected += SelectItemTreePage_ItemsSelected;
            page.Popped += SelectItemTreePage_Popped;
            Navigation.PushPopupAsyncFixed(page);
        }

        private void SelectItemTreePage_ItemsSelected(object sender, List<FieldTreeNode> nodes)
        {
            // Only the first selected node counts; an empty selection or a node without a data
            // object leaves FolderID unchanged and the popup open.
            var folder = (APP_FileStoreFolder)nodes.FirstOrDefault()?.DataObject;
            if (folder != null)
            {
                ViewModel.FolderID = folder.ID;
                Navigation.PopPopupAsyncFixed();
            }
        }

        void SelectItemTreePage_Popped(object sender, System.EventArgs e)
        {
            var page = (SelectItemTreePage)sender;
            page.ItemsSelected -= SelectItemTreePage_ItemsSelected;
            page.Popped -= SelectItemTreePage_Popped;
        }

        /// <summary>
        /// The base handler runs before any checks here.
        /// </summary>
        protected override async void AcceptHandler()
        {
            base.AcceptHandler();

            // A null, empty or whitespace-only name stops the upload before any request or popup.
            if (string.IsNullOrWhiteSpace(ViewModel.FileName))
            {
                await DisplayAlert(L.T("File name is missing"), null, L.T("OK"));
                return;
            }

            await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Uploading") + "..."));
            var errorMessage = await ViewModel.Upload();
            // The loading popup is removed before either outcome, so the alert or modal pop acts
            // on this page.
            await Navigation.PopPopupAsyncFixed();

            // A null message from Upload means the upload succeeded.
            if (errorMessage == null)
            {
                // Refreshes the destination folder's cached file list so the new file appears
                // there.
                ProjectCache.Instance.GetFileStoreFileCache(ViewModel.Folder).Update(false, true);
                await Navigation.PopModalAsyncFixed();
            }
            else
            {
                await DisplayAlert(L.T("An error occurred"), errorMessage, L.T("OK"));
            }
        }
    }
}
